using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The player's lifetime stats, kept across prestiges and worlds (saved globally), and the
/// achievements, whose diamonds IAPModel counts as DiamondTransactionType.Achievement.
/// </summary>
public class AchievementModel : Singleton<AchievementModel>, ISavableGlobal
{
	/// <summary>
	/// statsSkillCount holds one count per player skill, SkillID 1 to 5 at index 0 to 4.
	/// </summary>
	private const int PLAYER_SKILL_COUNT = 5;

	public int statsTaps { get; private set; }
	public double statsMaxNetworth { get; private set; }
	public double statsMaxBusinessPPS { get; private set; }
	public double statsAccuCash { get; private set; }
	public double statsTotalArmySent { get; private set; }
	public int statsFairyClicked { get; private set; }
	public List<int> statsSkillCount { get; private set; }
	public int statsAccuCritical { get; private set; }
	public int statsAccuPlayerUpgrades { get; private set; }
	public int statsAccuBusinessUpgrades { get; private set; }
	public int statsAccuImprovements { get; private set; }
	public int statsAccuUnlockables { get; private set; }

	/// <summary>
	/// When this save was first loaded, for the days played.
	/// </summary>
	private DateTime installTime;

	/// <summary>
	/// Every achievement, grouped by type, each type's in rising target order.
	/// </summary>
	public List<AchievementInfo> achievements { get; private set; }

	void Awake()
	{
		statsSkillCount = new List<int>(new int[PLAYER_SKILL_COUNT]);
		installTime = GHTime.currentTimeUTC;
		InitAchievements();

		Singleton<BusinessModel>.instance.TotalBusinessPPSUpdatedAction += TotalBusinessPPSUpdatedHandler;
	}

	void OnDestroy()
	{
		Singleton<BusinessModel>.instance.TotalBusinessPPSUpdatedAction -= TotalBusinessPPSUpdatedHandler;
	}

	/// <summary>
	/// PrestigeBonus measures the prestige bonus in percent, TechCards the tech cards received.
	/// </summary>
	private void InitAchievements()
	{
		double[] prestigeBonusTargets = { 100, 500, 1000, 5000, 10000, 50000 };
		double[] techCardTargets = { 1, 10, 25, 50, 100, 250 };
		int[] rewards = { 10, 20, 30, 50, 75, 100 };

		achievements = new List<AchievementInfo>();
		for (int i = 0; i < prestigeBonusTargets.Length; i++)
		{
			achievements.Add(new AchievementInfo(AchievementType.PrestigeBonus, i, prestigeBonusTargets[i], rewards[i]));
		}
		for (int i = 0; i < techCardTargets.Length; i++)
		{
			achievements.Add(new AchievementInfo(AchievementType.TechCards, i, techCardTargets[i], rewards[i]));
		}
	}

	#region ISavableGlobal implementation
	public SaveDict GetSaveDictGlobal()
	{
		SaveDict saveDict = new SaveDict();
		saveDict.Add("statsTaps", statsTaps);
		saveDict.Add("statsMaxNetworth", statsMaxNetworth);
		saveDict.Add("statsMaxBusinessPPS", statsMaxBusinessPPS);
		saveDict.Add("statsAccuCash", statsAccuCash);
		saveDict.Add("statsTotalArmySent", statsTotalArmySent);
		saveDict.Add("statsFairyClicked", statsFairyClicked);
		saveDict.Add("statsSkillCount", statsSkillCount);
		saveDict.Add("statsAccuCritical", statsAccuCritical);
		saveDict.Add("statsAccuPlayerUpgrades", statsAccuPlayerUpgrades);
		saveDict.Add("statsAccuBusinessUpgrades", statsAccuBusinessUpgrades);
		saveDict.Add("statsAccuImprovements", statsAccuImprovements);
		saveDict.Add("statsAccuUnlockables", statsAccuUnlockables);
		saveDict.Add("installTime", installTime);
		foreach (AchievementInfo achievement in achievements)
		{
			saveDict.Add("claimed" + achievement.type + achievement.tier, achievement.claimed);
		}
		return saveDict;
	}

	public void LoadSaveDictGlobal(SaveDict saveDict)
	{
		statsTaps = saveDict.GetValueOrDefault<int>("statsTaps", 0);
		statsMaxNetworth = saveDict.GetValueOrDefault<double>("statsMaxNetworth", 0);
		statsMaxBusinessPPS = saveDict.GetValueOrDefault<double>("statsMaxBusinessPPS", 0);
		statsAccuCash = saveDict.GetValueOrDefault<double>("statsAccuCash", 0);
		statsTotalArmySent = saveDict.GetValueOrDefault<double>("statsTotalArmySent", 0);
		statsFairyClicked = saveDict.GetValueOrDefault<int>("statsFairyClicked", 0);
		statsSkillCount = saveDict.GetValueOrEmpty<List<int>>("statsSkillCount");
		// Older or missing lists are padded, so every player skill has its index.
		while (statsSkillCount.Count < PLAYER_SKILL_COUNT)
		{
			statsSkillCount.Add(0);
		}
		statsAccuCritical = saveDict.GetValueOrDefault<int>("statsAccuCritical", 0);
		statsAccuPlayerUpgrades = saveDict.GetValueOrDefault<int>("statsAccuPlayerUpgrades", 0);
		statsAccuBusinessUpgrades = saveDict.GetValueOrDefault<int>("statsAccuBusinessUpgrades", 0);
		statsAccuImprovements = saveDict.GetValueOrDefault<int>("statsAccuImprovements", 0);
		statsAccuUnlockables = saveDict.GetValueOrDefault<int>("statsAccuUnlockables", 0);
		// A new save starts counting days now.
		installTime = saveDict.GetValueOrDefault<DateTime>("installTime", GHTime.currentTimeUTC);
		foreach (AchievementInfo achievement in achievements)
		{
			achievement.SetClaimed(saveDict.GetValueOrDefault<bool>("claimed" + achievement.type + achievement.tier, false));
		}
	}
	#endregion

	#region Stats
	public void IncrementStatsTaps()
	{
		statsTaps++;
	}

	/// <summary>
	/// Net worth falls back with every prestige; this keeps the highest ever reached.
	/// </summary>
	public void UpdateMaxNetworth(double netWorth)
	{
		if (netWorth > statsMaxNetworth)
		{
			statsMaxNetworth = netWorth;
		}
	}

	public void IncrementAccuCash(double amount)
	{
		statsAccuCash += amount;
	}

	public void IncrementTotalArmySent(double amount)
	{
		statsTotalArmySent += amount;
	}

	public void IncrementFairyClicked()
	{
		statsFairyClicked++;
	}

	public void IncrementAccuCritical()
	{
		statsAccuCritical++;
	}

	public void IncrementAccuPlayerUpgrade(int amount)
	{
		statsAccuPlayerUpgrades += amount;
	}

	public void IncrementAccuBusinessUpgrade(int amount)
	{
		statsAccuBusinessUpgrades += amount;
	}

	public void IncrementAccuImprovement(int amount)
	{
		statsAccuImprovements += amount;
	}

	public void IncrementAccuUnlockables(int amount)
	{
		statsAccuUnlockables += amount;
	}

	/// <summary>
	/// Counts a use of one of the five player skills; other skills are not counted.
	/// </summary>
	public void IncrementSkillCount(SkillID iSkillID)
	{
		int index = (int)iSkillID - 1;
		if (index >= 0 && index < statsSkillCount.Count)
		{
			statsSkillCount[index]++;
		}
	}

	public int GetSkillCount(SkillID iSkillID)
	{
		int index = (int)iSkillID - 1;
		if (index >= 0 && index < statsSkillCount.Count)
		{
			return statsSkillCount[index];
		}
		return 0;
	}

	private void TotalBusinessPPSUpdatedHandler(double totalBusinessPPS)
	{
		if (totalBusinessPPS > statsMaxBusinessPPS)
		{
			statsMaxBusinessPPS = totalBusinessPPS;
		}
	}

	/// <summary>
	/// The power of ten of the highest net worth, e.g. 2 for 500. 0 below 1.
	/// </summary>
	public int GetMaxNetworthExponent()
	{
		return (int)GetMaxNetworthExponentDouble();
	}

	/// <summary>
	/// Log10 of the highest net worth, e.g. 2.7 for 500. 0 below 1.
	/// </summary>
	public double GetMaxNetworthExponentDouble()
	{
		if (statsMaxNetworth < 1)
		{
			return 0;
		}
		return Math.Log10(statsMaxNetworth);
	}

	/// <summary>
	/// Whole days since the save was started.
	/// </summary>
	public int GetDaysPlayed()
	{
		return Math.Max((int)(GHTime.currentTimeUTC - installTime).TotalDays, 0);
	}

	public string GetStatsString()
	{
		string result = string.Empty;
		result += "taps:" + statsTaps;
		result += "\nmax networth:" + GHTool.ShowDoubleInShortString(statsMaxNetworth);
		result += "\nmax business PPS:" + GHTool.ShowDoubleInShortString(statsMaxBusinessPPS);
		result += "\ntotal cash:" + GHTool.ShowDoubleInShortString(statsAccuCash);
		result += "\ntotal army sent:" + GHTool.ShowDoubleInShortString(statsTotalArmySent);
		result += "\nfairies clicked:" + statsFairyClicked;
		result += "\nskills used:" + string.Join(",", statsSkillCount);
		result += "\ncriticals:" + statsAccuCritical;
		result += "\nplayer upgrades:" + statsAccuPlayerUpgrades;
		result += "\nbusiness upgrades:" + statsAccuBusinessUpgrades;
		result += "\nimprovements:" + statsAccuImprovements;
		result += "\nunlockables:" + statsAccuUnlockables;
		result += "\ndays played:" + GetDaysPlayed();
		return result;
	}
	/// <summary>
	/// Takes the stats the server kept from the last prestige (a download of the player's
	/// progress). Counts only ever grow, so newer local counts stay.
	/// </summary>
	public void SetStatsByServer(ServerResponse result)
	{
		statsTaps = Math.Max(statsTaps, result.GetInt("stats_taps"));
		statsMaxBusinessPPS = Math.Max(statsMaxBusinessPPS, result.GetDouble("stats_max_business_pps"));
		statsFairyClicked = Math.Max(statsFairyClicked, result.GetInt("stats_fairy_clicked"));
		statsAccuCash = Math.Max(statsAccuCash, result.GetDouble("stats_cash"));
		statsAccuCritical = Math.Max(statsAccuCritical, result.GetInt("stats_critical"));
		statsAccuPlayerUpgrades = Math.Max(statsAccuPlayerUpgrades, result.GetInt("stats_player_upgrades"));
		statsAccuBusinessUpgrades = Math.Max(statsAccuBusinessUpgrades, result.GetInt("stats_business_upgrades"));
		statsAccuImprovements = Math.Max(statsAccuImprovements, result.GetInt("stats_improvements"));
		statsAccuUnlockables = Math.Max(statsAccuUnlockables, result.GetInt("stats_unlockables"));

		// Sent as a JSON text (ServerAPI.Prestige), so it may come back as text or as a list.
		List<object> skillCounts = result.GetList("stats_skill_count");
		if (skillCounts == null && result.GetString("stats_skill_count").Length > 0)
		{
			skillCounts = MiniJSON.Json.Deserialize(result.GetString("stats_skill_count")) as List<object>;
		}
		if (skillCounts != null)
		{
			for (int i = 0; i < skillCounts.Count && i < statsSkillCount.Count; i++)
			{
				int count;
				if (GHTool.TryConvert(skillCounts[i], out count))
				{
					statsSkillCount[i] = Math.Max(statsSkillCount[i], count);
				}
			}
		}
	}
	#endregion

	#region Achievements
	public double GetAchievementProgress(AchievementType iType)
	{
		switch (iType)
		{
			case AchievementType.PrestigeBonus:
				return Singleton<CountryModel>.instance.prestigeBonus;
			case AchievementType.TechCards:
				return Singleton<TechModel>.instance.techCardReceivedCount;
		}
		return 0;
	}

	/// <summary>
	/// Grants every achievement of the type that has been reached and not yet claimed: its diamonds
	/// fly in, a notification names it, and it stays claimed.
	/// </summary>
	public void RefreshAchievement(AchievementType iType)
	{
		foreach (AchievementInfo achievement in achievements)
		{
			if (achievement.type == iType && !achievement.claimed && achievement.IsReached())
			{
				achievement.SetClaimed(true);
				DiamondDisplay.Show(5f);
				Singleton<IAPModel>.instance.AddDiamondsWithAnimation(achievement.rewardDiamonds, DiamondTransactionType.Achievement);
				string message = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("ACHIEVEMENT_COMPLETED"), "[XXX]", achievement.GetName());
				Singleton<NotificationModel>.instance.ShowNotification(message, 3f);
			}
		}
	}
	#endregion
}
