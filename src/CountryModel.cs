/*
 * Tracks each world's prestige stats alongside a global country bonus and world unlocks, and runs
 * the prestige, world expansion, leaderboard and weekly war-result flows against the server.
 * Per-world values sit in three-slot arrays indexed by GameModel's current world, and the
 * properties read and write only the current world's slot. A prestige runs in stages: Prestige
 * checks war state, sync, networth and diamonds; then either the server callback or a delayed
 * OfflinePrestige fills the after-prestige fields; an animation plays; and
 * PrestigeAnimationFinishedHandler applies the values, saves, restarts the game and saves again.
 * LoadSaveDictGlobal must run before any per-world property is touched, because it allocates the
 * arrays. War timing comes from warEndsAt and the server's weekly end day and hour.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class CountryModel : Singleton<CountryModel>, ISavableGlobal {

    // Save these for each world.
    ObscuredDouble[] prestigeBonusSave;
    /// <summary>
    /// Indexed by (int)WorldID. GetTotalPrestigeCount sums all three slots, while
    /// HasPrestigedAtLeastOnce reads slot 0 only.
    /// </summary>
    ObscuredInt[] prestigeCountSave;
	/// <summary>
	/// Prestige refuses to run while current networth is below this value. It is overwritten with
	/// the current networth as each prestige starts, before the server answers.
	/// </summary>
	ObscuredDouble[] lastPrestigeNetworthSave; //for prestige requirement
	/// <summary>
	/// Every slot is zeroed when a war result arrives, so this only counts army sent since the last
	/// collected war. CalculateArmyAmountByNetworth returns only the part above it.
	/// </summary>
	ObscuredDouble[] armySentSave; // total army generated for that world
    ObscuredInt[] grandPrestigeCountSave;

    // Save these in global data.
    public ObscuredDouble countryBonus { get; private set; }
    /// <summary>
    /// Set only by ExpandCallBack. Cleared by CheckWorldCountAgainstServer or RelockWorlds.
    /// </summary>
    public ObscuredBool world2Unlocked { get; private set; }
	public ObscuredBool world3Unlocked { get; private set; }

    /// <summary>
    /// Each per-world property picks its slot from the current world, so switching worlds changes
    /// which slot all five touch. The arrays are null until LoadSaveDictGlobal allocates them.
    /// </summary>
    public double prestigeBonus  { 
        get {return (double)prestigeBonusSave[(int)Singleton<GameModel>.instance.currentWorld]; }
        set { prestigeBonusSave[(int)Singleton<GameModel>.instance.currentWorld] = (ObscuredDouble)value; }
    }

    public int prestigeCount { 
        get {return (int)prestigeCountSave[(int)Singleton<GameModel>.instance.currentWorld]; }
        set { prestigeCountSave[(int)Singleton<GameModel>.instance.currentWorld] = (ObscuredInt)value; }
    }

    public double lastPrestigeNetworth { 
        get {return (double)lastPrestigeNetworthSave[(int)Singleton<GameModel>.instance.currentWorld]; }
        set { lastPrestigeNetworthSave[(int)Singleton<GameModel>.instance.currentWorld] = (ObscuredDouble)value; }
    }

    public double armySent { 
        get {return (double)armySentSave[(int)Singleton<GameModel>.instance.currentWorld]; }
        set { armySentSave[(int)Singleton<GameModel>.instance.currentWorld] = (ObscuredDouble)value; }
    }

    public int grandPrestigeCount { 
        get {return (int)grandPrestigeCountSave[(int)Singleton<GameModel>.instance.currentWorld]; }
        set { grandPrestigeCountSave[(int)Singleton<GameModel>.instance.currentWorld] = (ObscuredInt)value; }
    }

    /// <summary>
    /// Blocks a second Prestige call while one is in flight. It is cleared when the animation
    /// finishes or when a server failure needs no resync; after an off-sync failure it stays set.
    /// </summary>
    public bool isPrestiging { get; private set; }
    /// <summary>
    /// DateTime.MaxValue means no war is pending: it is the load default and is set again once a
    /// war result is collected. A prestige response sets a real end time.
    /// </summary>
    public DateTime warEndsAt { get; private set; }
    public DateTime nextWarEndTime { get; private set; }
    /// <summary>
    /// Computed by SetNeedToShowWar.
    /// </summary>
    public bool needToShowWarResults { get; private set; }

    /// <summary>
    /// True only when the player paid diamonds. In that case the world's local save file is kept
    /// after the prestige animation.
    /// </summary>
    bool prestigeWithoutReset; // set to true when prestiging without reset
    /// <summary>
    /// Holds the handle returned by ScreenBlocker.Add. Both the prestige flow and
    /// GetGlobalLeaderboard write it, so a second Add replaces the first handle.
    /// </summary>
    int screenBlockerInt;
    /// <summary>
    /// The after-prestige fields hold the server's or the simulated result until
    /// PrestigeAnimationFinishedHandler applies them.
    /// </summary>
    double prestigeBonusAfterPrestige;
    double armySentAfterPrestige;
    int prestigeCountAfterPrestige;
    List<int> newTechCardsAfterPrestige = new List<int>();
    /// <summary>
    /// Not saved, so the tech card tutorial check runs at most once per lifetime of this object.
    /// </summary>
    bool prestigeTechCardShownOnce = false;

    public DateTime lastWarViewed;

    /// <summary>
    /// Cache of the last country leaderboard response. It is reused by GetCountryLeaderboard until
    /// it is older than the server refresh time.
    /// </summary>
    Dictionary<string, System.Object> countryPanelServerData;
    /// <summary>
    /// Reset to MinValue on load, so the first panel opened after a load always fetches fresh data.
    /// </summary>
    DateTime countryPanelDataDate;

    // Events
    public System.Action <double, double> PrestigeBonusChangedDelegate;
    /// <summary>
    /// Both events pass the old value first and the new value second.
    /// </summary>
    public System.Action <double, double> CountryBonusChangedDelegate;

    // Panel
    PrestigePanelScript currentPrestigePanel;

    /// <summary>
    /// Subscribes to three GameController events; OnDestroy removes exactly the same handlers.
    /// </summary>
    void Awake() {
        isPrestiging = false;
        Singleton<GameController>.instance.GameResetDelegate += GameResetHandler;
        Singleton<GameController>.instance.GameLoadedDelegate += GameLoadedHandler;
        Singleton<GameController>.instance.SaveFileLoadedDelegate += SaveFileLoadedHandler;
    }

    void OnDestroy() {
        Singleton<GameController>.instance.GameResetDelegate -= GameResetHandler;
        Singleton<GameController>.instance.GameLoadedDelegate -= GameLoadedHandler;
        Singleton<GameController>.instance.SaveFileLoadedDelegate -= SaveFileLoadedHandler;
    }

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// Keys are the field name plus the world index 0 to 2, for example "armySentSave1".
    /// LoadSaveDictGlobal reads the same keys, so renaming one loses old saved values.
    /// </summary>
    public SaveDict GetSaveDictGlobal() {
        SaveDict saveDict = new SaveDict();

        // Country stats per world
        for (int i = 0; i < 3; i++) {
            // Obscured values are cast to plain types before they are stored.
            saveDict.Add("prestigeBonusSave" + i, (double)prestigeBonusSave[i]);
            saveDict.Add("prestigeCountSave" + i, (int)prestigeCountSave[i]);
            saveDict.Add("lastPrestigeNetworthSave" + i, (double)lastPrestigeNetworthSave[i]);
            saveDict.Add("armySentSave" + i, (double)armySentSave[i]);
            saveDict.Add("grandPrestigeCountSave" + i, (int)grandPrestigeCountSave[i]);
        }

        // Country stats general
        saveDict.Add("countryBonus", (double)countryBonus);
        saveDict.Add("world2Unlocked", (bool)world2Unlocked);
		saveDict.Add("world3Unlocked", (bool)world3Unlocked);
        saveDict.Add("warEndsAt", warEndsAt);
        saveDict.Add("lastWarViewed", lastWarViewed);
        saveDict.Add("countryPanelData", countryPanelServerData);
        // Written here, but LoadSaveDictGlobal does not read it back.
        saveDict.Add("countryPanelDataDate", countryPanelDataDate);

        return saveDict;
    }

    /// <summary>
    /// Missing keys fall back to zero or false. warEndsAt falls back to MaxValue (no pending war)
    /// and lastWarViewed to MinValue.
    /// </summary>
    public void LoadSaveDictGlobal(SaveDict saveDict) {
        // Country stats per world
        prestigeBonusSave = new ObscuredDouble[3];
        prestigeCountSave = new ObscuredInt[3];
        lastPrestigeNetworthSave = new ObscuredDouble[3];
        armySentSave = new ObscuredDouble[3];
        grandPrestigeCountSave = new ObscuredInt[3];
        for (int i = 0; i < 3; i++) {
            prestigeBonusSave[i] = saveDict.GetValueOrDefault<double>("prestigeBonusSave" + i, 0);
            prestigeCountSave[i] = saveDict.GetValueOrDefault<int>("prestigeCountSave" + i, 0);
            lastPrestigeNetworthSave[i] = saveDict.GetValueOrDefault<double>("lastPrestigeNetworthSave" + i, 0);
            armySentSave[i] = saveDict.GetValueOrDefault<double>("armySentSave" + i, 0);
            grandPrestigeCountSave[i] = saveDict.GetValueOrDefault<int>("grandPrestigeCountSave" + i, 0);
        }

        // Country stats general
        countryBonus = saveDict.GetValueOrDefault<double>("countryBonus", 0);
        world2Unlocked = saveDict.GetValueOrDefault<bool>("world2Unlocked", false);
		world3Unlocked = saveDict.GetValueOrDefault<bool>("world3Unlocked", false);
        warEndsAt = saveDict.GetValueOrDefault<DateTime>("warEndsAt", DateTime.MaxValue);
        lastWarViewed = saveDict.GetValueOrDefault<DateTime>("lastWarViewed", System.DateTime.MinValue);
        // GetValueOrEmpty keeps the cache from starting as null when the key is missing.
        countryPanelServerData = saveDict.GetValueOrEmpty<Dictionary<string, System.Object>>("countryPanelData");
        countryPanelDataDate = System.DateTime.MinValue;
    }

    /// <summary>
    /// For a new game, lastWarViewed is set to now before the war timing is computed. Passing true
    /// lets SetNeedToShowWar request the war result immediately when one is due.
    /// </summary>
    public void SaveFileLoadedHandler(bool isNewGame, bool isNewLocalWorld) {
        if (isNewGame) {
            lastWarViewed = GHTime.currentTimeUTC;
        }

        SetNextWarEndTime(true);
    }
    /// <summary>
    /// Bonuses are percentages. ModifyBonus gets the ratio of the new multiplier to the old one, so
    /// the old factor is swapped out rather than stacked. Example: old 4 and new 5 give 1.05 / 1.04
    /// ≈ 1.0096. An equal value does nothing and raises no event.
    /// </summary>
    public void SetCountryBonus(double newCountryBonus) {
        if (countryBonus != newCountryBonus) {
            double oldCountryBonus = countryBonus;
            countryBonus = newCountryBonus;
            Singleton<BonusModel>.instance.ModifyBonus(BonusType.AllProfit, (1  + countryBonus * 0.01f) / (1 + oldCountryBonus * 0.01f));

            if (CountryBonusChangedDelegate != null) {
                CountryBonusChangedDelegate(oldCountryBonus, countryBonus);
            }
        }
    }

    /// <summary>
    /// Uses the same new/old ratio as SetCountryBonus. PrestigeAnimationFinishedHandler passes
    /// false, which skips the multiplier change but still raises PrestigeBonusChangedDelegate.
    /// </summary>
    void SetPrestigeBonus(double newAmount, bool needToCallBonusModel = true) {
        if (prestigeBonus != newAmount) {
            double oldPrestigeBonus = prestigeBonus;
            prestigeBonus = newAmount;
            if (needToCallBonusModel) {
                Debug.LogError("newAmount:" + newAmount);
                Debug.LogError("oldAmount:" + oldPrestigeBonus);
                Singleton<BonusModel>.instance.ModifyBonus(BonusType.AllProfit, (1 + newAmount * 0.01f) / (1 + oldPrestigeBonus * 0.01f));
            }

            if (PrestigeBonusChangedDelegate != null) {
                PrestigeBonusChangedDelegate(oldPrestigeBonus, newAmount);
            }
        }
    }

    /// <summary>
    /// Overwrites every world's stats with the server values. Prestige bonus is written straight
    /// into the array, so, unlike the country bonus, it neither changes the BonusModel multiplier
    /// nor raises an event.
    /// </summary>
    public void SyncCountryModelToServer(ServerResponse result, bool _needToForceReset = false) {
        SetCountryBonus(result.GetDouble("country_bonus"));
        CheckWorldCountAgainstServer(result.GetInt("world_count"));

        for (int i = 0; i < 3; i++) {
            armySentSave[i] = result.GetDouble("world_" + i + "_army_sent");
            grandPrestigeCountSave[i] = result.GetInt("world_" + i + "_grand_prestige_count");
            lastPrestigeNetworthSave[i] = result.GetDouble("world_" + i + "_net_worth");
            prestigeBonusSave[i] = result.GetDouble("world_" + i + "_prestige_bonus");
            int prestigeCount = result.GetInt("world_" + i + "_prestige_count");
            // The comparison must happen before the local count is replaced below.
            if (_needToForceReset || prestigeCount != prestigeCountSave[i]) {
                if (_needToForceReset) {
                    GHTool.LogErrorInTestMode("deleting world " + i + " save because force resetting");
                }else {
                    GHTool.LogErrorInTestMode("world " + i + " prestige count is different from server" + prestigeCount + "(s)/" + prestigeCountSave[i] + ". Deleting save file if needed");
                }
                prestigeCountSave[i] = prestigeCount;
                bool resetStats = result.GetBool("world_" + i + "_reset_stats", false);
                // The world's local save file is removed only when a reset is forced or the server
                // flags reset_stats, and only while the server variable restartWrongPrestigeCount
                // is set.
                if (_needToForceReset || resetStats) {
                    GHTool.LogErrorInTestMode("Resetting " + (WorldID)i + " ...");
                    // only resets save if we need to (most likely just to disable this feature), otherwise just set to server value
                    if (ServerVarsModel.restartWrongPrestigeCount) {
                        SaveModel.RemoveLocalSaveFile((WorldID)i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Always writes the world 0 slot, whatever the current world is.
    /// </summary>
    public void TestSetPrestigeCount() {
        prestigeCountSave[0] = 5;
    }

    public int GetPrestigeCountForWorld(WorldID id) {
        return (int)prestigeCountSave[(int)id];
    }

    void SetArmySent(double newAmount) {
        armySent = newAmount;
    }

    /// <summary>
    /// Clears every world, not just the current one.
    /// </summary>
    void ResetArmySentAfterWar() {
        for (int i = 0; i < 3; i++) {
            armySentSave[i] = 0;
        }
    }

    /// <summary>
    /// Checks run in order and each returns early: already prestiging, war result pending, not
    /// synced, networth too low, diamonds missing. Only after all of them pass is the screen
    /// blocked and the request sent.
    /// </summary>
    public void Prestige(bool withoutReset) {
        if (isPrestiging) {
            // already prestiging, just wait for the result
            return;
        }

        // When the war has ended, this call also starts fetching the result or punishing a caught
        // cheater. It returns true either way, so the prestige waits.
        if (CheckIfNeedToGetWarResult()) {
            GHTool.LogErrorInTestMode("Can't prestige before handling war result!");
            // block screen for 4s so user can't click area while waiting to get feedback from server
            ScreenBlocker.Add(4f);
            return;
        }

        // check if can prestige
        if (!Singleton<AccountModel>.instance.IsSyncedToServer()) {
            string notificationMsg = LocalizationModel.GetLocalizedString("PRESTIGE_NO_INTERNET");
            Singleton<NotificationModel>.instance.ShowNotification(notificationMsg, 5f);
            return;
        }

        // check if player still has networth
        if (Singleton<PlayerModel>.instance.netWorth < lastPrestigeNetworth || Singleton<PlayerModel>.instance.netWorth < ServerVarsModel.prestigeReq) {
            if (GameModel.isTestMode) {
                string notificationMsg = "Networth not enough to prestige: " + GHTool.ShowDoubleInShortString(Singleton<PlayerModel>.instance.netWorth) + "/" + GHTool.ShowDoubleInShortString(lastPrestigeNetworth);
                Singleton<NotificationModel>.instance.ShowNotification(notificationMsg, 5f);
            }
            return;
        }

        prestigeWithoutReset = false;
        if (withoutReset) {
            // Diamonds are spent here before the request. PrestigeCallBack refunds them on some
            // failures when result.Sender is true.
            if (Singleton<IAPModel>.instance.CheckEnoughDiamondThenSpend(ServerVarsModel.prestigeDiamondCost, DiamondTransactionType.Server)) {
                prestigeWithoutReset = true;
            }else {
                return;
            }
        }

        if (GameModel.isTestMode) {
            Debug.Log("Prestiging...");
        }
        isPrestiging = true;
        screenBlockerInt = ScreenBlocker.Add();
        // Recorded before the server call, so the new minimum stands even if the call fails.
        lastPrestigeNetworth = Singleton<PlayerModel>.instance.netWorth;
        // Players not marked NotCheater get a simulated prestige one second later. Invoke finds
        // OfflinePrestige by its string name, so renaming that method breaks this path.
        if (Singleton<AccountModel>.instance.cheaterState == CheaterState.NotCheater) {
            ServerAPI.Prestige(prestigeWithoutReset, PrestigeCallBack);

        }else {
            Invoke("OfflinePrestige", 1f);
        }
    }

    /// <summary>
    /// Three outcomes: success stores the server totals and starts the animation; a critical error
    /// marks the player as caught and simulates a prestige; any other error unblocks the screen and
    /// resyncs.
    /// </summary>
    void PrestigeCallBack(ServerResponse result) {
        if (result.IsSuccess) {
            if (GameModel.isTestMode) {
                // Test mode only: compares the client's estimates with the server's numbers and
                // alerts when they differ by 10% or more.
                TestCheckDifferencePercentage(prestigeBonus + CalculatePrestigeAmountByNetworth(), result.GetDouble("prestige_bonus"), "Prestige Bonus");
                TestCheckDifferencePercentage(CalculateArmyAmountByNetworth(), result.GetDouble("army_sent") - armySent, "Army Sent");
                TestCheckDifferencePercentage(prestigeCount + 1, result.GetInt("prestige_count"), "Prestige Count");
            }
            // These are new totals, not increments: army_sent replaces armySent, and the
            // difference feeds the achievement once the animation ends.
            prestigeBonusAfterPrestige = result.GetDouble("prestige_bonus"); // add on after animation
            armySentAfterPrestige = result.GetDouble("army_sent");
            prestigeCountAfterPrestige = result.GetInt("prestige_count");
            newTechCardsAfterPrestige = result.GetIntList("prestige_tech_cards");
            // The tech card count rises now, while the cards themselves are granted after the
            // animation.
            Singleton<TechModel>.instance.SetPrestigeTechCardCountByServer(Singleton<TechModel>.instance.prestigeTechCardCount + newTechCardsAfterPrestige.Count);
            Singleton<IAPModel>.instance.SyncDiamondToServer(result);

            SetWarEndsAt(result.GetDateTime("war_ends_at"));

            // force close menu bar
            Singleton<HUD>.instance.menuBar.SwitchTab(Tab.Closed, false);

            // play animation
            Singleton<PlayerController>.instance.DoPrestigeAnimation();

        } else if (result.ErrorCode == GHConst.ERROR_CODE_CRITICAL) {
            // suspect that player cheated
            if (Singleton<AccountModel>.instance.cheaterState == CheaterState.NotCheater) {
                // Only moves NotCheater to Caught, so another cheater state is left unchanged.
                Singleton<AccountModel>.instance.SetCheaterState(CheaterState.Caught);
            }

            if (GameModel.isTestMode) {
                Debug.LogError("Player is cheating! Cheater state:" + Singleton<AccountModel>.instance.cheaterState + ". Fake prestiging...");
            }
            // Falls back to the local simulation, so the flow continues to the animation as if it
            // had succeeded.
            OfflinePrestige();

        }else {
            // fail
            bool needToResyncToServer = false;
            // Off-sync asks for a resync here and again below. isPrestiging stays true in this
            // branch.
            if (result.ErrorCode == GHConst.ERROR_CODE_OFF_SYNC) {
                if (GameModel.isTestMode) {
                    Debug.LogError("Player out of sync, can't prestige. Resyncing... Error (" + result.ErrorCode + ")" + result.ErrorMessage);
                }
                Singleton<AccountModel>.instance.SyncPlayer(true);
                needToResyncToServer = true;

            }else if (result.ErrorCode == GHConst.ERROR_CODE_SERVER_BUSY) {
                if (GameModel.isTestMode) {
                    Debug.LogError("server is calculating war result");
                }
                string notificationMsg = LocalizationModel.GetLocalizedString("PRESTIGE_WAR_ON_MSG");
                Singleton<NotificationModel>.instance.ShowNotification(notificationMsg, 10f);

            }else {
                // unknown error like internet failure
                string notificationMsg = LocalizationModel.GetLocalizedString("PRESTIGE_FAILED");
                Singleton<NotificationModel>.instance.ShowNotification(notificationMsg, 5f);
            }

            if (needToResyncToServer == false) {
                isPrestiging = false;
                // result.Sender is cast to bool and read as whether diamonds were spent for this
                // request.
                bool needToRefundDiamond = (bool)result.Sender;
                if (needToRefundDiamond) { // this only happens when user has paid
                    Singleton<IAPModel>.instance.RefundDiamondSpentServer(ServerVarsModel.prestigeDiamondCost);
                }
            }

            // The screen blocker is removed in every failure branch.
            ScreenBlocker.Remove(screenBlockerInt);

            // need to resync to server anyway
            Singleton<AccountModel>.instance.SyncPlayer(true);
        }
    }

    /// <summary>
    /// Computes the same after-prestige fields locally. Bonus = current + the networth formula,
    /// army = current + the capped increment, count + 1. warEndsAt and diamonds are left alone, and
    /// isPrestiging stays true until the animation finishes.
    /// </summary>
    void OfflinePrestige() {
        // simulate a successful prestige
        prestigeBonusAfterPrestige = prestigeBonus + CalculatePrestigeAmountByNetworth(); // add on after animation
        armySentAfterPrestige = armySent + CalculateArmyAmountByNetworth();
        prestigeCountAfterPrestige = prestigeCount + 1;
        newTechCardsAfterPrestige = Singleton<TechModel>.instance.GetNewTechCardByNetworth(Singleton<PlayerModel>.instance.netWorth);
        Singleton<TechModel>.instance.SetPrestigeTechCardCountByServer(Singleton<TechModel>.instance.prestigeTechCardCount + newTechCardsAfterPrestige.Count);

        // play animation
        Singleton<PlayerController>.instance.DoPrestigeAnimation();
    }

    /// <summary>
    /// Applies both bonuses as whole factors, such as 1.2 for a 20% prestige bonus, rather than the
    /// new/old ratios the setters use.
    /// </summary>
    public void GameLoadedHandler(bool isNewGame, bool isNewWorld){
        Singleton<BonusModel>.instance.ModifyBonus(BonusType.AllProfit, 1 + prestigeBonus * 0.01f);
        Singleton<BonusModel>.instance.ModifyBonus(BonusType.AllProfit, 1 + countryBonus * 0.01f);
    }

    /// <summary>
    /// The order matters. The achievement increment is taken before armySent is overwritten (sent
    /// 100, after 130 gives +30). The first save stores the prestige data, then the current world's
    /// local save file is deleted unless the prestige was paid, the game restarts, and a second
    /// save stores the data again.
    /// </summary>
    public void PrestigeAnimationFinishedHandler() {
        if (isPrestiging) { // be sure that player is still prestiging
            
            double armyGeneratedBeforeReset = armySentAfterPrestige - armySent;
            Singleton<AchievementModel>.instance.IncrementTotalArmySent(armyGeneratedBeforeReset);
            // Passing false skips the bonus multiplier change.
            SetPrestigeBonus(prestigeBonusAfterPrestige, false);
            Singleton<AchievementModel>.instance.RefreshAchievement(AchievementType.PrestigeBonus);
            SetArmySent(armySentAfterPrestige);
            prestigeCount = prestigeCountAfterPrestige;
            if (newTechCardsAfterPrestige != null && newTechCardsAfterPrestige.Count > 0) {
                Singleton<TechModel>.instance.GetNewTechCard(newTechCardsAfterPrestige, true); // ignore limit count
            }
            Singleton<SaveModel>.instance.Save(forceSave: true);

            if (!prestigeWithoutReset) {
                // delete save file
                SaveModel.RemoveLocalSaveFile(Singleton<GameModel>.instance.currentWorld);
            }

            // reset game
            Singleton<GameController>.instance.RestartGame();

            // Cleared only after RestartGame has been called.
            isPrestiging = false;
            ScreenBlocker.Remove(screenBlockerInt);

            // save again to save the prestige data
            Singleton<SaveModel>.instance.Save(true);
        }
    }

    /// <summary>
    /// Measures the relative difference against the mean of the two values, or the plain difference
    /// when the mean is below 1. Example: 9 versus 11 gives 2 / 10 = 0.2, which alerts; 0.2 versus
    /// 0.25 has mean 0.225, so 0.05 is used and no alert is shown.
    /// </summary>
    void TestCheckDifferencePercentage(double clientVal, double serverVal, string testDebugString = "default") {
        double diffThreshold = 0.1;
        double diffPercentage = 0;

        double average = ( clientVal + serverVal ) / 2;
        double diff = System.Math.Abs(clientVal - serverVal);

        if (average < 1d ) {
			diffPercentage = diff;
		} else {
			diffPercentage = diff / average;
		}

        if (diffPercentage >= diffThreshold) {
            Singleton<PanelModel>.instance.CreateAlertPanel("Tell Sam: " + testDebugString + " is bad!\nclient:" + clientVal + "\nserver:" + serverVal+ "\nPercent:" + diffPercentage * 100 + "%");
        }
    }
		
	/// <summary>
	/// Bonus = constant1 × √(networth / constant2). A networth of 4 × constant2 yields 2 ×
	/// constant1.
	/// </summary>
	public double CalculatePrestigeAmountByNetworth() {
		return ServerVarsModel.prestigeConstant1 * System.Math.Pow(Singleton<PlayerModel>.instance.netWorth / ServerVarsModel.prestigeConstant2, 0.5d);
	}

	/// <summary>
	/// Army = constant1 × log10(networth), capped at the per-world maximum, minus armySent already
	/// recorded, floored at 0. Example: constant1 10 and networth 1e6 give 60; with 45 already sent
	/// the result is 15.
	/// </summary>
	public double CalculateArmyAmountByNetworth() {
        // formula using log
        double armySent = ServerVarsModel.armyConstant1 * System.Math.Log10(Singleton<PlayerModel>.instance.netWorth);

        if (armySent > GetMaxArmyCount()) {
            armySent = GetMaxArmyCount();
        }

        // this.armySent is needed because the local variable hides the property.
        double dif = armySent - this.armySent;
        if (dif < 0 ) {
            dif = 0;
        }
        return dif;
	}

    double GetMaxArmyCount() {
        return ServerVarsModel.maxArmyPerWorld;
    }

    /// <summary>
    /// Only ever locks worlds. If anything is locked and the player is outside world 1, the player
    /// is moved to world 1, even from world 2 when only world 3 was locked.
    /// </summary>
    public void CheckWorldCountAgainstServer(int worldCount) { // ensure worlds are locked correctly
        bool needToLockWorlds = false;
        if (worldCount < 2 && world2Unlocked) {
            needToLockWorlds = true;
            world2Unlocked = false;
        }
        if (worldCount < 3 && world3Unlocked) {
            needToLockWorlds = true;
            world3Unlocked = false;
        }
        if (needToLockWorlds && Singleton<GameModel>.instance.currentWorld != WorldID.World1) {
            Singleton<GameController>.instance.GoToWorld(WorldID.World1);
        }
    }

    public void RelockWorlds() {
        world2Unlocked = false;
        world3Unlocked = false;
    }

    /// <summary>
    /// World 3 cannot be expanded. The best networth recorded by AchievementModel must be strictly
    /// above the requirement before the request is sent.
    /// </summary>
    public void Expand(WorldID currentWorldID) {
        if (currentWorldID == WorldID.World3) {
            if (GameModel.isTestMode) {
                Singleton<NotificationModel>.instance.ShowNotification("Can only expand world 1 and 2!", 5f);
            }
            return;
        }

        if (Singleton<AchievementModel>.instance.statsMaxNetworth > GetUnlockWorldNetWorthReq(currentWorldID)) {
            ServerAPI.Expand((int)currentWorldID, ExpandCallBack);
        }else {
            Debug.LogError("need " + GetUnlockWorldNetWorthReq(currentWorldID) + " to expand");
        }
    }

    /// <summary>
    /// A count of 2 unlocks world 2 and a count of 3 unlocks world 3. A count that matches the
    /// worlds already unlocked shows the failure message. An unsuccessful response shows nothing.
    /// </summary>
    void ExpandCallBack(ServerResponse result) {
        if (result.IsSuccess) {
            int worldCount = result.GetInt("world_count");

            bool unlockedSuccessfully = false;
            WorldID unlockedWorld = WorldID.World1;
            if (worldCount == 2 && !world2Unlocked) {
                world2Unlocked = true;
                unlockedSuccessfully = true;
                unlockedWorld = WorldID.World2;

            }else if (worldCount == 3 && !world3Unlocked) {
                world3Unlocked = true;
                unlockedSuccessfully = true;
                unlockedWorld = WorldID.World3;
            }

            if (unlockedSuccessfully) {
                string notificationMsg = LocalizationModel.GetLocalizedString("UNLOCKED_NEW_WORLD");
                Singleton<NotificationModel>.instance.ShowNotification(notificationMsg, 5f);
                Singleton<PlayerController>.instance.PlayExpandWorldAnimation(unlockedWorld);
            } else {
                // porbably due to poor network signal
                string notificationMsg = LocalizationModel.GetLocalizedString("EXPAND_FAILED");
                Singleton<NotificationModel>.instance.ShowNotification(notificationMsg, 5f);
            }
        }
    }

    /// <summary>
    /// Returns 0 for any world other than World1 and World2.
    /// </summary>
    public double GetUnlockWorldNetWorthReq(WorldID currentWorldID) {
        double netWorthReq = 0;
        if (currentWorldID == WorldID.World1) {
            netWorthReq = ServerVarsModel.world1ExpandReq;
        } else if (currentWorldID == WorldID.World2) {
            netWorthReq = ServerVarsModel.world2ExpandReq;
        }
        return netWorthReq;
    }

    void GameResetHandler() {
        
    }

    /// <summary>
    /// In world 1, before the first prestige and below prestigeReq, an alert is shown instead of
    /// the panel. Otherwise the panel opens, data is refetched if the cache is older than the
    /// refresh time or null, and the tech card tutorial may be offered.
    /// </summary>
    public void GetCountryLeaderboard() {
        if (Singleton<GameModel>.instance.currentWorld == WorldID.World1 && prestigeCount < 1 && Singleton<PlayerModel>.instance.netWorth < ServerVarsModel.prestigeReq) {
            string msg = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("PRESTIGE_REQUIREMENT"), "{0}", "$" + GHTool.ShowDoubleInShortString(ServerVarsModel.prestigeReq));
            Singleton<PanelModel>.instance.CreateAlertPanel(msg, "PRESTIGE");
        } else {
            currentPrestigePanel = Singleton<PanelModel>.instance.CreatePrestigePanel();

            if (currentPrestigePanel != null) {
                if ((GHTime.GetCurrentTimeUTC() - countryPanelDataDate).TotalMinutes > ServerVarsModel.leaderboardPanelRefreshTime || countryPanelServerData == null) {
                    ServerAPI.CountryLeaderboard(CountryLeaderboardCallBack);
                } else {
                    currentPrestigePanel.InitPanelData(countryPanelServerData);
                }
            }

            if (Singleton<TechModel>.instance.prestigeTechCardCount == 0) {
                CheckTechCardTutorial();
            }
        }
    }

    /// <summary>
    /// Shows the tutorial only if the current networth would earn at least one tech card.
    /// </summary>
    void CheckTechCardTutorial() {
        if (prestigeTechCardShownOnce == false) {
            prestigeTechCardShownOnce = true;
            List<int> techCardList = Singleton<TechModel>.instance.GetNewTechCardByNetworth(Singleton<PlayerModel>.instance.netWorth);
            if (techCardList.Count > 0) {
                Singleton<TutorialController>.instance.ShowTutorialPanel("TUTORIAL", "TECH_CARD_TUTORIAL_DESCRIPTION", true);
            }
        }
    }

    /// <summary>
    /// A failed or empty response keeps the old cache and its date.
    /// </summary>
    void CountryLeaderboardCallBack(ServerResponse result) {
        if (result.IsSuccess) {
            Dictionary<string, System.Object> countryStatDict = result.GetData();
            if (countryStatDict != null) {
                countryPanelServerData = countryStatDict;
                countryPanelDataDate = GHTime.GetCurrentTimeUTC();
                if (currentPrestigePanel != null) {
                    currentPrestigePanel.InitPanelData(countryStatDict);
                }
            }
        }
    }

    /// <summary>
    /// Blocks the screen until GlobalLeaderboardCallBack removes the block.
    /// </summary>
    public void GetGlobalLeaderboard() {
        screenBlockerInt = ScreenBlocker.Add();
        ServerAPI.GlobalLeaderboard(GlobalLeaderboardCallBack);
    }

    /// <summary>
    /// The blocker is removed for every response. Of the failures, only the "Unknown" error shows a
    /// notification.
    /// </summary>
    void GlobalLeaderboardCallBack(ServerResponse result) {
        if (result.IsSuccess) {
            if (result.ContainsKey("leaderboard")) {
                List<object> countryList = result.GetList("leaderboard");
                Singleton<PanelModel>.instance.CreateGloablLeaderboardPanel(countryList);
            }
            Singleton<TutorialController>.instance.DoCountryLeaderboardTutorial();

        } else if (result.ErrorCode == "Unknown") {
            Singleton<NotificationModel>.instance.ShowNotification(LocalizationModel.GetLocalizedString("INTERNET_REQUIRED"), 5f);
        }

        ScreenBlocker.Remove(screenBlockerInt);
    }

    public string GetMyCountryName() {
        return GetCountryName(Singleton<AccountModel>.instance.countryCode);
    }

    /// <summary>
    /// Builds the localization key "COUNTRY_NAME_" followed by the code.
    /// </summary>
    public string GetCountryName(string countryCode) {
        string countryName = LocalizationModel.GetLocalizedString("COUNTRY_NAME_" + countryCode);
        return countryName;
    }

    /// <summary>
    /// Recomputes nextWarEndTime and needToShowWarResults, without the onStart fetch.
    /// </summary>
    public void SetWarEndsAt(DateTime newWarEndsAt) {
        warEndsAt = newWarEndsAt;
        SetNextWarEndTime();
    }

    /// <summary>
    /// Returns true once warEndsAt has passed, including for cheaters, for whom no result is
    /// fetched. With MaxValue it always returns false.
    /// </summary>
    public bool CheckIfNeedToGetWarResult() {
        // check if war is done i.e. showing war results.
        if (warEndsAt < GHTime.GetCurrentTimeUTC()) {
            GHTool.LogInTestMode("war already ended, checking result..." + warEndsAt + "/" + GHTime.GetCurrentTimeUTC());
            if (Singleton<AccountModel>.instance.cheaterState == CheaterState.NotCheater) {
                GetWarResult();

            }else if (Singleton<AccountModel>.instance.cheaterState == CheaterState.Caught && !GameModel.isTestMode) {
                Singleton<AccountModel>.instance.PunishCheaterIfNeeded();
            }
            return true;
        }
        GHTool.LogInTestMode("war is still going on. No need to checK:" + warEndsAt + "/" + GHTime.GetCurrentTimeUTC());
        return false;
    }

    public void GetWarResult() {
        ServerAPI.WarResults(GetWarResultCallBack);
    }

    /// <summary>
    /// Steps run in order: country bonus, tech cards, tech card count check, army reset, viewed
    /// time, clearing warEndsAt, save, results button. Error "404" means the server is still
    /// calculating; other failures are silent.
    /// </summary>
    void GetWarResultCallBack(ServerResponse result) {
        if (result.IsSuccess) {
            double newCountryBonus = result.GetDouble("country_bonus");
            double countryBonusIncreaseAmount = newCountryBonus - countryBonus;
            Debug.Log("Show new country bonus on panel:" + countryBonusIncreaseAmount);
            SetCountryBonus(newCountryBonus);

            // show war results panel
            int countryRank = result.GetInt("country_rank");
            List<int> newTechCards = result.GetIntList("tech_card_rewards");
            if (newTechCards.Count > 0) {
                Singleton<TechModel>.instance.GetNewTechCard(newTechCards, true); // ignore the limit while loading
            }

            // check if synced tech cards
            int serverTechCardCount = result.GetInt("tech_cards_count");
            if (serverTechCardCount != Singleton<TechModel>.instance.techCardReceivedCount) {
                if (GameModel.isTestMode) {
                    Debug.LogError("server tech card sum" + serverTechCardCount + " does not match with client tech card sum:" + Singleton<TechModel>.instance.techCardReceivedCount);
                }
                Singleton<TechModel>.instance.SyncServerTechCards();
            }

            ResetArmySentAfterWar();

            lastWarViewed = GHTime.currentTimeUTC;
            // MaxValue makes CheckIfNeedToGetWarResult return false again, which lets Prestige
            // run.
            SetWarEndsAt(DateTime.MaxValue);
            Singleton<SaveModel>.instance.Save(true);

            Dictionary<string, System.Object> serverData = result.GetData();
            if (serverData != null) {
                Singleton<PanelModel>.instance.CreateActivateWarButton(serverData);
            }

        } else if (result.ErrorCode == "404") {
            // server is still calculating results, try again later
            Singleton<NotificationModel>.instance.ShowNotification(LocalizationModel.GetLocalizedString("WAR_RESULTS_CALCULATING"), 5f);
        }
    }

    // test only
    public void TEST_DONT_USE_GetWarResultCallBack() {
        // Builds a fixed result dictionary and passes it straight to CreateActivateWarButton. The
        // later country_rank and country_bonus assignments overwrite the earlier ones.
        Dictionary<string, System.Object> result = new Dictionary<string, System.Object>();
        result["country_rank"] = 3;
        result["country_bonus"] = 4;

        Dictionary<string, System.Object> country1 = new Dictionary<string, System.Object>() { { "country_code", "CA" } };
        Dictionary<string, System.Object> country2 = new Dictionary<string, System.Object>() { { "country_code", "UX" } };
        Dictionary<string, System.Object> country3 = new Dictionary<string, System.Object>() { { "country_code", "SG" } };

        List<System.Object> leaderboard = new List<System.Object>();
        leaderboard.Add(country1);
        leaderboard.Add(country2);
        leaderboard.Add(country3);
        result["leaderboard"] = leaderboard;

        result["army_sent"] = 230;
        result["country_army_sent"] = 15230;
        result["country_bonus"] = 5;
        result["country_rank"] = 1;

        List<System.Object> techCards = new List<System.Object>();
        techCards.Add("1");
        techCards.Add("2");
        result["tech_card_rewards"] = techCards;

        result["tech_cards_count"] = 1;

        Singleton<PanelModel>.instance.CreateActivateWarButton(result);
    }

    /// <summary>
    /// Counts all three worlds whether or not they are unlocked.
    /// </summary>
    public int GetTotalPrestigeCount() {
        return (int)prestigeCountSave[0] + (int)prestigeCountSave[1] + (int)prestigeCountSave[2];
    }

    public bool HasPrestigedAtLeastOnce() {
        return (int)prestigeCountSave[0] > 0;
    }

    public double GetMaxPrestigeBonus() {
        // Returns the largest prestige bonus among the worlds.
        return Math.Max(Math.Max((double)prestigeBonusSave[0], (double)prestigeBonusSave[1]), (double)prestigeBonusSave[2]);
    }

    /// <summary>
    /// Instantiates the war prefab under the HUD at z -10 with a zero sizeDelta. Nothing happens if
    /// the prefab or the WarResultsManager is missing.
    /// </summary>
    public void StartWarCollection(Dictionary<string, object> serverData) {
        GameObject warPrefab = Resources.Load("Prefabs/WarLWFPrefab") as GameObject;
        if (warPrefab != null) {
            GameObject warObject = GameObject.Instantiate(warPrefab);
            if (warObject != null) {
                warObject.transform.parent = Singleton<HUD>.instance.transform;
                warObject.transform.localPosition = new Vector3(0, 0, -10); // infront of the HUD
                warObject.transform.localScale = new Vector3(1, 1, 1);
                RectTransform parentRect = (RectTransform) Singleton<HUD>.instance.transform;
                ((RectTransform) warObject.transform).sizeDelta = Vector2.zero;
                WarResultsManager warResults = warObject.GetComponentInChildren<WarResultsManager>();
                if (warResults != null) {
                    warResults.InitWarData(serverData, warObject);
                }
            }
        }
    }

    /// <summary>
    /// Uses warEndsAt if it is set and passed no more than 5 minutes ago. Otherwise it finds the
    /// next weekly warEndDayOfWeek at warEndHour:09. Example: end day 0 and hour 20 on a Wednesday
    /// at 10:00 gives delta (0 - 3 + 7) % 7 = 4, so Sunday 20:09. On Sunday at 21:00 the delta
    /// stays 7; on Sunday at 19:00 it is 0.
    /// </summary>
    public void SetNextWarEndTime(bool onStart=false) {
        System.TimeSpan timeRemaining = Singleton<CountryModel>.instance.warEndsAt - GHTime.currentTimeUTC;
        if ((timeRemaining.TotalSeconds > -5*60) && (warEndsAt != DateTime.MaxValue)) { //if the war has an end time that didn't pass more than 5 mins ago
            nextWarEndTime = warEndsAt;
        }
        else {
            var now = GHTime.currentTimeUTC;
            var cycleEnd = new DateTime(now.Year, now.Month, now.Day, ServerVarsModel.warEndHour, 9, 0);
            int delta = 7;
            if (cycleEnd.DayOfWeek != (DayOfWeek)ServerVarsModel.warEndDayOfWeek || cycleEnd > now)
                delta = ((ServerVarsModel.warEndDayOfWeek - (int)cycleEnd.DayOfWeek) + 7) % 7;
            nextWarEndTime = cycleEnd.AddDays(delta);
        }

        SetNeedToShowWar(onStart);
    }

    /// <summary>
    /// Shows the war if warEndsAt passed more than 5 minutes ago, or if the last view came before
    /// the latest cycle end plus 5 minutes. delta - 7 steps back one week. Example: a cycle end at
    /// 20:09 with a view at 20:12 gives -180 s, which is above -300, so it is shown; a view at
    /// 20:20 is not.
    /// </summary>
    public void SetNeedToShowWar(bool onStart) {
        bool needToShowWar = false;
        System.TimeSpan timeRemaining = Singleton<CountryModel>.instance.warEndsAt - GHTime.currentTimeUTC;
        if (timeRemaining.TotalSeconds < -5*60) { //war ended more than 5 minutes ago
            needToShowWar = true; // will need to show war
        }
            
        // check if the war was viewed
        var now = GHTime.currentTimeUTC;
        var cycleEnd = new DateTime(now.Year, now.Month, now.Day, ServerVarsModel.warEndHour, 9, 0);
        int delta = 7;
        if (cycleEnd.DayOfWeek != (DayOfWeek)ServerVarsModel.warEndDayOfWeek || cycleEnd > now)
            delta = ((ServerVarsModel.warEndDayOfWeek - (int)cycleEnd.DayOfWeek) + 7) % 7;
        cycleEnd = cycleEnd.AddDays(delta - 7);
        if ((cycleEnd - lastWarViewed).TotalSeconds > -5*60) { //last viewed no later than 5 mins after the war
            needToShowWar = true; // will need to show war
        }
            
        needToShowWarResults = needToShowWar;

        if (needToShowWarResults && onStart) {
            GetWarResult();
        }        
    }

    /// <summary>
    /// Can return down to 5 minutes negative. Beyond that it recomputes the end time so a stale
    /// time is not shown.
    /// </summary>
    public System.TimeSpan GetWarTimeRemaining() {
        System.TimeSpan timeRemaining = nextWarEndTime - GHTime.currentTimeUTC;
        if (timeRemaining.TotalSeconds < -5*60) {
            // war end time passed more than 5 minutes ago
            // to avoid displaying wrong remaining time
            SetNextWarEndTime();
            timeRemaining = nextWarEndTime - GHTime.currentTimeUTC;
        }
        return timeRemaining;
    }
}
