using UnityEngine;
using System.Collections.Generic;


using CodeStage.AntiCheat.ObscuredTypes;



/// <summary>
/// Used to static properties about a Tech Tier.
/// Amounts for bonuses can change. If they change, we need to alert anyone who derives their own value
/// based on the tech bonus amounts.
/// </summary>
public class TechInfo
{
	/// <summary>
	/// Holds a card's fixed data and its current level, and pushes level-based multipliers into
	/// BonusModel whenever they change.
	/// </summary>
	public int techID { get; private set; }
	public int level { get; private set; }
	public BonusType[] bonusType { get; private set; }
	public ObscuredFloat[] amount { get; private set; }
	public ObscuredFloat[] baseAmount { get; private set; }
	public bool isLeader { get; private set; }
	public bool isGolden { get; private set; }
	public int setID { get; private set; }
	public int numBonusTypes { get; private set; }



	public override string ToString()
	{
		string returnString = string.Empty;
		returnString = "techID:" + this.techID + ", level:" + this.level +
			", set:" + this.setID;
		if( this.isLeader ) returnString += ", Leader";
		if( this.isGolden ) returnString += ", Golden";
		returnString += "\n";
		for( int i = 0; i < this.numBonusTypes; i++ )
		{
			if( i > 0 ) returnString += ", ";
			returnString += "[" + i + "]" + this.bonusType[i]+" x "+amount[i];
			if( this.isLeader )
			{
				returnString += "("+this.baseAmount[i]+" per set"+this.setID+" card)";
			}
		}

		return returnString;
	}
	
	
	public string GetDescription()
	{
		return LocalizationModel.GetLocalizedString( "TECH_CARD_DESCRIPTION_"+techID );
	}

	public string GetDescriptionName()
	{
		return LocalizationModel.GetLocalizedString( "TECH_CARD_DESCRIPTION_NAME_"+techID );
	}

	public string GetSetName()
	{
		if( this.setID <= 0 ) return string.Empty;
		return LocalizationModel.GetLocalizedString( "TECH_CARD_SET_NAME_"+setID );
	}
	
	public string GetCardName()
	{
		return LocalizationModel.GetLocalizedString( "TECH_CARD_NAME_"+techID );
	}


	/// <summary>
	/// Initializes the TechInfo. baseAmount should be a multiplier, fixed at default 1.0f for most.
	/// </summary>
	/// <param name="iTechID">techID.</param>
	/// <param name="iBonusType">Bonus type.</param>
	/// <param name="iBaseAmount">Base amount.</param>
	/// <param name="iIsLeader">If set to <c>true</c> i is leader.</param>
	public void InitTechInfo( int iTechID, BonusType[] iBonusType, ObscuredFloat[] iBaseAmount,
		bool iIsLeader, bool iIsGolden, int iSetID, int iNumBonusTypes )
	{
		this.techID = iTechID;
		this.bonusType = iBonusType;
		this.baseAmount = iBaseAmount;
		this.isLeader = iIsLeader;
		this.isGolden = iIsGolden;
		this.setID = iSetID;
		this.numBonusTypes = iNumBonusTypes;
		this.numBonusTypes = iNumBonusTypes;

		// Every amount starts at x1, so the first RefreshAmounts divides by 1 and applies the full
		// multiplier.
		this.amount = new ObscuredFloat[this.numBonusTypes];
		for( int i = 0; i < this.numBonusTypes; i++ )
		{
			this.amount[i] = 1.0f;
		}

		// Handlers are added on each call and are never removed in this class.
		Singleton<TechModel>.instance.TechCardChangedDelegate += TechCardChangedHandler;
		Singleton<GameController>.instance.SaveFileLoadedDelegate += this.SaveFileLoadedHandler;
	}


	private void TechCardChangedHandler( TechInfo newTechInfo )
	{
		// A leader's bonus scales with its set count, so it recomputes when another card in the
		// same set changes.
		if( this.isLeader == true &&
			newTechInfo.techID != this.techID &&
			newTechInfo.setID == this.setID )
		{
			this.RefreshAmounts();
		}
	}


	private void SaveFileLoadedHandler( bool newGame, bool newWorld )
	{
		if( this.isLeader == true )
		{
			this.RefreshAmounts();
		}
	}


	/// <summary>
	/// Only restores the fields; amounts are not recomputed here, and callers apply the level
	/// through SetLevelFromSave.
	/// </summary>
	public void LoadSaveDict( Dictionary<string, object> saveDict )
	{
		this.techID = (int) saveDict[ "techID" ];
		this.level = (int) saveDict[ "level" ];
	}


	public Dictionary<string, object> GetSaveDict()
	{
		Dictionary<string, object> tempSaveDict = new Dictionary<string, object>();
		tempSaveDict[ "techID" ] = this.techID;
		tempSaveDict[ "level" ] = this.level;
		
		return tempSaveDict;
	}


	public void SetLevelFromSave( int newValue )
	{
		this.UpdateLevel( newValue );
	}


	public void Upgrade()
	{
		this.UpdateLevel( this.level+1 );
	}


	public void Remove()
	{
		this.UpdateLevel( 0 );
	}


	private void UpdateLevel( int newValue )
	{
		this.level = newValue;
		this.RefreshAmounts();
	}


	/// <summary>
	/// BonusModel keeps a running product, so only the ratio of new to old is sent. Example: old
	/// 1.05 and new 1.1 send 1.1 / 1.05 ≈ 1.047.
	/// </summary>
	private void RefreshAmounts()
	{
		for( int i = 0; i < this.numBonusTypes; i++ )
		{
			// lets get the old amount:
			float previousAmount = this.amount[i];

			// now calculate the new amount:
			if( this.isLeader == true )
			{
				// The newAmount is the baseAmount plus (levelUpBonus percent per level)
				// Plus, we also multiply by the category set count
				this.amount[i] = (this.baseAmount[i] *
				                  ( 1 + ((this.level-1) * ServerVarsModel.regularTechCardLevelUpBonus) )) *
					Singleton<TechModel>.instance.GetSetCount( this.setID );
			}
			else if( this.isGolden == true )
			{
				// The newAmount is the baseAmount plus (levelUpBonus percent per level)
				this.amount[i] = this.baseAmount[i] * ( 1 + ((this.level-1) * ServerVarsModel.goldTechCardLevelUpBonus) );
			}
			else
			{
				// The newAmount is the baseAmount plus (levelUpBonus percent per level)
				this.amount[i] = this.baseAmount[i] * ( 1 + ((this.level-1) * ServerVarsModel.regularTechCardLevelUpBonus) );
			}

			// Edge Case: If the level is 0, reset the amount to x1
			if( this.level == 0 ) this.amount[i] = 1.0f;

			// now calculate the percentage change compared to the BonusModel:
			// EG: (old 1.05 / new 1.1) = .95454545
			// EG: (new 1.1 / old 1.05) = 1.047
			ObscuredFloat multiplyBy = this.amount[i] / previousAmount;
			
			// now send over to the BonusModel:
			Singleton<BonusModel>.instance.ModifyBonus( this.bonusType[i], multiplyBy );
		}
	}
}
