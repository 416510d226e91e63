using UnityEngine;

/// <summary>
/// The soldier half of the war scene: a pool of soldier sprites, kept like the flag pool.
/// </summary>
public partial class WarResultsManager
{
	/// <summary>
	/// Reuses the most recently pooled soldier first. Otherwise it loads the prefab once and
	/// instantiates it, and returns null if loading fails. The soldier stands at soldierPosition with
	/// the flag of its country; an opponent is mirrored to face the player's own soldier.
	/// </summary>
	WarSoldierLWFSprite GetSoldierLWF(bool isSelf)
	{
		WarSoldierLWFSprite soldier = null;
		for(int i=recycledSoldierPrefabs.Count-1;i>=0 && soldier == null;i--)
		{
			soldier = recycledSoldierPrefabs[i];
			recycledSoldierPrefabs.RemoveAt(i);
		}

		if(soldier != null)
		{
			soldier.gameObject.SetActive(true);
		}
		else
		{
			if(soldierPrefab == null)
			{
				soldierPrefab = Resources.Load("Prefabs/WarSoldierPrefab") as GameObject;
				if(soldierPrefab == null)
				{
					return null;
				}
			}
			GameObject newSoldier = Instantiate(soldierPrefab) as GameObject;
			soldier = newSoldier.GetComponent<WarSoldierLWFSprite>();
			soldier.animationCompleteDelegate += SoldierAnimationCompleteHandler;
		}

		soldier.transform.SetParent(soldierPosition, false);
		soldier.transform.localPosition = Vector3.zero;
		// Set before the flag, which is flipped back when its soldier is mirrored.
		Vector3 scale = soldier.transform.localScale;
		scale.x = isSelf ? Mathf.Abs(scale.x) : -Mathf.Abs(scale.x);
		soldier.transform.localScale = scale;

		string countryCode = isSelf ? AccountModel.instance.countryCode : countryOrder[currentCountry];
		soldier.SetUpWarManager(this, countryCode);
		return soldier;
	}

	/// <summary>
	/// Pooled soldiers are deactivated. GetSoldierLWF reactivates them and places them again.
	/// </summary>
	public void RemoveSoldierLWF(WarSoldierLWFSprite soldierSprite)
	{
		if(soldierSprite != null)
		{
			recycledSoldierPrefabs.Add(soldierSprite);
			soldierSprite.gameObject.SetActive(false);
		}
	}
}
