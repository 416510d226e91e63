/*
 * Describes one purchasable unlockable, set once through InitInfo, and turns it into display text
 * and an icon. Its itemID means a BusinessID or a SkillID depending on unlockableType, so the
 * name, icon path and description each branch on the type to choose which cast to apply, building
 * localization keys and resource paths from the enum names.
 */
using UnityEngine;
using System;

public class UnlockableInfo
{	
	public int ID { get; private set; }
	public UnlockableType unlockableType { get; private set; }
	public double cost { get; private set; }
	public int itemID { get; private set; } // its ID (business Type) : for some Type, it's business type, but, skill id in some case
	public float amount { get; private set; }
	public string nameKey { get; private set; }
	
	public override string ToString()
	{
		string str = string.Empty;
		// Debug text, with the cost in the short number format of GHTool.
		str = "UnlockableID:" + this.ID + ", unlockableType:" + unlockableType + ", cost:" + GHTool.ShowDoubleInShortString(cost) + ", itemID:" + itemID + ", amount:" + amount + ", nameKey:" + nameKey;
		return str;
	}
	
	/// <summary>
	/// The properties have private setters, so this is the only way to fill them.
	/// </summary>
	public void InitInfo(int iID, UnlockableType iUnlockableType, double iCost, int iItemID, float iAmount, string iNameKey)
	{
		this.ID = iID;
		this.unlockableType = iUnlockableType;
		this.cost = iCost;
		this.itemID = iItemID;
		this.amount = iAmount;
		this.nameKey = iNameKey;
	}
	
	public string GetName()
	{
		string str = string.Empty;
		
		// Skill types fill a per-type key with the skill name, building-cost, building-earning and
		// all-profit types use their own nameKey, and every other type uses the per-type key
		// alone.
		if (this.unlockableType == UnlockableType.UnlockSkill || this.unlockableType == UnlockableType.UpgradeSkill)
		{
			str = string.Format(LocalizationModel.GetLocalizedString("UNLOCKABLE_NAME_" + this.unlockableType), SkillModel.instance.GetSkillName((SkillID)this.itemID));
		}
		else if (this.unlockableType == UnlockableType.ThisBuildingCost || this.unlockableType == UnlockableType.ThisBuildingEarning || this.unlockableType == UnlockableType.AllProfit)
		{
			str = LocalizationModel.GetLocalizedString(this.nameKey);
		}
		else
		{
			str = LocalizationModel.GetLocalizedString("UNLOCKABLE_NAME_" + this.unlockableType);
		}
		
		return str;
	}
	
	public Sprite GetIcon()
	{
		// Skill and building types append the item's enum name, e.g. an UnlockSkill whose itemID
		// is SkillID.AutoTap loads Images/UnlockableIcons/UnlockSkill_AutoTap; other types use the
		// bare type path, and Resources.Load returns null when nothing is found there.
		string resPath = "Images/UnlockableIcons/" + this.unlockableType;
		switch (this.unlockableType)
		{
		case UnlockableType.ThisBuildingEarning:
		case UnlockableType.ThisBuildingCost:
		case UnlockableType.BuildingAutoCollect:
			resPath = resPath + "_" + (BusinessID)itemID;
			break;
			
		case UnlockableType.UnlockSkill:
		case UnlockableType.UpgradeSkill:
			resPath = resPath + "_" + (SkillID)itemID;
			break;
		}
		
		return Resources.Load<Sprite>(resPath);
	}
	
	public string GetDescription()
	{
		// Each branch fills the per-type text: auto-collect takes the business name, building cost
		// and earning take the business name and amount, skill types take the skill name, and the
		// rest, default included, take amount only.
		string str = LocalizationModel.GetLocalizedString("UNLOCKABLE_DESCRIPTION_" + this.unlockableType);
		
		switch (this.unlockableType)
		{
		case UnlockableType.BuildingAutoCollect:
			str = string.Format(str, BusinessModel.GetBusinessName((BusinessID)itemID));
			break;
		
		case UnlockableType.ThisBuildingCost:
			str = string.Format(str, BusinessModel.GetBusinessName((BusinessID)itemID), this.amount);
			break;
					
		case UnlockableType.ThisBuildingEarning:
			str = string.Format(str, BusinessModel.GetBusinessName((BusinessID)itemID), this.amount);
			break;
		
		case UnlockableType.TapProfit:
			str = string.Format(str, this.amount);
			break;
		
		case UnlockableType.TapCost:	
			str = string.Format(str, this.amount);
			break;
		
		case UnlockableType.AllProfit:
			str = string.Format(str, this.amount);
			break;
		
		case UnlockableType.UnlockSkill:
			str = string.Format(str, SkillModel.instance.GetSkillName((SkillID)itemID));
			break;
			
		case UnlockableType.UpgradeSkill:
			str = string.Format(str, SkillModel.instance.GetSkillName((SkillID)itemID));
			break;
			
		default:
			str = string.Format(str, this.amount);
			break;
		}
		
		return str;
	}
}
