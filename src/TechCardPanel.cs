using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;


/// <summary>
/// Collection screen for upgrade cards: golden cards first, a row of blank padding cards, then the
/// leveled cards, rebuilt by InitTechCardPanel.
/// </summary>
public class TechCardPanel : MonoBehaviour
{
	public Button buyTechButton;
	public Text buyTechNameText;
	public Text buyTechCostText;
	public Image buyTechIcon;

	public Button showAllTechButton;
	public Text showAllTechText;
	
	public GameObject techCardItemPrefab;
	public GameObject techCardBlankItemPrefab;
	public GridLayoutGroup techCardGrid;
	/// <summary>
	/// Must match the grid's column count, or the blank padding will not line up with the last row
	/// of golden cards.
	/// </summary>
	private int CARDS_PER_ROW = 5;

	public Text totalCardsText;
	public ScrollRect scrollRect;
	public Text noTechCardText;

	protected Dictionary<int, TechCardItemScript> allTechCardItems;
	protected List<GameObject> allTechCardBlankItems;
	protected List<int> techCardSetsWithZeroCount;

	void Awake()
	{
		// Subscribed in Awake and removed in OnDestroy so a destroyed panel is never called back
		// by the model.
		Singleton<TechModel>.instance.TechCardChangedDelegate += TechCardChangedHandler;

		this.buyTechButton.onClick.AddListener( BuyTechHandler );
		this.showAllTechButton.onClick.AddListener( ShowAllTechHandler );
	}


	void OnDestroy()
	{
		Singleton<TechModel>.instance.TechCardChangedDelegate -= TechCardChangedHandler;
	}


	void Start()
	{
		this.showAllTechText.text = LocalizationModel.GetLocalizedString( "SHOW_ALL" );
	}


	/// <summary>
	/// Refreshes the card count. Only reveals the grid once the first card arrives; it never hides
	/// it again, since the received count is not expected to drop back to zero.
	/// </summary>
	private void TechCardChangedHandler( TechInfo iTechInfo )
	{
		totalCardsText.text = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("TOTAL_CARDS"), "[XXX]", Singleton<TechModel>.instance.techCardReceivedCount + "");
		if( Singleton<TechModel>.instance.techCardReceivedCount > 0 )
		{
			scrollRect.vertical = true;
			this.noTechCardText.gameObject.SetActive( false );
			this.techCardGrid.gameObject.SetActive( true );
		}
	}




	private void BuyTechHandler()
	{
		AudioController.instance.PlaySound( SoundEnum.ButtonClick );
		// Closing the dialog any other way is routed to BuyTechNo, so the diamond display is
		// hidden on every exit path.
		PanelScript panelScript = Singleton<PanelModel>.instance.CreateConfirmationPanel(BuyTechYes, BuyTechNo, BuyTechNo, "", "BUY_TECH_CONFIRM_TITLE");
		
		string newDescription = LocalizationModel.GetLocalizedString("BUY_TECH_CONFIRM_DESCRIPTION");
		newDescription = GHTool.ReplaceStringInString(newDescription, "{0}",
			ServerVarsModel.techPackDiamondCost.ToString());
		
		panelScript.SetDescription(newDescription);

		// Shown while the confirmation is open; both the yes and no handlers hide it again.
		DiamondDisplay.Show();
	}
	
	
	private void ShowAllTechHandler()
	{
		AudioController.instance.PlaySound( SoundEnum.ButtonClick );
		Singleton<PanelModel>.instance.CreateTechCardPanelAllScript();
	}


	private void BuyTechYes( PanelScript iPanelScript )
	{
		// The pack purchase is requested before the panel is destroyed, so the callback still
		// holds a live panel while buying.
		Singleton<TechModel>.instance.BuyTechCardPack();
		AudioController.instance.PlaySound( SoundEnum.ButtonClick );
		DiamondDisplay.Hide( false );
		Destroy( iPanelScript );
	}
	
	
	private void BuyTechNo( PanelScript iPanelScript )
	{
		AudioController.instance.PlaySound( SoundEnum.ButtonClick );
		DiamondDisplay.Hide( false );
		Destroy( iPanelScript );
	}





	/// <summary>
	/// Each call creates a fresh set of card objects and replaces the dictionary and blank list
	/// without destroying the previous ones.
	/// </summary>
	public void InitTechCardPanel()
	{
		string totalCardsRawString = LocalizationModel.GetLocalizedString("TOTAL_CARDS");
		totalCardsText.text = GHTool.ReplaceStringInString(totalCardsRawString, "[XXX]", Singleton<TechModel>.instance.techCardReceivedCount + "");

		showAllTechText.text = LocalizationModel.GetLocalizedString("SHOW_ALL");

		PopulateTechCards2();
		// A value of 1 scrolls to the top of the list.
		scrollRect.verticalNormalizedPosition = 1;

		if( Singleton<TechModel>.instance.techCardReceivedCount <= 0 )
		{
			// The hint shows the first prestige threshold, so prestigeTechCardList must hold at
			// least one entry.
			noTechCardText.text = GHTool.ReplaceStringInString(
				LocalizationModel.GetLocalizedString( "NO_TECH_CARD_TEXT" ), "{0}",
				GHTool.ShowDoubleInShortString(ServerVarsModel.prestigeTechCardList[0]) );
			this.noTechCardText.gameObject.SetActive( true );
			this.techCardGrid.gameObject.SetActive( false );
			scrollRect.vertical = false;
		}
		else
		{
			this.noTechCardText.gameObject.SetActive( false );
			this.techCardGrid.gameObject.SetActive( true );
			scrollRect.vertical = true;
		}
	}


	/// <summary>
	/// Builds every card object up front, hidden or shown, so that UpdateTechCard and the reveal
	/// effects only need to toggle visibility.
	/// </summary>
	private void PopulateTechCards2()
	{
		this.allTechCardItems = new Dictionary<int, TechCardItemScript>();
		this.allTechCardBlankItems = new List<GameObject>();

		int firstGoldTechCardCount = 0;

		// First, the golden cards:
		for( int i = 0; i < Singleton<TechModel>.instance.allTechCardsOrdered.Count; i++ )
		{
			int techID = Singleton<TechModel>.instance.allTechCardsOrdered[ i ];
			TechInfo techInfo = Singleton<TechModel>.instance.GetTechInfo( techID );

			if( techInfo.isGolden == false ) continue;

			GameObject techCardItem = GameObject.Instantiate( techCardItemPrefab ) as GameObject;
			techCardItem.transform.SetParent( techCardGrid.transform, false );
			techCardItem.name = "TechCardItemPrefab_Tech" + techInfo.techID;
			
			this.allTechCardItems[ techInfo.techID ] = techCardItem.GetComponent<TechCardItemScript>();
			this.allTechCardItems[ techInfo.techID ].InitTechCardItemScript( techInfo.techID );
			this.allTechCardItems[ techInfo.techID ].gameObject.SetActive( false );

			// A golden card counts as collected only when it is owned and at level 1 or higher;
			// these are the cards counted for padding.
			if( Singleton<TechModel>.instance.allOwnedTechCards.ContainsKey( techID ) &&
				(techInfo.isGolden && techInfo.level >= 1) )
			{
				this.allTechCardItems[ techInfo.techID ].gameObject.SetActive( true );
				firstGoldTechCardCount++;
			}
		}


		// Five blanks are always made, one full row, and they stay hidden until it is known how
		// many the last golden row needs.
		for( int i = 0; i < CARDS_PER_ROW; i++ )
		{
			GameObject techCardItem = GameObject.Instantiate( techCardBlankItemPrefab ) as GameObject;
			techCardItem.transform.SetParent( techCardGrid.transform, false );
			// Setting the sibling index to the card count after the golden cards are added places
			// the blanks after them.
			techCardItem.transform.SetSiblingIndex( Singleton<TechModel>.instance.allTechCardsOrdered.Count );
			techCardItem.gameObject.SetActive( false ); // keep hidden for now because we don't know yet if we have backfill or not
			this.allTechCardBlankItems.Add( techCardItem );
			techCardItem.name = "BlankCard" + i;
		}

		// Show blank items only if we have some items, and we don't have all items
		if( firstGoldTechCardCount >= 1 && firstGoldTechCardCount < Singleton<TechModel>.instance.totalGoldenTechCardCount )
		{
			// EDGE CASE check:
			// goldenCardsReceived mod CARDS_PER_ROW tells us how many non-blank cards we have on the last row.

			// Example - if we have 8 golden cards total, each row has 5 cards. First, we have 5 non-blank cards on the first row
			// which means (5 mod 5) = 0, we do not need to show any blank cards. Then 3 cards on the second row, meaning 
			// (8 mod 5) = 3 means that we should only show the last two cards as blank.

			int goldenCardCountLastRow = Singleton<TechModel>.instance.goldenTechCardReceivedCount % CARDS_PER_ROW;

			// With 7 golden cards received, 7 % 5 = 2, so blanks 0 to 2 are shown and fill the
			// remaining three slots of that row.
			for( int i = 0; i < CARDS_PER_ROW; i++ )
			{
				if( goldenCardCountLastRow == 0 )
				{
					this.allTechCardBlankItems[i].gameObject.SetActive( false );
				}
				else
				{
					if( i < (CARDS_PER_ROW - goldenCardCountLastRow) )
					{
						this.allTechCardBlankItems[i].gameObject.SetActive( true );
					}
					else
					{
						this.allTechCardBlankItems[i].gameObject.SetActive( false );
					}
				}
			}
		}


		// Now the leveled (non-golden) cards:
		for( int i = 0; i < Singleton<TechModel>.instance.allTechCardsOrdered.Count; i++ )
		{
			int techID = Singleton<TechModel>.instance.allTechCardsOrdered[ i ];
			TechInfo techInfo = Singleton<TechModel>.instance.GetTechInfo( techID );

			if( techInfo.isGolden == true ) continue;

			GameObject techCardItem = GameObject.Instantiate( techCardItemPrefab ) as GameObject;
			techCardItem.transform.SetParent( techCardGrid.transform, false );
			techCardItem.name = "TechCardItemPrefab_Tech" + techInfo.techID;
			
			this.allTechCardItems[ techInfo.techID ] = techCardItem.GetComponent<TechCardItemScript>();
			this.allTechCardItems[ techInfo.techID ].InitTechCardItemScript( techInfo.techID );
			this.allTechCardItems[ techInfo.techID ].gameObject.SetActive( false );
			
			// also want to show it if we have the setID...
			if( Singleton<TechModel>.instance.GetSetCount( techInfo.setID ) >= 1 )
			{
				this.allTechCardItems[ techInfo.techID ].gameObject.SetActive( true );
			}
		}
	}



	/// <summary>
	/// Variant that creates leveled cards only for sets with at least one card, dims unowned ones,
	/// and appends undiscovered sets at the end.
	/// </summary>
	private void PopulateTechCards_DONDFE()
	{
		this.allTechCardItems = new Dictionary<int, TechCardItemScript>();
		this.allTechCardBlankItems = new List<GameObject>();

		int firstGoldTechCardCount = 0;

		// First, the golden cards:
		for( int i = 0; i < Singleton<TechModel>.instance.allTechCardsOrdered.Count; i++ )
		{
			int techID = Singleton<TechModel>.instance.allTechCardsOrdered[ i ];
			TechInfo techInfo = Singleton<TechModel>.instance.GetTechInfo( techID );

			if( techInfo.isGolden == false ) continue;

			GameObject techCardItem = GameObject.Instantiate( techCardItemPrefab ) as GameObject;
			techCardItem.transform.SetParent( techCardGrid.transform, false );
			techCardItem.name = "TechCardItemPrefab_Tech" + techInfo.techID;

			this.allTechCardItems[ techInfo.techID ] = techCardItem.GetComponent<TechCardItemScript>();
			this.allTechCardItems[ techInfo.techID ].InitTechCardItemScript( techInfo.techID );
			this.allTechCardItems[ techInfo.techID ].gameObject.SetActive( false );

			if( Singleton<TechModel>.instance.allOwnedTechCards.ContainsKey( techID ) &&
				(techInfo.isGolden && techInfo.level >= 1) )
			{
				this.allTechCardItems[ techInfo.techID ].gameObject.SetActive( true );
				firstGoldTechCardCount++;
			}
		}


		for( int i = 0; i < CARDS_PER_ROW; i++ )
		{
			GameObject techCardItem = GameObject.Instantiate( techCardBlankItemPrefab ) as GameObject;
			techCardItem.transform.SetParent( techCardGrid.transform, false );
			techCardItem.transform.SetSiblingIndex( Singleton<TechModel>.instance.allTechCardsOrdered.Count );
			techCardItem.gameObject.SetActive( false ); // keep hidden for now because we don't know yet if we have backfill or not
			this.allTechCardBlankItems.Add( techCardItem );
			techCardItem.name = "BlankCard" + i;
		}

		// Show blank items only if we have some items, and we don't have all items
		if( firstGoldTechCardCount >= 1 && firstGoldTechCardCount < Singleton<TechModel>.instance.totalGoldenTechCardCount )
		{
			// EDGE CASE check:
			// goldenCardsReceived mod CARDS_PER_ROW tells us how many non-blank cards we have on the last row.
			
			// Example - if we have 8 golden cards total, each row has 5 cards. First, we have 5 non-blank cards on the first row
			// which means (5 mod 5) = 0, we do not need to show any blank cards. Then 3 cards on the second row, meaning 
			// (8 mod 5) = 3 means that we should only show the last two cards as blank.
			
			int goldenCardCountLastRow = Singleton<TechModel>.instance.goldenTechCardReceivedCount % CARDS_PER_ROW;
			
			for( int i = 0; i < CARDS_PER_ROW; i++ )
			{
				if( goldenCardCountLastRow == 0 )
				{
					this.allTechCardBlankItems[i].gameObject.SetActive( false );
				}
				else
				{
					if( i < (CARDS_PER_ROW - goldenCardCountLastRow) )
					{
						this.allTechCardBlankItems[i].gameObject.SetActive( true );
					}
					else
					{
						this.allTechCardBlankItems[i].gameObject.SetActive( false );
					}
				}
			}
		}





		this.techCardSetsWithZeroCount = new List<int>();
		
		// Now the leveled (non-golden) cards:
		for( int i = 0; i < Singleton<TechModel>.instance.allTechCardsOrdered.Count; i++ )
		{
			int techID = Singleton<TechModel>.instance.allTechCardsOrdered[ i ];
			TechInfo techInfo = Singleton<TechModel>.instance.GetTechInfo( techID );
			
			if( techInfo.isGolden == true ) continue;
			// This card is a regular card with multiple levels...

			if( Singleton<TechModel>.instance.GetSetCount( techInfo.setID ) >= 1 )
			{
				GameObject techCardItem = GameObject.Instantiate( techCardItemPrefab ) as GameObject;
				techCardItem.transform.SetParent( techCardGrid.transform, false );
				techCardItem.name = "TechCardItemPrefab_Tech" + techInfo.techID;
				
				this.allTechCardItems[ techInfo.techID ] = techCardItem.GetComponent<TechCardItemScript>();
				this.allTechCardItems[ techInfo.techID ].InitTechCardItemScript( techInfo.techID );
				
				if( Singleton<TechModel>.instance.allOwnedTechCards.ContainsKey( techID ) == false )
				{
					Image cardImage = techCardItem.GetComponent<Image>();
					// Alpha 0.2 marks an unowned card while keeping its place in the set.
					cardImage.color = new Color( 1, 1, 1, 0.2f );
				}
			}
			else
			{
				this.techCardSetsWithZeroCount.Add( techID );
			}
		}
		

		// add the sets that we haven't discovered yet:
		for( int i = 0; i < this.techCardSetsWithZeroCount.Count; i++ )
		{
			GameObject techCardItem = GameObject.Instantiate( techCardItemPrefab ) as GameObject;
			techCardItem.transform.SetParent( techCardGrid.transform, false );
			int techID = techCardSetsWithZeroCount[i];
			techCardItem.name = "TechCardItemPrefab_Tech" + techID;

			this.allTechCardItems[ techID ] = techCardItem.GetComponent<TechCardItemScript>();
			this.allTechCardItems[ techID ].InitTechCardItemScript( techID );
			
			Image cardImage = techCardItem.GetComponent<Image>();
			cardImage.color = new Color( 1, 1, 1, 0.2f );
		}
	}


	/// <summary>
	/// Golden cards re-run the last-row padding after each new card; leveled cards re-check every
	/// set, because one new card can reveal its whole set.
	/// </summary>
	private void UpdateTechCard( TechInfo iTechInfo )
	{
		if( iTechInfo.isGolden == true )
		{
			this.allTechCardItems[ iTechInfo.techID ].gameObject.SetActive( true );
			
			// Uses the model's received count, which must already include this card, or the
			// padding will be one card behind. As when populating, no blanks once every golden card
			// is received.
			int goldenCardCountLastRow = Singleton<TechModel>.instance.goldenTechCardReceivedCount % CARDS_PER_ROW;
			
			for( int i = 0; i < CARDS_PER_ROW; i++ )
			{
				if( goldenCardCountLastRow == 0 || Singleton<TechModel>.instance.goldenTechCardReceivedCount >= Singleton<TechModel>.instance.totalGoldenTechCardCount )
				{
					this.allTechCardBlankItems[i].gameObject.SetActive( false );
				}
				else
				{
					if( i < (CARDS_PER_ROW - goldenCardCountLastRow) )
					{
						this.allTechCardBlankItems[i].gameObject.SetActive( true );
					}
					else
					{
						this.allTechCardBlankItems[i].gameObject.SetActive( false );
					}
				}
			}
		}
		else
		{
			for( int i = 0; i < Singleton<TechModel>.instance.allTechCardsOrdered.Count; i++ )
			{
				int techID = Singleton<TechModel>.instance.allTechCardsOrdered[ i ];
				TechInfo techInfo = Singleton<TechModel>.instance.GetTechInfo( techID );

				if( techInfo.isGolden == true ) continue;

				if( Singleton<TechModel>.instance.GetSetCount( techInfo.setID ) >= 1 )
				{
					this.allTechCardItems[ techInfo.techID ].gameObject.SetActive( true );
				}
			}
		}
	}



	/// <summary>
	/// cardsToShow must not be empty; the scroll step reads its last element.
	/// </summary>
	public void PlayNewCardAnimations( int[] cardsToShow )
	{
		for( int i = 0; i < cardsToShow.Length; i++ )
		{
			TechInfo techInfo = Singleton<TechModel>.instance.GetTechInfo( cardsToShow[i] );
			this.UpdateTechCard( techInfo );

			this.PlayNewCardAnimation( techInfo.techID );
		}

		// Scroll to the last new item:
		int lastCardID = cardsToShow[cardsToShow.Length-1];
		if( this.allTechCardItems.ContainsKey( lastCardID ) )
		{
			int lastCardIndex = this.allTechCardItems[ lastCardID ].transform.GetSiblingIndex();
			int constraint = this.techCardGrid.constraintCount;
			
			// The row we need to get to:
			int row = (lastCardIndex/constraint)+1;
			
			// The total rows:
			int totalRows = (this.allTechCardItems.Count/constraint)+1;

			float halfRow = 2f;
			// Subtracting 2 rows keeps the target card lower in the view instead of at the top
			// edge. Example: row 3 of 6 gives (3-2)/6 ≈ 0.17, so the position is about 0.83.
			float percent = (row-halfRow)/totalRows;
			scrollRect.verticalNormalizedPosition = 1 - percent;
		}
	}


	private void PlayNewCardAnimation( int techID )
	{
		if( Singleton<TechModel>.instance.allOwnedTechCards.ContainsKey( techID ) )
		{
			// Check count to see if we need to create the sprite, or just
			// play the upgrade animation
			if( Singleton<TechModel>.instance.allOwnedTechCards[ techID ] == 1 )
			{
				if( this.allTechCardItems.ContainsKey( techID ) )
				{
					this.allTechCardItems[ techID ].gameObject.SetActive( true );
					this.allTechCardItems[ techID ].RefreshWithNewIcon();
				}
			}
			else if( Singleton<TechModel>.instance.allOwnedTechCards[ techID ] > 1 )
			{

				if( this.allTechCardItems.ContainsKey( techID ) )
				{
					this.allTechCardItems[ techID ].gameObject.SetActive( true );
					this.allTechCardItems[ techID ].RefreshWithUpgradedIcon();
				}
			}
		}
	}
}
