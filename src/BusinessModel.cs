/*
 * Keeps the state of every business in the game, built from the BusinessInfo and ImprovementInfo
 * tables, and runs its economy. On Awake it parses the improvement milestones, creates one
 * BusinessInfo for each BusinessID, and subscribes to reset, load, bonus and offline-time events.
 * Start then begins two repeating timers: one advances each owned business's collect time every
 * 0.1 s, and one totals profit per second once a second. Upgrades spend money, raise the level and
 * apply every milestone improvement crossed. Bonus changes and improvements scale base values and
 * push the new profit, speed or cost to listeners through the public delegates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BusinessModel : Singleton<BusinessModel>, ISavableLocal {
	/// <summary>
	/// One entry per BusinessID value, rebuilt from the table on reset. Most methods index it
	/// directly, so an unknown ID throws KeyNotFoundException.
	/// </summary>
	private Dictionary<BusinessID, BusinessInfo> allBusinesses;
	/// <summary>
	/// Improvement milestones keyed by the business level at which they apply. A later table row
	/// with the same level replaces an earlier one.
	/// </summary>
	private Dictionary<int, ImprovementInfo> allImprovementInfos;

	public GameObject businessSuperchargedPS;
	/// <summary>
	/// The spawned supercharged effect, or null when none is shown. ShowSupercharged and
	/// HideSupercharged use it to keep at most one instance alive.
	/// </summary>
	private GameObject currentSuperchargedPS;

	/// <summary>
	/// Change events for each business. Every caller checks for null before invoking, so any of
	/// them may stay unassigned.
	/// </summary>
	public Action<BusinessID, double> businessProfitChangedDelegate;
	public Action<BusinessID, float> businessSpeedChangedDelegate;
	public Action<BusinessID, double> businessCostChangedDelegate;
	public Action<BusinessID, int> businessLevelChangedDelegate;
	/// <summary>
	/// Receives the business, its new improvement count and the previous count.
	/// </summary>
	public Action<BusinessID, int, int> businessImprovementCountChangedDelegate;
	public Action<BusinessID, bool> businessAutoCollectChangedDelegate;

    public Action<double> InactiveMoneyCollectedDelegate;

	public Action<double> TotalBusinessPPSUpdatedAction;

    /// <summary>
    /// Sum of currentPPS over businesses above level 0, recomputed once a second by
    /// RunCurrentTotalBusinessPPSTimer.
    /// </summary>
    public double currentTotalBusinessPPS { get; private set; }

	private float doubleProfitDiamondTimeLeft;
	private float doubleProfitVideoTimeLeft;

	/// <summary>
	/// Interval in seconds of the business timer. RunBusinessTimer adds this same amount on each
	/// tick, so the real elapsed time and the accumulated time stay in step.
	/// </summary>
	private float deltaTime = 0.1f;


    void Awake()
    {
        // Subscribes to the GameController, BonusModel and GHTime singletons, so they must exist
        // before this Awake runs. OnDestroy removes the same handlers.
        GameController.instance.GameResetDelegate += GameResetHandler;
        GameController.instance.GameLoadedDelegate += GameLoadedHandler;
		BonusModel.instance.bonusUpdatedDelegate += BonusUpdatedHandler;
        GHTime.instance.InactiveElapsedTime += InactiveElapsedTimeHandler;

        ParseImprovementInfo();
    	InitAllBusinesses();
    }

	void Start() {
		// InvokeRepeating finds the methods by their string names, so renaming RunBusinessTimer or
		// RunCurrentTotalBusinessPPSTimer silently stops these timers.
		InvokeRepeating("RunBusinessTimer", 0, deltaTime);
		InvokeRepeating("RunCurrentTotalBusinessPPSTimer", 0, 1);
	}

	void OnDestroy() {
        GameController.instance.GameResetDelegate -= GameResetHandler;
        GameController.instance.GameLoadedDelegate -= GameLoadedHandler;
		BonusModel.instance.bonusUpdatedDelegate -= BonusUpdatedHandler;
        GHTime.instance.InactiveElapsedTime -= InactiveElapsedTimeHandler;
	}

	/// <summary>
	/// Replaces the whole dictionary with new BusinessInfo objects. It then fills base profit,
	/// duration, cost and cost growth from the BusinessInfo table, and a missing cell leaves that
	/// field at its BusinessInfo default.
	/// </summary>
	private void InitAllBusinesses() {
		allBusinesses = new Dictionary<BusinessID, BusinessInfo>();

		foreach (BusinessID businessID in Enum.GetValues(typeof(BusinessID))) {
			BusinessInfo newBusiness = new BusinessInfo();
			newBusiness.ID = businessID;

            // Maps each business to its own profit bonus type. An ID outside Business1 to
            // Business10 keeps Business1Profit.
            BonusType businessBonusType = BonusType.Business1Profit;
            switch(businessID)
            {
                case BusinessID.Business1 :
                    businessBonusType = BonusType.Business1Profit;
                    break;
                case BusinessID.Business2 :
                    businessBonusType = BonusType.Business2Profit;
                    break;
                case BusinessID.Business3 :
                    businessBonusType = BonusType.Business3Profit;
                    break;
                case BusinessID.Business4 :
                    businessBonusType = BonusType.Business4Profit;
                    break;
                case BusinessID.Business5 :
                    businessBonusType = BonusType.Business5Profit;
                    break;
                case BusinessID.Business6 :
                    businessBonusType = BonusType.Business6Profit;
                    break;
                case BusinessID.Business7 :
                    businessBonusType = BonusType.Business7Profit;
                    break;
                case BusinessID.Business8 :
                    businessBonusType = BonusType.Business8Profit;
                    break;
                case BusinessID.Business9 :
                    businessBonusType = BonusType.Business9Profit;
                    break;
                case BusinessID.Business10 :
                    businessBonusType = BonusType.Business10Profit;
                    break;
            }
            newBusiness.businessBonusType = businessBonusType;

			allBusinesses[businessID] = newBusiness;
		}

		InfoDoc infoDoc = InfoDocs.GetInfoDoc("BusinessInfo");
		for (int i = 0; i < infoDoc.GetRowCount(); ++i) {
			BusinessID businessID;
			if (infoDoc.TryGetCell<BusinessID>(i, "BusinessID", out businessID)) {
				double baseProfit;
				if (infoDoc.TryGetCell<double>(i, "BaseProfit", out baseProfit)) {
					allBusinesses[businessID].baseProfit = baseProfit;
				}

				float baseDuration;
				if (infoDoc.TryGetCell<float>(i, "BaseDuration", out baseDuration)) {
					allBusinesses[businessID].baseDuration = baseDuration;
				}

				double baseCost;
				if (infoDoc.TryGetCell<double>(i, "BaseCost", out baseCost)) {
					allBusinesses[businessID].baseCost = baseCost;
				}

				float costGrowth;
				if (infoDoc.TryGetCell<float>(i, "CostGrowth", out costGrowth)) {
					allBusinesses[businessID].costGrowth = costGrowth;
				}
			}
		}
	}

	/// <summary>
	/// Builds one ImprovementInfo for each table row that has a Level. Rows without one are
	/// skipped.
	/// </summary>
	private void ParseImprovementInfo() {
		allImprovementInfos = new Dictionary<int, ImprovementInfo>();
	
		InfoDoc infoDoc = InfoDocs.GetInfoDoc("ImprovementInfo");
		for (int i = 0; i < infoDoc.GetRowCount(); ++i) {
			int level;
			if (infoDoc.TryGetCell<int>(i, "Level", out level)) {
				ImprovementInfo improvementInfo = new ImprovementInfo();
				improvementInfo.level = level;

				ImprovementInfo.Type type;
				if (infoDoc.TryGetCell<ImprovementInfo.Type>(i, "Type", out type)) {
					improvementInfo.type = type;
				}

				if (infoDoc.TryGetCell<ImprovementInfo.Type>(i, "CombinedType", out type)) {
					improvementInfo.combinedType = type;
				}

				// Column AmountN holds the multiplier for the Nth business. A missing cell becomes
				// 1, so that business is left unchanged when the improvement is applied.
				float[] allAmounts = new float[Enum.GetValues(typeof(BusinessID)).Length];
				for (int j = 0; j < 10; ++j) {
					float amount;
					if (infoDoc.TryGetCell<float>(i, "Amount" + (j + 1), out amount)) {
						allAmounts[j] = amount;
					} else {
                        allAmounts[j] = 1;
                    }
				}
				improvementInfo.allAmounts = allAmounts;
				
				float combinedAmount;
				if (infoDoc.TryGetCell<float>(i, "CombinedAmount", out combinedAmount)) {
					improvementInfo.combinedAmount = combinedAmount;
				}

				allImprovementInfos[level] = improvementInfo;
			}
		}
	}

	/// <summary>
	/// Stores each business's own save dictionary, keyed by its BusinessID, under the single key
	/// allBusinesses.
	/// </summary>
	public SaveDict GetSaveDictLocal () {
        Dictionary<BusinessID, Dictionary<string, object>> saveDictOfAllBusinesses = new Dictionary<BusinessID, Dictionary<string, object>>();

        foreach (BusinessInfo info in allBusinesses.Values) {
            saveDictOfAllBusinesses[info.ID] = info.GetSaveDict();
        }
		
		SaveDict saveDict = new SaveDict();
		saveDict["allBusinesses"] = saveDictOfAllBusinesses;

		return saveDict;
	}

	/// <summary>
	/// Loads only the businesses present in the save; the others keep their current values. Any
	/// exception is logged and swallowed, so businesses loaded before the failure keep their loaded
	/// state.
	/// </summary>
	public void LoadSaveDictLocal (SaveDict saveDict) {
        try
        {
            if (saveDict.ContainsKey("allBusinesses"))
            {
                Dictionary<BusinessID, Dictionary<string, object>> saveDictOfAllBusinesses = saveDict.GetValueOrDefault<Dictionary<BusinessID, Dictionary<string, object>>>("allBusinesses");

                foreach (BusinessID businessID in saveDictOfAllBusinesses.Keys)
                {
                    allBusinesses[businessID].LoadSaveDict(saveDictOfAllBusinesses[businessID]);
                }
            }
        }
        catch (Exception e )
        {
            Debug.LogError("Failed to load BusinessInfoSave: " + e);
        }
	}

	/// <summary>
	/// Rebuilding from the tables returns every level and base value to its table value, so effects
	/// that improvements had on base profit and duration are dropped too.
	/// </summary>
	private void GameResetHandler() {
        InitAllBusinesses();
	}

	/// <summary>
	/// After a load, recomputes profit and duration for every business and notifies listeners even
	/// when a value is unchanged, so the UI matches the loaded state.
	/// </summary>
	private void GameLoadedHandler(bool newGame, bool newWorld) {
        foreach (BusinessID businessID in allBusinesses.Keys) {
            allBusinesses[businessID].RefreshCurrentPPS();
            allBusinesses[businessID].RefreshCurrentDuration();

            if (businessProfitChangedDelegate != null) {
                businessProfitChangedDelegate(businessID, allBusinesses[businessID].currentPPS);
            }

            if (businessSpeedChangedDelegate != null) {
                businessSpeedChangedDelegate(businessID, (float)allBusinesses[businessID].currentSpeed);
            }
        }
    }

    /// <summary>
    /// Gives each owned business the offline duration and sums the money each one reports.
    /// Listeners are told only when the total is positive.
    /// </summary>
    private void InactiveElapsedTimeHandler(float duration)
    {
        double totalCollectibles = 0.0;
        // Reaches businesses by casting 1 to 10 to BusinessID, so each of those values must be a
        // key in allBusinesses.
        for (int i = 1; i <= 10; ++i)
        {
            BusinessInfo business = allBusinesses[(BusinessID)i];

            if (business.level > 0)
            {
                totalCollectibles += business.AccumulateCollectTimeByInactiveTime(duration);
            }
        }

        if (totalCollectibles > 0)
        {
            if (InactiveMoneyCollectedDelegate != null)
            {
                InactiveMoneyCollectedDelegate(totalCollectibles);
            }
        }
    }

    /// <summary>
    /// Runs the same calculation as InactiveElapsedTimeHandler for a caller-chosen duration, and
    /// also writes the total to the error log.
    /// </summary>
    public void TestGainInactiveElapsedMoney(float duration)
    {
        double totalCollectibles = 0.0;
        for (int i = 1; i <= 10; ++i)
        {
            BusinessInfo business = allBusinesses[(BusinessID)i];

            if (business.level > 0)
            {
                totalCollectibles += business.AccumulateCollectTimeByInactiveTime(duration);
            }
        }

        Debug.LogError("Colelcted:" + totalCollectibles);

        if (totalCollectibles > 0)
        {
            if (InactiveMoneyCollectedDelegate != null)
            {
                InactiveMoneyCollectedDelegate(totalCollectibles);
            }
        }
    }

    /// <summary>
    /// Global profit bonuses refresh the profit of every business, and the speed bonus refreshes
    /// profit and then duration. A per-business profit bonus refreshes only that business, and
    /// bonus types not listed here are ignored.
    /// </summary>
    private void BonusUpdatedHandler(BonusType bonusType, double newValue) {
        switch (bonusType) {
            case BonusType.AllProfit:
                RefreshAllCurrentProfit();
                break;
            case BonusType.AllBusinessProfit:
                RefreshAllCurrentProfit();
                break;
            case BonusType.AllBusinessSpeed:
                RefreshAllCurrentProfit();
                RefreshAllCurrentDuration();
                break;
            case BonusType.Business1Profit:
                RefreshCurrentProfit(BusinessID.Business1);
                break;
            case BonusType.Business2Profit:
                RefreshCurrentProfit(BusinessID.Business2);
                break;
            case BonusType.Business3Profit:
                RefreshCurrentProfit(BusinessID.Business3);
                break;
            case BonusType.Business4Profit:
                RefreshCurrentProfit(BusinessID.Business4);
                break;
            case BonusType.Business5Profit:
                RefreshCurrentProfit(BusinessID.Business5);
                break;
            case BonusType.Business6Profit:
                RefreshCurrentProfit(BusinessID.Business6);
                break;
            case BonusType.Business7Profit:
                RefreshCurrentProfit(BusinessID.Business7);
                break;
            case BonusType.Business8Profit:
                RefreshCurrentProfit(BusinessID.Business8);
                break;
            case BonusType.Business9Profit:
                RefreshCurrentProfit(BusinessID.Business9);
                break;
            case BonusType.Business10Profit:
                RefreshCurrentProfit(BusinessID.Business10);
                break;
            case BonusType.AllUpgradeCost:
                RefreshAllCurrentCost();
                break;
        }
    }

    /// <summary>
    /// Unlike the other lookups here, returns null for an unknown ID instead of throwing.
    /// </summary>
    public BusinessInfo GetBusinessInfo(BusinessID businessID) {
        if (allBusinesses.ContainsKey(businessID)) {
            return allBusinesses[businessID];
        }

        return null; 
    }

    /// <summary>
    /// Looks up the key BUSINESS_NAME_ followed by the enum name, for example
    /// BUSINESS_NAME_Business3.
    /// </summary>
    public static string GetBusinessName(BusinessID businessID) {
        return LocalizationModel.GetLocalizedString("BUSINESS_NAME_" + businessID.ToString());
    }
    
    public static string GetBusinessDescription(BusinessID businessID)
    {
        return LocalizationModel.GetLocalizedString("BUSINESS_DESCRIPTION_" + businessID.ToString());
    }

    /// <summary>
    /// Returns the largest k with currentCost·(r^(L+k) − r^L)/(r − 1) ≤ money, where r is
    /// costGrowth and L is level. It solves for k as log base r of (money·(r − 1)/currentCost +
    /// r^L) minus L, then truncates. Example: money 1000, r 2, currentCost 100 and L 0 give n = 11
    /// and log2 11 ≈ 3.46, so 3 levels costing 700; a fourth would need 1500.
    /// </summary>
    public int GetMaxNumUpgrades(BusinessID businessID) {
        BusinessInfo businessInfo = allBusinesses[businessID];
        double n = (Singleton<PlayerModel>.instance.money * (businessInfo.costGrowth - 1)) / businessInfo.currentCost + Math.Pow(businessInfo.costGrowth, businessInfo.level);
        return (int)(Math.Log(n)/Math.Log(businessInfo.costGrowth) - businessInfo.level);
    }

    /// <summary>
    /// Nothing changes unless CheckEnoughMoneyThenSpend accepts the cost of numOfLevels levels. On
    /// success the level rises, then each improvement milestone above the old level, up to and
    /// including the new one, is applied in order.
    /// </summary>
    public void UpgradeBusiness(BusinessID businessID, int numOfLevels = 1) {
        BusinessInfo businessInfo = allBusinesses[businessID];
        if (Singleton<PlayerModel>.instance.CheckEnoughMoneyThenSpend(businessInfo.GetUpgradeCost(numOfLevels))) {
            businessInfo.level += numOfLevels;

            Singleton<AchievementModel>.instance.IncrementAccuBusinessUpgrade(numOfLevels);

            // Example: raising level 8 by 20 to 28 starts at milestone 10, applies 10 and 25, and
            // stops at 50.
            int currentImprovementLevel = GetNextImprovementLevel(businessInfo.level - numOfLevels);
            ImprovementInfo lastSingleImprovement = null;
            ImprovementInfo lastCombinedImprovement = null;

            while (currentImprovementLevel <= businessInfo.level) {
                // Milestone levels that have no table row are stepped over with no effect.
                if (allImprovementInfos.ContainsKey(currentImprovementLevel)) {
                    ImprovementInfo improvementInfo = allImprovementInfos[currentImprovementLevel];
                    lastSingleImprovement = improvementInfo;
                    ApplySingleBusinessImprovement(businessID, improvementInfo);

                    Singleton<AchievementModel>.instance.IncrementAccuImprovement(1);
                    
                    // The lowest level reaches a milestone only when the last business crosses it,
                    // so the all-business bonus is applied once, by the upgrade that brings the
                    // last business up to that level.
                    if (GetLowestBusinessLevel() >= currentImprovementLevel) {
                        lastCombinedImprovement = improvementInfo;
                        ApplyCombinedBusinessImprovement(improvementInfo);

                        Singleton<AchievementModel>.instance.IncrementAccuImprovement(1);
                    }
                }
                
                currentImprovementLevel = GetNextImprovementLevel(currentImprovementLevel);
            }

            // Only the last improvement crossed in this upgrade is announced, even when several
            // were applied.
            if (lastSingleImprovement != null) {
                Singleton<HUD>.instance.menuBar.ShowNotificationForBusiness(businessID, GetSingleImprovementDescription(businessID, lastSingleImprovement));
            }

            if (lastCombinedImprovement != null) {
                Singleton<NotificationModel>.instance.ShowNotification(GetCombinedImprovementDescription(lastCombinedImprovement), 3f);
            }
            
            if (businessLevelChangedDelegate != null) {
                businessLevelChangedDelegate(businessID, businessInfo.level);
            }

            Singleton<AdsModel>.instance.CheckIfNeedToShowRateGamePanel((int)businessID);
		}
	}

    /// <summary>
    /// Milestones are 10, 25 and 50, then each multiple of 100, and the result is always strictly
    /// above currentLevel. Examples: 9 gives 10, 10 gives 25, 50 gives 100 and 250 gives 300.
    /// </summary>
    public static int GetNextImprovementLevel(int currentLevel) {
        int targetLevel;

        if (currentLevel < 10) {
            targetLevel = 10;
        } else if (currentLevel < 25) {
            targetLevel = 25;
        } else if (currentLevel < 50) {
            targetLevel = 50;
        } else {
            targetLevel = (currentLevel / 100 + 1) * 100;
        }

        return targetLevel;
    }

    /// <summary>
    /// Returns null and logs an error when no improvement exists at that level.
    /// </summary>
    public ImprovementInfo GetImprovementInfo(int level) {
        ImprovementInfo improvementInfo = null;

        if (!allImprovementInfos.TryGetValue(level, out improvementInfo)) {
            Debug.LogError("ImprovementInfo at level " + level + " not found! Tell Alex!!!!!");
        }

        return improvementInfo;
    }

    /// <summary>
    /// Multiplies this business's base profit, or applies the speed change, using its own amount
    /// from the row. The improvement is counted even when the type is None, and listeners receive
    /// both the new and the previous count.
    /// </summary>
    private void ApplySingleBusinessImprovement(BusinessID businessID, ImprovementInfo improvementInfo) {
        float singleAmount = improvementInfo.GetSingleAmount(businessID);

        if (improvementInfo.type == ImprovementInfo.Type.Profit) {
            ModifyBaseProfit(businessID, singleAmount);
        } else if (improvementInfo.type == ImprovementInfo.Type.Speed) {
            ModifyBaseDuration(businessID, singleAmount);
        }

        allBusinesses[businessID].AddToImprovementCount();

        if (businessImprovementCountChangedDelegate != null) {
            businessImprovementCountChangedDelegate(businessID, allBusinesses[businessID].improvementCount, allBusinesses[businessID].improvementCount - 1);
        }
    }

    /// <summary>
    /// Applies combinedType and combinedAmount to every business. A None type changes nothing.
    /// </summary>
    private void ApplyCombinedBusinessImprovement(ImprovementInfo improvementInfo) {
        if (improvementInfo.combinedType == ImprovementInfo.Type.Profit) {
            ModifyAllBaseProfit(improvementInfo.combinedAmount);
        } else if (improvementInfo.combinedType == ImprovementInfo.Type.Speed) {
            ModifyAllBaseDuration(improvementInfo.combinedAmount);
        }
    }

    private string GetSingleImprovementDescription(BusinessID businessID, ImprovementInfo improvementInfo) {
        string formatString = string.Empty;

        formatString = GetBusinessName(businessID) + " " + improvementInfo.GetSingleDescription(businessID);
        return formatString;
    }

    private string GetCombinedImprovementDescription(ImprovementInfo improvementInfo) {
        string formatString = string.Empty;

        formatString = "All Businesses " + improvementInfo.GetCombinedDescription();
        
        return formatString;
    }

    /// <summary>
    /// Returns int.MaxValue only when there are no businesses.
    /// </summary>
    public int GetLowestBusinessLevel() {
        int lowestLevel = int.MaxValue;
        foreach (BusinessInfo businessInfo in allBusinesses.Values) {
            if (businessInfo.level < lowestLevel) {
                lowestLevel = businessInfo.level;
            }
        }
        return lowestLevel;
    }

    /// <summary>
    /// Counts businesses whose level is at least the given value, so a business exactly at that
    /// level is included.
    /// </summary>
    public int GetNumOfBusinessAboveLevel(int level) {
        int numOfBusinessAboveLevel = 0;
        foreach (BusinessInfo businessInfo in allBusinesses.Values) {
            if (businessInfo.level >= level) {
                ++numOfBusinessAboveLevel;
            }
        }
        return numOfBusinessAboveLevel;
    }

    public int GetBusinessCount() {
        return allBusinesses.Count;
    }

    public void ModifyAllBaseProfit(float multiplier) {
        foreach (BusinessID businessID in allBusinesses.Keys) {
            ModifyBaseProfit(businessID, multiplier);
        }
    }

    /// <summary>
    /// Scales base profit in place, so repeated calls compound: two calls with 2 give four times
    /// the profit.
    /// </summary>
    public void ModifyBaseProfit(BusinessID businessID, float multiplier) {
        BusinessInfo businessInfo = allBusinesses[businessID];
        businessInfo.baseProfit *= multiplier;

        if (businessProfitChangedDelegate != null) {
            businessProfitChangedDelegate(businessID, businessInfo.currentPPS);
        }
    }

    public void ModifyAllBaseDuration(float multiplier) {
        foreach (BusinessID businessID in allBusinesses.Keys) {
            ModifyBaseDuration(businessID, multiplier);
        }
    }

    /// <summary>
    /// Example: multiplier 2 turns a base duration of 4 into 2 and a base profit of 10 into 20.
    /// Only the speed delegate fires here, not the profit one.
    /// </summary>
    public void ModifyBaseDuration(BusinessID businessID, float multiplier) {
        BusinessInfo businessInfo = allBusinesses[businessID];
        businessInfo.baseDuration /= multiplier;

        // modify base profit based on the change rate of duration
        businessInfo.baseProfit *= multiplier;

        if (businessSpeedChangedDelegate != null) {
            businessSpeedChangedDelegate(businessID, (float)businessInfo.currentSpeed);
        }
    }

    public void ModifyAllBaseCost(float multiplier) {
        foreach (BusinessID businessID in allBusinesses.Keys) {
            ModifyBaseCost(businessID, multiplier);
        }
    }

    /// <summary>
    /// Scales base cost in place, so repeated calls compound, and reports currentCost to cost
    /// listeners.
    /// </summary>
    public void ModifyBaseCost(BusinessID businessID, float multiplier) {
        BusinessInfo businessInfo = allBusinesses[businessID];
        businessInfo.baseCost *= multiplier;

        if (businessCostChangedDelegate != null) {
            businessCostChangedDelegate(businessID, businessInfo.currentCost);
        }
    }

    /// <summary>
    /// Also sends the profit value, so profit listeners refresh after auto-collect is switched.
    /// </summary>
    public void ModifyAutoCollect(BusinessID iBusinessID, bool iAutoCollect) {
        BusinessInfo iBusinessInfo = allBusinesses[iBusinessID];
        iBusinessInfo.autoCollect = iAutoCollect;

        if (businessAutoCollectChangedDelegate != null) {
            businessAutoCollectChangedDelegate(iBusinessID, iAutoCollect);
        }

        if (businessProfitChangedDelegate != null)
        {
            businessProfitChangedDelegate(iBusinessID, iBusinessInfo.currentPPS);
        }
    }

    /// <summary>
    /// Recomputes currentPPS through BusinessInfo and notifies listeners only when the value
    /// changed.
    /// </summary>
    public void RefreshCurrentProfit(BusinessID businessID) {
        BusinessInfo businessInfo = allBusinesses[businessID];
        double oldProfit = businessInfo.currentPPS;
        double newProfit = businessInfo.RefreshCurrentPPS();
        
        if (businessProfitChangedDelegate != null && oldProfit != newProfit) {
            businessProfitChangedDelegate(businessID, newProfit);
        }
    }

    public void RefreshAllCurrentProfit() {
        foreach (BusinessID businessID in allBusinesses.Keys) {
            RefreshCurrentProfit(businessID);
        }
    }

    /// <summary>
    /// Compares currentSpeed as floats before and after the refresh, and notifies listeners only on
    /// a change.
    /// </summary>
    public void RefreshCurrentDuration(BusinessID businessID) {
        BusinessInfo businessInfo = allBusinesses[businessID];
        float oldDuration = (float)businessInfo.currentSpeed;
        businessInfo.RefreshCurrentDuration();

        if (businessSpeedChangedDelegate != null && oldDuration != (float)businessInfo.currentSpeed) {
            businessSpeedChangedDelegate(businessID, (float)businessInfo.currentSpeed);
        }
    }

    public void RefreshAllCurrentDuration() {
        foreach (BusinessID businessID in allBusinesses.Keys) {
            RefreshCurrentDuration(businessID);
        }
    }

    public void RefreshCurrentCost(BusinessID businessID) {
        BusinessInfo businessInfo = allBusinesses[businessID];
        double oldCost = businessInfo.currentCost;
        double newCost = businessInfo.RefreshCurrentCost();

        if (businessCostChangedDelegate != null && oldCost != newCost) {
            businessCostChangedDelegate(businessID, newCost);
        }
    }

    public void RefreshAllCurrentCost() {
        foreach (BusinessID businessID in allBusinesses.Keys) {
            RefreshCurrentCost(businessID);
        }
    }

    //VFX for business
    public void ShowSupercharged() {
        // Keeps at most one effect alive. HideSupercharged clears the field so that a later call
        // can spawn the effect again.
        if (currentSuperchargedPS != null) {
            return;
        }

        currentSuperchargedPS = Instantiate(businessSuperchargedPS, new Vector3(0f, -0.3f, 3.0f), Quaternion.identity) as GameObject;
    }

    public void HideSupercharged() {
        if (currentSuperchargedPS == null) {
            return;
        }

        Destroy(currentSuperchargedPS);
        currentSuperchargedPS = null;
    }

    /// <summary>
    /// Called every deltaTime seconds. Businesses at level 0 accumulate nothing.
    /// </summary>
    private void RunBusinessTimer() {
        for (int i = 1; i <= 10; ++i) {
            BusinessInfo business = allBusinesses[(BusinessID)i];
            if (business.level > 0) {
                business.AccumulateCollectTimeByTime(deltaTime);
            }
        }
    }

    /// <summary>
    /// Totals the profit per second of owned businesses. It stores and broadcasts the total only
    /// when it differs from the last one.
    /// </summary>
    public void RunCurrentTotalBusinessPPSTimer() {
        double oldValue = currentTotalBusinessPPS;

        double currentTotalBusinessPPSResult = 0;

        for (int i = 1; i <= 10; ++i) {
            BusinessInfo business = allBusinesses[(BusinessID)i];
            if (business.level > 0) {
                currentTotalBusinessPPSResult += business.currentPPS;
            }
        }

        if(oldValue != currentTotalBusinessPPSResult)
        {
            currentTotalBusinessPPS = currentTotalBusinessPPSResult;
    
            if (TotalBusinessPPSUpdatedAction != null)
            {
                TotalBusinessPPSUpdatedAction(currentTotalBusinessPPS);
            }
        }
    }

    /// <summary>
    /// Refreshes the total first, so the estimate does not wait for the next one-second tick.
    /// Example: 50 per second over 60 seconds gives 3000.
    /// </summary>
    public double EstimateAllBusinessProfitByTime(int seconds)
    {
        RunCurrentTotalBusinessPPSTimer();

        return currentTotalBusinessPPS * seconds;
    }

}

/// <summary>
/// Holds one milestone row. Its type and per-business amounts apply to the business that reaches
/// the level, while combinedType and combinedAmount apply to all businesses once every one of them
/// has reached it.
/// </summary>
public class ImprovementInfo {
    public enum Type {
        None,
        Profit,
        Speed
    }

    public int level;
    public Type type;
    public float[] allAmounts;

    public Type combinedType;
    public float combinedAmount;

    public override string ToString()
    {
        string info = string.Format("Level:{0} Type:{1} ", level, type);
        for (int i = 0; i < allAmounts.Length; ++i)
        {
            info += ("Amount" + (i+1) + ":" + allAmounts[i] + " ");
        }

        return info;
    }

    public float GetSingleAmount(BusinessID businessID) {
        // An ID with integer value n reads allAmounts[n − 1].
        return allAmounts[(int)businessID - 1];
    }

    public float GetCombinedAmount() {
        return combinedAmount;
    }

    public string GetSingleDescription(BusinessID businessID) {
        // Fills the localized IMPROVEMENT_ text for the type with the amount as a whole-number
        // percentage, so an amount of 2 appears as 200 percent.
        return string.Format(LocalizationModel.GetLocalizedString("IMPROVEMENT_" + type.ToString()), GetSingleAmount(businessID).ToString("P0"));
    }

    public string GetCombinedDescription()
    {
        return string.Format(LocalizationModel.GetLocalizedString("IMPROVEMENT_" + combinedType.ToString()), GetCombinedAmount().ToString("P0"));
    }
}
