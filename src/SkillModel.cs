using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Holds every skill's SkillInfo and runs them: ActivateSkill makes a Ready skill Active, its
/// effect runs for its duration, then it is OnCooldown until its cooldown (counted from activation)
/// is over, then Ready again. Timers run on frame time, and on the time the game was away.
///
/// What a skill's amount means:
/// BurstCash(Fairy): minutes of total business profit paid at once.
/// AutoTap(Fairy): taps a second, through PlayerController.DoAutoTap.
/// BusinessDuration(Fairy): business speed factor (AllBusinessSpeed); BusinessInfo divides the
/// away time by it again, so the time away is not sped up.
/// CritChance(Fairy): critical chance factor (BonusType.CritChance, read by PlayerModel).
/// SuperTap: tap profit factor (BonusType.TapProfit, read by PlayerModel).
/// MakeItRain(Fairy): minutes of total business profit rained down in money bags, at least the
/// server's default amount.
/// DoubleProfitVideo: all profit factor (BonusType.AllProfit). An instant skill: its factor lasts
/// through its cooldown, so the perk is OnCooldown, and can't be bought again, while it runs.
/// ResetSkillCooldown: clears the cooldowns of the five player skills.
///
/// The player skills are saved with the world (its unlockables unlock and upgrade them), the other
/// skills with the player.
/// </summary>
public class SkillModel : Singleton<SkillModel>, ISavableGlobal, ISavableLocal
{
	/// <summary>
	/// Bags a money rain drops, sharing its amount.
	/// </summary>
	private const int MAKE_IT_RAIN_BAGS = 20;

	public Action<SkillID, SkillStatus> skillStatusChangedDelegate;
	public Action<SkillID, int> skillLevelChangedDelegate;

	/// <summary>
	/// One SkillInfo per SkillID, kept for the whole scene: the UI holds references to them.
	/// </summary>
	private Dictionary<SkillID, SkillInfo> allSkillInfos;

	/// <summary>
	/// The factor each running skill has multiplied into BonusModel, so exactly that is taken out
	/// when it ends.
	/// </summary>
	private Dictionary<SkillID, double> appliedBonuses = new Dictionary<SkillID, double>();

	void Awake()
	{
		allSkillInfos = new Dictionary<SkillID, SkillInfo>();
		foreach (SkillID skillID in Enum.GetValues(typeof(SkillID)))
		{
			SkillInfo skillInfo = new SkillInfo(skillID);
			RefreshSkillNumbers(skillInfo, GetBaseLevel(skillID));
			allSkillInfos[skillID] = skillInfo;
		}

		Singleton<GameController>.instance.GameResetDelegate += GameResetHandler;
		Singleton<GameController>.instance.SaveFileLoadedDelegate += SaveFileLoadedHandler;
		Singleton<GHTime>.instance.InactiveElapsedTime += InactiveElapsedTimeHandler;
	}

	void OnDestroy()
	{
		Singleton<GameController>.instance.GameResetDelegate -= GameResetHandler;
		Singleton<GameController>.instance.SaveFileLoadedDelegate -= SaveFileLoadedHandler;
		Singleton<GHTime>.instance.InactiveElapsedTime -= InactiveElapsedTimeHandler;
	}

	void Update()
	{
		AdvanceAllTimers(Time.deltaTime);
	}

	#region ISavableGlobal and ISavableLocal implementation
	/// <summary>
	/// The five player skills are unlocked and upgraded by the world's unlockables, so they are kept
	/// with the world; the perks, fairy and video skills belong to the player, so a prestige or a
	/// world switch keeps, say, a running double profit.
	/// </summary>
	public SaveDict GetSaveDictGlobal()
	{
		return GetSaveDict(false);
	}

	public void LoadSaveDictGlobal(SaveDict saveDict)
	{
		LoadSaveDict(saveDict, false);
	}

	public SaveDict GetSaveDictLocal()
	{
		return GetSaveDict(true);
	}

	public void LoadSaveDictLocal(SaveDict saveDict)
	{
		LoadSaveDict(saveDict, true);
	}

	private SaveDict GetSaveDict(bool playerSkills)
	{
		SaveDict saveDict = new SaveDict();
		foreach (SkillInfo skillInfo in allSkillInfos.Values)
		{
			if (IsPlayerSkill(skillInfo.ID) == playerSkills)
			{
				string key = skillInfo.ID.ToString();
				saveDict.Add("level" + key, skillInfo.level);
				saveDict.Add("status" + key, skillInfo.status);
				saveDict.Add("activeTimer" + key, skillInfo.activeTimer);
				saveDict.Add("cooldownTimer" + key, skillInfo.cooldownTimer);
			}
		}
		return saveDict;
	}

	/// <summary>
	/// Missing keys give fresh skills: player skills locked, the others at level 1 and Ready.
	/// Nothing is raised here; the UI reads the skills on GameLoaded.
	/// </summary>
	private void LoadSaveDict(SaveDict saveDict, bool playerSkills)
	{
		foreach (SkillInfo skillInfo in allSkillInfos.Values)
		{
			if (IsPlayerSkill(skillInfo.ID) == playerSkills)
			{
				string key = skillInfo.ID.ToString();
				RefreshSkillNumbers(skillInfo, saveDict.GetValueOrDefault<int>("level" + key, GetBaseLevel(skillInfo.ID)));
				skillInfo.SetState(saveDict.GetValueOrDefault<SkillStatus>("status" + key, SkillStatus.Ready),
					saveDict.GetValueOrDefault<float>("activeTimer" + key, 0f),
					saveDict.GetValueOrDefault<float>("cooldownTimer" + key, 0f));
			}
		}
	}
	#endregion

	/// <summary>
	/// BonusModel starts again from 1 before the reload, which drops the factors of running skills.
	/// </summary>
	private void GameResetHandler()
	{
		appliedBonuses.Clear();
	}

	/// <summary>
	/// Skills still running in the loaded world put their factors back in.
	/// </summary>
	private void SaveFileLoadedHandler(bool isNewGame, bool isNewWorld)
	{
		foreach (SkillInfo skillInfo in allSkillInfos.Values)
		{
			if (skillInfo.status == SkillStatus.Active || (skillInfo.status == SkillStatus.OnCooldown && skillInfo.duration <= 0))
			{
				ApplyLastingEffect(skillInfo);
			}
		}
		if (!IsSkillActive(SkillID.BusinessDuration) && !IsSkillActive(SkillID.BusinessDurationFairy))
		{
			Singleton<BusinessModel>.instance.HideSupercharged();
		}
	}

	private void InactiveElapsedTimeHandler(float seconds)
	{
		AdvanceAllTimers(seconds);
	}

	private void AdvanceAllTimers(float seconds)
	{
		if (seconds <= 0)
		{
			return;
		}
		foreach (SkillInfo skillInfo in allSkillInfos.Values)
		{
			SkillStatus oldStatus = skillInfo.status;
			if (skillInfo.AdvanceTimers(seconds))
			{
				if (oldStatus == SkillStatus.Active)
				{
					EndSkill(skillInfo);
				}
				else
				{
					if (skillInfo.duration <= 0)
					{
						RemoveLastingEffect(skillInfo);
					}
					RaiseStatusChanged(skillInfo);
				}
			}
		}
	}

	public SkillInfo GetSkillInfo(SkillID iSkillID)
	{
		return allSkillInfos[iSkillID];
	}

	public bool IsSkillActive(SkillID iSkillID)
	{
		return GetSkillInfo(iSkillID).status == SkillStatus.Active;
	}

	public float GetCurrentSkillAmount(SkillID iSkillID)
	{
		return GetSkillInfo(iSkillID).amount;
	}

	/// <summary>
	/// Seconds from activation until the skill is Ready again.
	/// </summary>
	public float GetCurrentSkillCooldown(SkillID iSkillID)
	{
		return GetSkillInfo(iSkillID).cooldown;
	}

	public string GetSkillName(SkillID iSkillID)
	{
		return LocalizationModel.GetLocalizedString("SKILL_NAME_" + iSkillID);
	}

	/// <summary>
	/// The description key takes the amount as {0} and the duration in seconds as {1}.
	/// </summary>
	public string GetSkillDetails(SkillID iSkillID)
	{
		SkillInfo skillInfo = GetSkillInfo(iSkillID);
		return string.Format(LocalizationModel.GetLocalizedString("SKILL_DESCRIPTION_" + iSkillID), skillInfo.amount, skillInfo.duration);
	}

	/// <summary>
	/// The skill's minutes of current business profit, but never less than the server's default.
	/// </summary>
	public double GetMakeItRainAmount(bool isFairy)
	{
		SkillID skillID = isFairy ? SkillID.MakeItRainFairy : SkillID.MakeItRain;
		double amount = GetCurrentSkillAmount(skillID) * Constant.SECOND_IN_MINUTE * Singleton<BusinessModel>.instance.currentTotalBusinessPPS;
		double minAmount = isFairy ? ServerVarsModel.makeItRainFairyDefaultAmount : ServerVarsModel.makeItRainDefaultAmount;
		return Math.Max(amount, minAmount);
	}

	/// <summary>
	/// The base cost for each player skill whose cooldown is running; 0 when none is.
	/// </summary>
	public int GetCostForResetAllActiveSkillCooldowns()
	{
		int count = 0;
		foreach (SkillInfo skillInfo in allSkillInfos.Values)
		{
			if (IsPlayerSkill(skillInfo.ID) && skillInfo.cooldownTimer > 0)
			{
				count++;
			}
		}
		return count * ServerVarsModel.resetSkillDiamondBaseCost;
	}

	public int GetResetCooldownCost()
	{
		return GetCostForResetAllActiveSkillCooldowns();
	}

	public void UpgradeSkill(SkillID iSkillID, int numLevels)
	{
		SkillInfo skillInfo = GetSkillInfo(iSkillID);
		SkillStatus oldStatus = skillInfo.status;
		RefreshSkillNumbers(skillInfo, skillInfo.level + numLevels);

		if (skillLevelChangedDelegate != null)
		{
			skillLevelChangedDelegate(iSkillID, skillInfo.level);
		}
		// The first level unlocks it.
		if (skillInfo.status != oldStatus)
		{
			RaiseStatusChanged(skillInfo);
		}
	}

	/// <summary>
	/// Only a Ready skill activates; anything else (locked, running, cooling down) is ignored.
	/// </summary>
	public void ActivateSkill(SkillID iSkillID)
	{
		SkillInfo skillInfo = GetSkillInfo(iSkillID);
		if (skillInfo.status != SkillStatus.Ready)
		{
			GHTool.LogInTestMode("Can't activate " + skillInfo);
			return;
		}

		if (iSkillID == SkillID.ResetSkillCooldown)
		{
			ResetAllCooldowns();
			return;
		}

		skillInfo.Activate();
		if (IsPlayerSkill(iSkillID))
		{
			Singleton<AchievementModel>.instance.IncrementSkillCount(iSkillID);
		}
		RaiseStatusChanged(skillInfo);

		ApplyInstantEffect(skillInfo);
		ApplyLastingEffect(skillInfo);

		// Instant skills end at once.
		if (skillInfo.duration <= 0)
		{
			EndSkill(skillInfo);
		}

		if (IsPlayerSkill(iSkillID))
		{
			Singleton<FairyController>.instance.CreateActiveSkillNotification(iSkillID);
		}
	}

	/// <summary>
	/// An instant skill keeps its factor until its cooldown is over.
	/// </summary>
	private void EndSkill(SkillInfo skillInfo)
	{
		skillInfo.Deactivate();
		if (skillInfo.duration > 0 || skillInfo.status == SkillStatus.Ready)
		{
			RemoveLastingEffect(skillInfo);
		}
		RaiseStatusChanged(skillInfo);
	}

	private void ResetAllCooldowns()
	{
		foreach (SkillInfo skillInfo in allSkillInfos.Values)
		{
			if (IsPlayerSkill(skillInfo.ID) && skillInfo.cooldownTimer > 0)
			{
				SkillStatus oldStatus = skillInfo.status;
				skillInfo.ResetCooldown();
				if (skillInfo.status != oldStatus)
				{
					RaiseStatusChanged(skillInfo);
				}
			}
		}
	}

	private void RaiseStatusChanged(SkillInfo skillInfo)
	{
		if (skillStatusChangedDelegate != null)
		{
			skillStatusChangedDelegate(skillInfo.ID, skillInfo.status);
		}
	}

	/// <summary>
	/// What happens once, at activation.
	/// </summary>
	private void ApplyInstantEffect(SkillInfo skillInfo)
	{
		switch (skillInfo.ID)
		{
			case SkillID.BurstCash:
			case SkillID.BurstCashFairy:
				Singleton<PlayerModel>.instance.AddMoney(skillInfo.amount * Constant.SECOND_IN_MINUTE * Singleton<BusinessModel>.instance.currentTotalBusinessPPS);
				break;
			case SkillID.AutoTap:
			case SkillID.AutoTapFairy:
				Singleton<PlayerController>.instance.DoAutoTap(skillInfo.amount, skillInfo.duration);
				break;
			case SkillID.MakeItRain:
			case SkillID.MakeItRainFairy:
				double rainAmount = GetMakeItRainAmount(skillInfo.ID == SkillID.MakeItRainFairy);
				Singleton<PlayerController>.instance.DoMakeItRain(rainAmount / MAKE_IT_RAIN_BAGS, MAKE_IT_RAIN_BAGS);
				break;
		}
	}

	/// <summary>
	/// What lasts while the skill is Active: a BonusModel factor, and the supercharged businesses.
	/// </summary>
	private void ApplyLastingEffect(SkillInfo skillInfo)
	{
		BonusType bonusType;
		if (GetSkillBonusType(skillInfo.ID, out bonusType) && skillInfo.amount > 0 && !appliedBonuses.ContainsKey(skillInfo.ID))
		{
			appliedBonuses[skillInfo.ID] = skillInfo.amount;
			Singleton<BonusModel>.instance.ModifyBonus(bonusType, skillInfo.amount);
		}
		if (skillInfo.ID == SkillID.BusinessDuration || skillInfo.ID == SkillID.BusinessDurationFairy)
		{
			Singleton<BusinessModel>.instance.ShowSupercharged();
		}
	}

	private void RemoveLastingEffect(SkillInfo skillInfo)
	{
		BonusType bonusType;
		double appliedFactor;
		if (GetSkillBonusType(skillInfo.ID, out bonusType) && appliedBonuses.TryGetValue(skillInfo.ID, out appliedFactor))
		{
			appliedBonuses.Remove(skillInfo.ID);
			Singleton<BonusModel>.instance.ModifyBonus(bonusType, 1 / appliedFactor);
		}
		if ((skillInfo.ID == SkillID.BusinessDuration && !IsSkillActive(SkillID.BusinessDurationFairy)) ||
			(skillInfo.ID == SkillID.BusinessDurationFairy && !IsSkillActive(SkillID.BusinessDuration)))
		{
			Singleton<BusinessModel>.instance.HideSupercharged();
		}
	}

	private static bool GetSkillBonusType(SkillID iSkillID, out BonusType bonusType)
	{
		switch (iSkillID)
		{
			case SkillID.BusinessDuration:
			case SkillID.BusinessDurationFairy:
				bonusType = BonusType.AllBusinessSpeed;
				return true;
			case SkillID.CritChance:
			case SkillID.CritChanceFairy:
				bonusType = BonusType.CritChance;
				return true;
			case SkillID.SuperTap:
				bonusType = BonusType.TapProfit;
				return true;
			case SkillID.DoubleProfitVideo:
				bonusType = BonusType.AllProfit;
				return true;
		}
		bonusType = BonusType.AllProfit;
		return false;
	}

	/// <summary>
	/// The five skills of the skill buttons (SkillID 1 to 5).
	/// </summary>
	private static bool IsPlayerSkill(SkillID iSkillID)
	{
		return iSkillID >= SkillID.BurstCash && iSkillID <= SkillID.SuperTap;
	}

	/// <summary>
	/// Player skills start locked and are unlocked by unlockables; the perks, fairy and video skills
	/// are always there.
	/// </summary>
	private static int GetBaseLevel(SkillID iSkillID)
	{
		return (iSkillID == SkillID.none || IsPlayerSkill(iSkillID)) ? 0 : 1;
	}

	private void RefreshSkillNumbers(SkillInfo skillInfo, int level)
	{
		float amount, duration, cooldown;
		GetSkillNumbers(skillInfo.ID, level, out amount, out duration, out cooldown);
		skillInfo.SetLevel(level, amount, duration, cooldown);
	}

	/// <summary>
	/// The player skills and perks grow with their level. The fairy skills take their magnitude and
	/// duration from the FairyInfo row of their bonus and have no cooldown.
	/// </summary>
	private void GetSkillNumbers(SkillID iSkillID, int level, out float amount, out float duration, out float cooldown)
	{
		int extraLevels = Mathf.Max(level - 1, 0);
		amount = 0;
		duration = 0;
		cooldown = 0;
		switch (iSkillID)
		{
			case SkillID.BurstCash:
				amount = 10 + 5 * extraLevels;
				cooldown = 10 * Constant.SECOND_IN_MINUTE;
				break;
			case SkillID.AutoTap:
				amount = 10 + 5 * extraLevels;
				duration = 30;
				cooldown = 10 * Constant.SECOND_IN_MINUTE;
				break;
			case SkillID.BusinessDuration:
				amount = 2 + extraLevels;
				duration = 30;
				cooldown = 15 * Constant.SECOND_IN_MINUTE;
				break;
			case SkillID.CritChance:
				amount = 10 + 5 * extraLevels;
				duration = 30;
				cooldown = 15 * Constant.SECOND_IN_MINUTE;
				break;
			case SkillID.SuperTap:
				amount = 5 + 5 * extraLevels;
				duration = 30;
				cooldown = 20 * Constant.SECOND_IN_MINUTE;
				break;
			case SkillID.MakeItRain:
				amount = 60 + 30 * extraLevels;
				break;
			case SkillID.DoubleProfitVideo:
				amount = 2;
				cooldown = 4 * Constant.SECOND_IN_HOUR;
				break;
			case SkillID.BurstCashFairy:
				GetFairySkillNumbers(FairyBonusID.BurstCash, SkillID.BurstCash, out amount, out duration);
				break;
			case SkillID.AutoTapFairy:
				GetFairySkillNumbers(FairyBonusID.AutoTap, SkillID.AutoTap, out amount, out duration);
				break;
			case SkillID.BusinessDurationFairy:
				GetFairySkillNumbers(FairyBonusID.BusinessDuration, SkillID.BusinessDuration, out amount, out duration);
				break;
			case SkillID.CritChanceFairy:
				GetFairySkillNumbers(FairyBonusID.CritChance, SkillID.CritChance, out amount, out duration);
				break;
			case SkillID.MakeItRainFairy:
				GetFairySkillNumbers(FairyBonusID.MakeItRainVideo, SkillID.MakeItRain, out amount, out duration);
				break;
		}
	}

	/// <summary>
	/// Without a FairyInfo row, the player skill's first level stands in.
	/// </summary>
	private void GetFairySkillNumbers(FairyBonusID fairyBonusID, SkillID playerSkillID, out float amount, out float duration)
	{
		FairyBonusInfo fairyBonusInfo;
		if (Singleton<FairyModel>.instance.allFairyBonusInfo.TryGetValue(fairyBonusID, out fairyBonusInfo))
		{
			amount = fairyBonusInfo.magnitude;
			duration = fairyBonusInfo.duration;
		}
		else
		{
			float cooldown;
			GetSkillNumbers(playerSkillID, 1, out amount, out duration, out cooldown);
		}
	}
}
