using UnityEngine;
using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

//PlayerModel stores all data for a player.
//It doesn't manage other models, models only communicate with controllers
public class PlayerModel : Singleton<PlayerModel>, ISavableLocal
{
	public Action<double> SlowMoneyChangedDelegate; //only gets called once per frame if any other money call happens within that frame
	public Action<double> TapProfitChangedDelegate;		//a delegate for when tap profit changes
	public Action levelChangedDelegate;					//when level changed
	//save data
	public ObscuredDouble money					{ get; private set; }		// a storage 
	public ObscuredInt 	  level					{ get; private set; }		// player's level
	public ObscuredDouble currentProfit			{ get; private set; }		// player's tap profit, has everything applied (boosts, perm, perks, etc)
	public ObscuredDouble netWorth				{ get; private set; }		// summ over all time, used for calculating gems

	//refreshed data
	public double upgradeCost1					{ get; private set; }	// player cost to upgrade 1 level
	public double upgradeCost10					{ get; private set; }	// player cost to upgrade 10 levels
	public double upgradeCost100				{ get; private set; }	// player cost to upgrade 100 levels
	public double upgradeCostMax				{ get; private set; }	// player cost to upgrade to max
	public int upgradeMaxLevel					{ get; private set; }	//how many levels max affords
	public double currentStatsPPS				{ get; private set; }	// show in stats as Current PPS

	private DateTime lastTapMoneyAccumulatedUpdateTime = DateTime.Now;
	private double lastTapMoneyAccumulated;
	private double tapMoneyAccumulated;

	private ObscuredDouble baseProfit;	// base profit amount
	private bool moneyChangedThisFrame;

	//critical hit cache
	private float critChance;
	private double critMinMult;
	private double critMaxMult;

	void Awake()
	{
		//listen to events
		Singleton<GameController>.instance.GameLoadedDelegate += GameLoadedHandler;
		Singleton<BonusModel>.instance.bonusUpdatedDelegate += BonusUpdatedHandler;
		Singleton<BusinessModel>.instance.TotalBusinessPPSUpdatedAction += businessTotalProfitChangedHandler;

		currentStatsPPS = 0;
	    // Both loops run every second starting now, so the money broadcast is throttled to once
	    // per second rather than once per call.
	    InvokeRepeating("BroadCastSlowMoneyLoop", 0,1);
	    InvokeRepeating("CalcualtePPSLoop", 0,1);
	}
	
	void OnDestroy()
	{
		//stop listening to events
		Singleton<GameController>.instance.GameLoadedDelegate -= GameLoadedHandler;
		Singleton<BonusModel>.instance.bonusUpdatedDelegate -= BonusUpdatedHandler;
		Singleton<BusinessModel>.instance.TotalBusinessPPSUpdatedAction -= businessTotalProfitChangedHandler;
	}

	public SaveDict GetSaveDictLocal()
	{
		SaveDict saveDict = new SaveDict();
		saveDict.Add("money", (double)money);
		saveDict.Add("level", (int)level);
		saveDict.Add("baseProfit", (double)baseProfit);
		saveDict.Add("netWorth", (double)netWorth);
		return saveDict;
	}

	public void LoadSaveDictLocal(SaveDict saveDict)
	{
		// Missing keys fall back to a fresh player: no money, level 1, base profit multiplier 1,
		// zero net worth.
		money = saveDict.GetValueOrDefault<double>("money", 0);
		//start at level 1.
		level = saveDict.GetValueOrDefault<int>("level", 1);
		baseProfit = saveDict.GetValueOrDefault<double>("baseProfit", 1);
		netWorth = saveDict.GetValueOrDefault<double>("netWorth", 0);
	}
	void CalcualtePPSLoop ()
	{
        // Per-second tap earnings since the previous sample, divided by the real elapsed seconds
        // rather than assuming exactly one second between calls.
        double newStatsPPS = (tapMoneyAccumulated - lastTapMoneyAccumulated) / (GHTime.currentTime - lastTapMoneyAccumulatedUpdateTime).TotalSeconds;
		lastTapMoneyAccumulatedUpdateTime = GHTime.currentTime;
        lastTapMoneyAccumulated = tapMoneyAccumulated;
		// Exponential smoothing, with 70% weight on the new sample. Example: the new sample is 100
		// and the old value is 50, giving 0.7*100 + 0.3*50 = 85.
		float smoothing = 0.7f;
        currentStatsPPS = (double)((newStatsPPS * smoothing) + currentStatsPPS * (1 - smoothing));

        // Values below the tap profit are snapped. Below half of currentProfit they drop to 0
        // (treated as not tapping), otherwise they rise to exactly one tap per second.
        if (currentStatsPPS < (double)currentProfit)
		{
			if (currentStatsPPS<(double)currentProfit/2)
			{
                currentStatsPPS = 0;
			}
			else
			{
                currentStatsPPS = currentProfit;
			}
		}
	}

	private void businessTotalProfitChangedHandler(double amount)
	{
		RefreshCurrentProfit();
	}

	private void GameLoadedHandler(bool isNewGame, bool isNewLocalWorld)
	{
		RefreshCurrentProfit();
		RefreshCriticalProfit();
		RefreshUpgradeCost();
	}

	private void BonusUpdatedHandler(BonusType bonusType, double newVal)
	{ 
		if (bonusType == BonusType.CritAmount || bonusType == BonusType.CritChance)
		{
			RefreshCriticalProfit();
			return;
		}
		if (bonusType == BonusType.AllProfit || bonusType == BonusType.TapProfit)
		{
			RefreshCurrentProfit();
			return;
		}

		if (bonusType == BonusType.AllUpgradeCost || bonusType == BonusType.TapCost)
		{
			RefreshUpgradeCost();
			return;
		}
	}

	/// <summary>
	/// Adds (or subtracts when negative) money from player
	/// </summary>
	public void AddMoney(double amount)
	{
		if (amount<0)
		{
			Debug.LogError("Call SpendMoney if you want to spend!!!");
		}

		// Net worth grows with every credit and is never reduced by spending, so it tracks
		// lifetime earnings.
		money += amount;
		netWorth += amount;
		
		// This only marks the change. Listeners hear about it on the next BroadCastSlowMoneyLoop
		// tick, not immediately.
		moneyChangedThisFrame = true;

		Singleton<AchievementModel>.instance.UpdateMaxNetworth((double)netWorth);
		Singleton<AchievementModel>.instance.IncrementAccuCash(amount);
	}

	/// <summary>
	/// Spends moneyt, decrements amount from money before notifying
	/// </summary>
	public void SpendMoney(double amount)
	{
		// Spending does not touch netWorth and notifies listeners at once, skipping the throttled
		// path. It also does not refresh the max upgrade cost.
		money -= amount;
		this.BroadCastSlowMoneyChanged();
	}

	void BroadCastSlowMoneyChanged()
	{
		if(SlowMoneyChangedDelegate != null)
			SlowMoneyChangedDelegate((double)money);
	}

	void BroadCastSlowMoneyLoop()  // broadcast money changed at most once per frame
	{
		if(moneyChangedThisFrame)
		{
			moneyChangedThisFrame = false;
			RefreshMaxUpgradeCost();
			BroadCastSlowMoneyChanged();
		}
	}

	//check if the player has enough money
	public bool CheckEnoughMoney(double amountNeeded, bool showFundingPanel=true)
	{
		if (amountNeeded > (double)money)
		{
			if (GameModel.isTestMode)
			{
				Debug.Log("Not enough money. Need " + (amountNeeded-money) + " more.");
			}

			return false;
		}
		else
		{
			return true;
		}
	}

	//check if the player has enough money, and spend it if they do
	public bool CheckEnoughMoneyThenSpend(double amountNeeded, bool showFundingPanel=true)
	{
		bool didEnoughMoney = CheckEnoughMoney(amountNeeded, showFundingPanel);
		
		if (didEnoughMoney)
		{
			SpendMoney(amountNeeded);	
		}
		return didEnoughMoney;
	}

	/// <summary>
	/// Rolls money dice for the player, returns crit or not
	/// </summary>
	public bool IsTapMoneyCritical()
	{
		bool isCritical = false;
		float roll = UnityEngine.Random.value;

		// UnityEngine.Random.value lies in [0,1], so a critChance of 0 never crits and a
		// critChance above 1 always does.
		if (roll < critChance )
		{
			isCritical = true;
		}

		return isCritical;
	}

	public double GetCritialAmount()
	{
		// Between critMinMult and critMaxMult times the profit. Example: profit 10, roll 0.5, min 2,
		// max 4 gives 10*(0.5*2+2) = 30.
		return (double)currentProfit * (UnityEngine.Random.value * (critMaxMult - critMinMult) + critMinMult);
	}

	/// <summary>
	/// Adds currernt player profit to player money. Can work as normal tap for iAmount = 0 or earn iAmount money when iAmount>0
	/// </summary>
	public void EarnTapMoney(double iAmount = 0)
	{
		// Zero means a normal tap worth currentProfit. Negative amounts fall through both branches
		// and are ignored.
		if (iAmount == 0)
		{
			AddMoney((double)currentProfit);
			tapMoneyAccumulated += (double)currentProfit;
		}
		else if (iAmount > 0)
		{
			AddMoney(iAmount);
			tapMoneyAccumulated += iAmount;
		}
	}

	private void AddLevel(int numLevels)
	{
		SetLevel((int)level + numLevels);
	}

	private void SetLevel(int newLevel)
	{
		level = newLevel;
		RefreshUpgradeCost();
		RefreshCurrentProfit();

		if (levelChangedDelegate != null)
		{
			levelChangedDelegate();
		}
	}

	//determine the title the player has reached, 
	//postfix 1/2/3 for each networth order
	public string GetCurrentTitle()
	{
		// The exponent is split into groups of three. Example: exponent 7 gives title index 2 with
		// postfix 2 (7 % 3 = 1, plus 1).
		int mainExp = Singleton<AchievementModel>.instance.GetMaxNetworthExponent()/3;
		int secondExp = 1+Singleton<AchievementModel>.instance.GetMaxNetworthExponent()%3;
		
		// Clamped so the localization key never exceeds the highest title index.
		if (mainExp >= ServerVarsModel.maxPlayerTitleIndex)
		{
			mainExp = ServerVarsModel.maxPlayerTitleIndex;
		}
		
		string networth_key = "NETWORTH_NAME_";
		networth_key+= mainExp > ServerVarsModel.maxPlayerTitleIndex ? ServerVarsModel.maxPlayerTitleIndex : mainExp;
		string titleStr = LocalizationModel.GetLocalizedString(networth_key);

		if (secondExp == 1)
		{
			titleStr += ServerVarsModel.titlePostfix1;
		}
		else if (secondExp == 2)
		{
			titleStr += ServerVarsModel.titlePostfix2;		
		}
		else if (secondExp == 3)
		{	
			titleStr += ServerVarsModel.titlePostfix3;		
		}

		titleStr+= " (" + Singleton<AchievementModel>.instance.GetMaxNetworthExponent() + ")";
		return titleStr;
	}

	/// <summary>
	/// Upgrade a tap by number of levels, or to the max number of levels the player can afford. Deducts player money and increments tap levels.
	/// </summary>
	public void Upgrade(UpgradeAmount iAmount)
	{
		if (iAmount == UpgradeAmount.UpgradeMax)
		{
			UpgradeToMax();
		}
		else
		{
			Upgrade((int)iAmount);
		}
	}

	/// <summary>
	/// Upgrade a player by number of levels. Deducts player money and increments player levels.
	/// </summary>
	public void Upgrade(int numLevels = 1)
	{
		if (numLevels > 0)
		{
			//bound level to transform level
			int deltaLevel = BoundToTransformLevel(numLevels);
			double amountNeeded = GetUpgradeCost(deltaLevel);
			
			// At or past the level before the transform there is nothing left to buy.
			if (deltaLevel > 0 && CheckEnoughMoney(amountNeeded))
			{
				SpendMoney(amountNeeded);
				
				// The level is added after spending, so the refreshed costs and profit use the new
				// level.
				AddLevel((int)deltaLevel);

				Singleton<AchievementModel>.instance.IncrementAccuPlayerUpgrade(deltaLevel);
			}
		}
	}

	public bool IsReadyToTransform()
	{
		return level == ServerVarsModel.levelToTransformPlayer - 1;
	}

	public bool IsTransformed()
	{
		return level == ServerVarsModel.levelToTransformPlayer;
	}

	public void TransformPlayer()
	{
		// Jumps straight to the transform level with no money cost.
		AddLevel(ServerVarsModel.levelToTransformPlayer - level);
	}

	//caps deltaLevel to make sure level does not go above transform level
	int BoundToTransformLevel(int numLevels)
	{
		int result = numLevels;
		// Example: with transform level 50 and current level 45, a request for 10 becomes 4, so
		// the level stops at 49. The result can be zero or negative once the level is already at
		// or beyond the cap.
		int maxLevels = ServerVarsModel.levelToTransformPlayer - 1;

		if ((int)level + result > maxLevels)
		{
			result = maxLevels - (int)level;
		}
		return result;
	}

	/// <summary>
	/// Upgrade a player to the maximum number of levels they can afford. Deducts player money and increments player levels.
	/// </summary>
	public void UpgradeToMax()
	{
		int numUpgrades = GetMaxNumUpgrades(level, money);

		if (numUpgrades > 0)
		{
			Upgrade(numUpgrades);
		}
	}

	public double GetUpgradeCost(UpgradeAmount iUpgradeAmount)
	{
		double resultCost = 0;
		switch (iUpgradeAmount)
		{
			case UpgradeAmount.Upgrade1:
				resultCost = upgradeCost1;
				break;
			case UpgradeAmount.Upgrade10:
				resultCost = upgradeCost10;
				break;
			case UpgradeAmount.Upgrade100:
				resultCost = upgradeCost100;
				break;
			case UpgradeAmount.UpgradeMax:
				resultCost = upgradeCostMax;
				break;
		}
		return resultCost;
	} 

	/// <summary>
	/// Get the cost to upgrade a number of levels, given current level and base cost. Bases the calculation on the following formula math.sum(geo_series, cost, level, delta_level) = sum(cost * growth^n) where n is 'level' through 'level + deltaLevel - 1'.
	/// </summary>
	public double GetUpgradeCost(int deltaLevels)
	{
		return GetUpgradeCost(level, deltaLevels);
	}

	private double GetUpgradeCost(int currentLevel, int _deltaLevels)
	{
		// Deltas are capped here too, so cost queries for 10 or 100 levels can price fewer levels
		// near the transform cap.
		int deltaLevels = BoundToTransformLevel(_deltaLevels);
		double baseCost = GetBaseCost();
		float growth = ServerVarsModel.playerUpgradeCostGrowth;
		// This is the closed form of the geometric sum baseCost*growth^n for n from currentLevel
		// to currentLevel+delta-1. Example: base 10, growth 2, level 3, delta 2 gives 10*(32-8)/1
		// = 240 = 80+160. It requires growth != 1.
		double cost = baseCost * (Math.Pow(growth, currentLevel + deltaLevels) - Math.Pow(growth, currentLevel)) / (growth - 1);
		
		return cost;
	}

	/// <summary>
	/// Get the number of levels that a player can afford to upgrade by. Bases the calculation on inverting the formula passed to getUpgradeCost(level, deltaLevel, baseCost) and solving for level, then taking its floor value.
	/// </summary>
	private int GetMaxNumUpgrades()
	{
		return GetMaxNumUpgrades(level, money);
	}

	double GetBaseCost()
	{
		return ServerVarsModel.playerUpgradeCostBase * Singleton<BonusModel>.instance.GetBonus(BonusType.AllUpgradeCost) * Singleton<BonusModel>.instance.GetBonus(BonusType.TapCost);
	}

	private int GetMaxNumUpgrades(int currentLevel, double currentMoney)
	{
		double baseCost = GetBaseCost();
		float growth = ServerVarsModel.playerUpgradeCostGrowth;

		// This inverts the geometric-sum cost for the level reached: growth^(level+k) =
		// money*(growth-1)/baseCost + growth^level.
		double rightSideOfEquation = currentMoney * (growth-1) / baseCost + Math.Pow(growth, currentLevel);
		// The int cast floors the result, so the cost of the returned count never exceeds the
		// money held, apart from floating-point rounding.
		int maxUpgrades = (int)(Math.Log(rightSideOfEquation) / Math.Log(growth) - currentLevel);

		maxUpgrades = BoundToTransformLevel(maxUpgrades);
		return maxUpgrades;
	} 

	//refresh the cached upgrade costs
	void RefreshUpgradeCost()
	{
		upgradeCost1 = GetUpgradeCost(1);
		upgradeCost10 = GetUpgradeCost(10);
		upgradeCost100 = GetUpgradeCost(100);

		RefreshMaxUpgradeCost();
	}

	void RefreshMaxUpgradeCost()
	{
		//get the number of levels the player can afford to upgrade, and then the cost thereof
		upgradeMaxLevel = GetMaxNumUpgrades();
		upgradeCostMax = GetUpgradeCost(upgradeMaxLevel);

		// With nothing affordable, the max button still shows the price of a single level.
		if(upgradeMaxLevel == 0)
		{
			upgradeMaxLevel = 1;
			upgradeCostMax = upgradeCost1;
		}
	}
		
	public void ModifyBaseProfit(double multiplier)
	{
		SetProfitBase((double)baseProfit * multiplier);
		RefreshCurrentProfit();
	}
	
	void SetProfitBase(double newProfitBase)
	{
		baseProfit = newProfitBase;
		RefreshCurrentProfit();
	}

	//calculate the total profit from curve, tapmul, alltaps mult, perks, boosts, etc
	void RefreshCurrentProfit()
	{
		double total = 0;
		int firstCurveLevel = ServerVarsModel.playerFirstCurveLevel;
		// At or below the first curve level, profit equals the level number. Above it, profit
		// grows exponentially from the base.
		if (level <= firstCurveLevel)
		{
			total = level;
		}
		else
		{
			total = (double)baseProfit * ServerVarsModel.playerBaseProfit * Math.Pow(ServerVarsModel.playerProfitGrowth, (double)(level - firstCurveLevel));
		}

		currentProfit = total * Singleton<BonusModel>.instance.GetBonus(BonusType.TapProfit) * Singleton<BonusModel>.instance.GetBonus(BonusType.AllProfit);

		// Once transformed, each tap also earns a multiple of the total business profit per
		// second. That is why business PPS changes refresh this value.
		if (level >= ServerVarsModel.levelToTransformPlayer)
		{
			currentProfit += (double)Singleton<BusinessModel>.instance.currentTotalBusinessPPS * (double)ServerVarsModel.transformPlayerMultiplier;
		}

		// Every refresh notifies listeners, even when the value did not change.
		if (TapProfitChangedDelegate != null)
		{
			TapProfitChangedDelegate(currentProfit);
		}
	}
	
	void RefreshCriticalProfit()
	{
		critChance = ServerVarsModel.playerCritChance * (float)Singleton<BonusModel>.instance.GetBonus(BonusType.CritChance);
		critMinMult = ServerVarsModel.playerCritMinMult * Singleton<BonusModel>.instance.GetBonus(BonusType.CritAmount);
		critMaxMult = ServerVarsModel.playerCritMaxMult * Singleton<BonusModel>.instance.GetBonus(BonusType.CritAmount);
	}

	public int GetNetworthExponent()
	{
		// Log10 truncated toward zero. Example: a net worth of 12,345 gives 4. A net worth below 1
		// gives a non-positive value.
		return (int)Math.Log10((double)netWorth);
	}
	
	public void TestPrintPlayerModel()
	{
		string playerModelPrint = string.Empty;
		playerModelPrint += "lvl:" + level;
		playerModelPrint += ", profit:" + currentProfit;
		playerModelPrint += ", baseProfit:" + baseProfit;
		playerModelPrint += ", upgradeCost:" + GetUpgradeCost(1);
		Debug.LogError(playerModelPrint);
	}
}
