using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Keeps one running multiplier per BonusType. Every type is 1 until something multiplies into it,
/// and readers multiply their base values by GetBonus.
///
/// Not saved: the product is rebuilt on every load. CountryModel multiplies its full prestige and
/// country factors in on every GameLoaded, and SkillModel re-applies its running skills after each
/// load, so the product must start again from 1 before each load (GameResetDelegate runs right
/// before RestartGame loads). Two sources keep no factor of their own for a load to re-apply:
/// the TechInfo objects live through a restart and only send the ratio of their new amount to the
/// old one, so their current amounts are carried over into the fresh product; and UnlockablesModel
/// applies a bought TapCost unlockable once, so the bought ones are multiplied in again once the
/// world's save file is loaded.
/// </summary>
public class BonusModel : Singleton<BonusModel>
{
	/// <summary>
	/// Raised with the type and its new total after every change.
	/// </summary>
	public Action<BonusType, double> bonusUpdatedDelegate;

	private Dictionary<BonusType, double> allBonuses = new Dictionary<BonusType, double>();

	void Awake()
	{
		Singleton<GameController>.instance.GameResetDelegate += GameResetHandler;
		Singleton<GameController>.instance.SaveFileLoadedDelegate += SaveFileLoadedHandler;
	}

	void OnDestroy()
	{
		Singleton<GameController>.instance.GameResetDelegate -= GameResetHandler;
		Singleton<GameController>.instance.SaveFileLoadedDelegate -= SaveFileLoadedHandler;
	}

	public double GetBonus(BonusType iBonusType)
	{
		double result;
		if (!allBonuses.TryGetValue(iBonusType, out result))
		{
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Multiplies the factor into the type's total. To take a factor back out, pass its inverse.
	/// </summary>
	public void ModifyBonus(BonusType iBonusType, double factor)
	{
		SetBonus(iBonusType, GetBonus(iBonusType) * factor);
	}

	private void SetBonus(BonusType iBonusType, double newValue)
	{
		allBonuses[iBonusType] = newValue;

		if (bonusUpdatedDelegate != null)
		{
			bonusUpdatedDelegate(iBonusType, newValue);
		}
	}

	/// <summary>
	/// Runs before the reload: every total goes back to 1 times the current tech card amounts, so
	/// the ratios TechModel sends while loading land on the right product.
	/// </summary>
	private void GameResetHandler()
	{
		Dictionary<BonusType, double> oldBonuses = allBonuses;
		allBonuses = new Dictionary<BonusType, double>();

		TechModel techModel = Singleton<TechModel>.instance;
		foreach (int techID in techModel.allTechCardsOrdered)
		{
			TechInfo techInfo = techModel.GetTechInfo(techID);
			for (int i = 0; i < techInfo.numBonusTypes; i++)
			{
				allBonuses[techInfo.bonusType[i]] = GetBonus(techInfo.bonusType[i]) * (float)techInfo.amount[i];
			}
		}

		// Listeners hear about every total that changed.
		foreach (BonusType bonusType in Enum.GetValues(typeof(BonusType)))
		{
			double oldValue;
			if (!oldBonuses.TryGetValue(bonusType, out oldValue))
			{
				oldValue = 1;
			}
			if (oldValue != GetBonus(bonusType) && bonusUpdatedDelegate != null)
			{
				bonusUpdatedDelegate(bonusType, GetBonus(bonusType));
			}
		}
	}

	/// <summary>
	/// Both save files are loaded by now: the TapCost unlockables bought in this world are
	/// multiplied in again.
	/// </summary>
	private void SaveFileLoadedHandler(bool isNewGame, bool isNewWorld)
	{
		UnlockablesModel unlockablesModel = Singleton<UnlockablesModel>.instance;
		// IDs below this have been shown; those no longer listed were bought.
		int shownCount = unlockablesModel.GetUnlockableCount() + unlockablesModel.currentUnlockables.Count;
		for (int id = 0; id < shownCount; id++)
		{
			if (!unlockablesModel.currentUnlockables.Contains(id))
			{
				UnlockableInfo unlockableInfo = unlockablesModel.GetUnlockablesInfo(id);
				if (unlockableInfo.unlockableType == UnlockableType.TapCost)
				{
					ModifyBonus(BonusType.TapCost, unlockableInfo.amount);
				}
			}
		}
	}

	public void TestPrintAllBonuses()
	{
		string bonusesPrint = string.Empty;
		foreach (BonusType bonusType in Enum.GetValues(typeof(BonusType)))
		{
			bonusesPrint += bonusType + ":" + GetBonus(bonusType) + "\n";
		}
		Debug.LogError(bonusesPrint);
	}
}
