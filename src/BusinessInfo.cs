/*
 * Tracks one money-earning business: its level, base profit, cycle duration and cost, plus a
 * cached profit rate, cycle speed and current cost that are recomputed from BonusModel bonuses
 * when a base value or the level is assigned through its properties. Elapsed time enters through
 * the Accumulate methods, which turn it into cycle progress in collectPercentage. Auto-collect
 * businesses pay PlayerModel for each whole cycle at once. Manual ones stop at a full bar and
 * raise businessReadyToCollectDelegate, then CollectMoneyManually pays one cycle and starts over.
 * State round-trips through a string-keyed dictionary.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class BusinessInfo
{
	public BusinessID ID;

	public BonusType businessBonusType = BonusType.Business1Profit;

	private ObscuredDouble _baseProfit;

	private ObscuredDouble _currentPPS;

	private ObscuredFloat _baseDuration;

	public float costGrowth = 1f;

	private ObscuredDouble _baseCost;

	private ObscuredDouble _currentCost;

	private ObscuredInt _level;

	private bool _autoCollect;

	public int improvementCount;

	public Action businessReadyToCollectDelegate;

	public Action<double> businessCollectedMoneyDelegate;

	public double baseProfit
	{
		get
		{
			return _baseProfit;
		}
		set
		{
			UpdateBaseProfit(value);
		}
	}

	public double currentPPS => _currentPPS;

	public float baseDuration
	{
		get
		{
			return _baseDuration;
		}
		set
		{
			UpdateBaseDuration(value);
		}
	}

	public bool fastCollect { get; private set; }

	public ObscuredFloat currentSpeed { get; private set; }

	public float collectPercentage { get; private set; }

	public double baseCost
	{
		get
		{
			return _baseCost;
		}
		set
		{
			UpdateBaseCost(value);
		}
	}

	public double currentCost => _currentCost;

	public int level
	{
		get
		{
			return _level;
		}
		set
		{
			UpdateLevel(value);
		}
	}

	public bool autoCollect
	{
		get
		{
			return _autoCollect;
		}
		set
		{
			UpdateAutoCollect(value);
		}
	}

	public Dictionary<string, object> GetSaveDict()
	{
		return new Dictionary<string, object>
		{
			{
				"ID",
				ID
			},
			{
				"BonusType",
				businessBonusType
			},
			{
				"baseProfit",
				baseProfit
			},
			{
				"baseDuration",
				baseDuration
			},
			{
				"level",
				level
			},
			{
				"collectTime",
				collectPercentage
			},
			{
				"baseCost",
				baseCost
			},
			{
				"autoCollect",
				autoCollect
			},
			{
				"improvementCount",
				improvementCount
			}
		};
	}

	/// <summary>
	/// Each key is optional, and a missing one leaves the current value. Backing fields are written
	/// directly, bypassing the Update methods, so currentPPS, currentCost and currentSpeed keep
	/// their old values until the Refresh methods run.
	/// </summary>
	public void LoadSaveDict(Dictionary<string, object> saveDict)
	{
		if (saveDict.ContainsKey("ID"))
		{
			ID = (BusinessID)(int)saveDict["ID"];
		}
		if (saveDict.ContainsKey("BonusType"))
		{
			businessBonusType = (BonusType)(int)saveDict["BonusType"];
		}
		if (saveDict.ContainsKey("baseProfit"))
		{
			_baseProfit = (double)saveDict["baseProfit"];
		}
		if (saveDict.ContainsKey("baseDuration"))
		{
			_baseDuration = (float)saveDict["baseDuration"];
		}
		if (saveDict.ContainsKey("level"))
		{
			_level = (int)saveDict["level"];
		}
		if (saveDict.ContainsKey("collectTime"))
		{
			collectPercentage = (float)saveDict["collectTime"];
		}
		if (saveDict.ContainsKey("baseCost"))
		{
			_baseCost = (double)saveDict["baseCost"];
		}
		if (saveDict.ContainsKey("autoCollect"))
		{
			autoCollect = (bool)saveDict["autoCollect"];
		}
		if (saveDict.ContainsKey("improvementCount"))
		{
			improvementCount = (int)saveDict["improvementCount"];
		}
	}

	private void UpdateAutoCollect(bool newValue)
	{
		_autoCollect = newValue;
	}

	private void UpdateLevel(int newValue)
	{
		_level = newValue;
		RefreshCurrentPPS();
		RefreshCurrentCost();
	}

	private void UpdateBaseProfit(double newValue)
	{
		_baseProfit = newValue;
		RefreshCurrentPPS();
	}

	private void UpdateBaseDuration(float newValue)
	{
		_baseDuration = newValue;
		RefreshCurrentDuration();
	}

	private void UpdateBaseCost(double newValue)
	{
		_baseCost = newValue;
		RefreshCurrentCost();
	}

	/// <summary>
	/// Sum of a geometric series: the step from level k costs currentCost times costGrowth^k, for k
	/// from level to level + numOfLevels - 1. Example: currentCost 10, costGrowth 2, level 1 and
	/// two levels give 10 * (8 - 2) / 1 = 60, which is 20 + 40.
	/// </summary>
	public double GetUpgradeCost(int numOfLevels = 1)
	{
		return currentCost * (Math.Pow(costGrowth, level + numOfLevels) - Math.Pow(costGrowth, level)) / (double)(costGrowth - 1f);
	}

	public TimeSpan GetTimeLeftToCollect()
	{
		// Remaining fraction of the cycle divided by progress per second. Example: half done at
		// speed 0.25 gives 0.5 / 0.25 = 2 seconds.
		return TimeSpan.FromSeconds((1f - collectPercentage) / (float)currentSpeed);
	}

	public double RefreshCurrentPPS()
	{
		// Profit rate is level times base profit times every bonus that applies. Level 0 therefore
		// gives 0. The speed bonus is included: GetCurrentProfit pays this rate over the
		// shortened cycle.
		_currentPPS = (int)_level * baseProfit * Singleton<BonusModel>.instance.GetBonus(BonusType.AllProfit) * Singleton<BonusModel>.instance.GetBonus(BonusType.AllBusinessProfit) * Singleton<BonusModel>.instance.GetBonus(businessBonusType) * Singleton<BonusModel>.instance.GetBonus(BonusType.AllBusinessSpeed);
		return _currentPPS;
	}

	public void RefreshCurrentDuration()
	{
		// Cycles per second: the speed bonus over the base cycle length. Example: bonus 2 with
		// baseDuration 4 gives 0.5, so fastCollect is false; baseDuration 1 gives 2 and sets it.
		currentSpeed = (float)Singleton<BonusModel>.instance.GetBonus(BonusType.AllBusinessSpeed) / baseDuration;
		fastCollect = currentSpeed >= 1f;
	}

	public double RefreshCurrentCost()
	{
		_currentCost = baseCost * Singleton<BonusModel>.instance.GetBonus(BonusType.AllUpgradeCost);
		return _currentCost;
	}

	public double AccumulateCollectTimeByInactiveTime(float seconds)
	{
		// Offline progress is divided by the current amount of each active duration skill.
		// Example: 100 seconds at speed 0.25 with one skill at 2 adds 100 * 0.25 / 2 = 12.5
		// cycles.
		float num = 1f;
		if (Singleton<SkillModel>.instance.IsSkillActive(SkillID.BusinessDuration))
		{
			num /= Singleton<SkillModel>.instance.GetCurrentSkillAmount(SkillID.BusinessDuration);
		}
		if (Singleton<SkillModel>.instance.IsSkillActive(SkillID.BusinessDurationFairy))
		{
			num /= Singleton<SkillModel>.instance.GetCurrentSkillAmount(SkillID.BusinessDurationFairy);
		}
		return AccumulateCollectTimeBySpeed(seconds * (float)currentSpeed * num);
	}

	public void AccumulateCollectTimeByTime(float seconds)
	{
		AccumulateCollectTimeBySpeed(seconds * (float)currentSpeed);
	}

	/// <summary>
	/// Splits progress into whole cycles and a remainder. Example: 0.7 plus 1.8 is 2.5, so two
	/// cycles with 0.5 left; autoCollect pays both at once, while manual mode pins the bar at 1 and
	/// returns 0.
	/// </summary>
	public double AccumulateCollectTimeBySpeed(float moreAmount)
	{
		double result = 0.0;
		float previousPercentage = collectPercentage;
		float num = collectPercentage + moreAmount;
		int num2 = (int)num;
		collectPercentage = num - num2;
		if (autoCollect)
		{
			result = CollectMoney(num2);
		}
		else if (num2 >= 1)
		{
			// The ready event fires only on the first fill; a full bar that gains more progress is
			// pinned again silently.
			if (previousPercentage < 1f && businessReadyToCollectDelegate != null)
			{
				businessReadyToCollectDelegate();
			}
			collectPercentage = 1f;
		}
		return result;
	}

	public bool CanCollectManually()
	{
		if (!autoCollect)
		{
			return collectPercentage >= 1f;
		}
		return false;
	}

	public void CollectMoneyManually()
	{
		if (CanCollectManually())
		{
			double obj = CollectMoney();
			// Progress is reset before the listener runs, so a listener reading collectPercentage
			// sees 0.
			ResetCollectTime();
			if (businessCollectedMoneyDelegate != null)
			{
				businessCollectedMoneyDelegate(obj);
			}
		}
	}

	public double CollectMoney(int times = 1)
	{
		double num = GetCurrentProfit() * (double)times;
		Singleton<PlayerModel>.instance.AddMoney(num);
		return num;
	}

	public double GetCurrentProfit()
	{
		// Profit per collection is the per-second rate times the cycle the speed bonus shortens.
		return currentPPS * (double)baseDuration / Singleton<BonusModel>.instance.GetBonus(BonusType.AllBusinessSpeed);
	}

	private void ResetCollectTime()
	{
		collectPercentage = 0f;
	}

	public string GetProfitString()
	{
		// An unbought business shows one cycle of base profit with no bonuses applied; a fast
		// business shows its per-second rate, others their profit per collection.
		if (level == 0)
		{
			return string.Format(LocalizationModel.GetLocalizedString("PER_COLLECT"), GHTool.ShowDoubleInShortString(baseProfit * (double)baseDuration));
		}
		if (fastCollect)
		{
			return string.Format(LocalizationModel.GetLocalizedString("PER_SECOND"), GHTool.ShowDoubleInShortString(currentPPS));
		}
		return string.Format(LocalizationModel.GetLocalizedString("PER_COLLECT"), GHTool.ShowDoubleInShortString(GetCurrentProfit()));
	}

	public void AddToImprovementCount()
	{
		improvementCount++;
		if (GameModel.isTestMode)
		{
			UnityEngine.Debug.Log("Improvment count now: " + improvementCount);
		}
	}
}
