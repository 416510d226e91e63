/*
 * Builds a grid holding one card item for every tech card in the model's ordered list, golden or
 * not, and keeps each item keyed by its tech ID.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;


public class TechCardPanelAllScript : PanelScript
{
	public GameObject techCardItemForAllTechPanelPrefab;
	public GridLayoutGroup techCardGrid;
	
	protected Dictionary<int, TechCardItemForAllTechPanel> allTechCardItems2;


	#region Instance Methods

	public void InitTechCardPanelAllScript()
	{
		// The map is replaced on each call, but items made by an earlier call stay in the grid.
		this.allTechCardItems2 = new Dictionary<int, TechCardItemForAllTechPanel>();

		for( int i = 0; i < Singleton<TechModel>.instance.allTechCardsOrdered.Count; i++ )
		{
			int techID = Singleton<TechModel>.instance.allTechCardsOrdered[ i ];
			TechInfo techInfo = Singleton<TechModel>.instance.GetTechInfo( techID );

			GameObject techCardItem = GameObject.Instantiate( techCardItemForAllTechPanelPrefab ) as GameObject;
			// Passing false keeps the prefab's local layout so the grid positions it.
			techCardItem.transform.SetParent( techCardGrid.transform, false );
			techCardItem.name = "TechCardItemPrefab_Tech" + techInfo.techID;

			// A repeated tech ID overwrites the earlier entry.
			this.allTechCardItems2[ techInfo.techID ] = techCardItem.GetComponent<TechCardItemForAllTechPanel>();
			this.allTechCardItems2[ techInfo.techID ].InitTechCardItemForAllTechScript( techInfo.techID );
		}
	}

	#endregion
}
