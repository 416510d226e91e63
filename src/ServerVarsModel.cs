/*
 * Loads tunable game settings from the "ServerVarsInfo" info doc into public static fields that
 * the rest of the game reads. Awake subscribes to info doc updates and runs a first load, and each
 * later update of that doc runs the load again. A load copies the doc's key column and the current
 * platform's value column into allServerVars. TryGetValue then fills each field from that
 * dictionary and, when Swrve is enabled, lets a Swrve resource attribute override it. Finally the
 * client version is checked against minVersion, which either raises a blocking update panel or
 * lets the one-time start message be shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using Swrve.ResourceManager;

//==========================================
// Server Vars MODEL
//==========================================
public class ServerVarsModel : Singleton<ServerVarsModel>
{
	//
	// Fields
	//

	private SwrveResourceManager swrveResourceManager;
	/// <summary>
	/// Maps each ServerVarsKey cell to the value cell of the selected platform column, and is
	/// rebuilt from scratch on every load.
	/// </summary>
	Dictionary<string, string> allServerVars = new Dictionary<string, string> ();
	//===================
	// Server Vars
	//===================
	public static string serverVarsVersion = "default";
	/// <summary>
	/// This and the following static fields start at their built-in values and change only when a
	/// load finds a convertible doc value or a Swrve attribute for their key.
	/// </summary>
	public static string inReviewVersion = string.Empty;
	public static string testString = "default";
	/// <summary>
	/// Compared with GameModel.appVersion as a System.Version after each load, so it must keep a
	/// parseable form such as "0.1.0".
	/// </summary>
	public static string minVersion = "0.1.0";

	public static int minutesToSyncServerTime = 10;
	public static int secondsToRejectTimeSync = 10;
	public static float playerUpgradeCostBase = 20f;
	public static float playerUpgradeCostGrowth = 1.043f;
	public static float playerProfitGrowth = 1.017f;
	public static float playerBaseProfit = 21f;
	public static int playerFirstCurveLevel = 21;
	public static float playerCritChance = 0.03f;
	public static float playerCritMinMult = 3f;
	public static float playerCritMaxMult = 10f;

	public static float prestigeConstant1 = 1200f;
	public static double prestigeConstant2 = 5e+15;
	public static double prestigeReq = 2e+13;

	public static double armyConstant1 = 10d;
	public static double maxArmyPerWorld = 5000d;

	public static int minuteToResyncPlayer = 60;
	public static int secondsToSyncAgain = 600;
	public static int minuteToAutoSave = 2;

	public static float regularTechCardLevelUpBonus = 0.2f;
	public static float goldTechCardLevelUpBonus = 1.0f;

	public static double world1ExpandReq = 1e120;
	public static double world2ExpandReq = 1e200;
	public static double showWorldButtonReq = 1e115;

	public static float swrvePercentage = 0.1f;

	public static int techPackDiamondCost = 500;
	public static int prestigeDiamondCost = 200;
	public static int resetSkillDiamondBaseCost = 50;
	public static int numTechCardsInPack = 5;
	public static int localDiamondRewardBase = 50;
	public static int localDiamondRewardInc = 5;
	public static int cheapPlayerNetworthExponent = 11;
	public static int diamondsPerTitleChange = 2;
	public static double makeItRainDefaultAmount = 10000000d;
	public static double makeItRainFairyDefaultAmount = 10000d;
	public static int evtaZoAdsDiamondReward = 25;

	public static float minFairySeconds = 60.0f;
	public static float maxFairySeconds = 120.0f;
	public static int leaderboardPanelRefreshTime = 10;
	public static bool needToAutoResyncServerTime = true;
	public static bool needToLogFiksu = true;

	public static int maxPlayerTitleIndex = 77;

	public static int businessIDToShowRateGame = 7;

	public static int levelToTransformPlayer = 5000;
	public static float transformPlayerMultiplier = 0.01f;

	public static float minFatCatComebackTime = 241f;
	public static float maxFatCatComebackTime = 360f;
	public static double networthToShowFairies = 1000.0;
	public static double networthToShowVideoFairies = 1e12;
	public static double networthToShowFatCat = 1e12;
	public static bool needToPunishCheaters = true;
	public static bool restartWrongPrestigeCount = true;

	/// <summary>
	/// Has no initializer, so it reads 0 until a load supplies a value.
	/// </summary>
	public static int warEndDayOfWeek;
	public static int warEndHour = 12;

	public static int maxTapsPerSec = 12;
	public static bool canDoDownloadProgress = true;

	public static float videoWaitTime = 20.0f;

	public static string titlePostfix1 = " Jr.";
	public static string titlePostfix2 = " ";
	public static string titlePostfix3 = " Sr.";

	public static float interstitialChance = 0.05f;

	public static double moneyForUnlockableTutorial = 20.0;
	public static double moneyForBusinessTutorial = 100.0;
	public static double moneyForPrestigeTutorial = 80000000000000.0;

	/// <summary>
	/// Both lists are null until the first load assigns them, and each load replaces them with
	/// newly parsed lists.
	/// </summary>
	public static List<double> prestigeTechCardList { get; private set; }
	public static List<int> iapRewards { get; private set; }
	public static int iap6GiveNumGoldCards = 3;
	public static float tutorialCloseTime = 2f;
	public static string startMessageTitle = string.Empty;
	public static string startMessageDesc = string.Empty;
	public static bool startMessageCanClose = true;
	/// <summary>
	/// Starts false, so no start message is shown unless the doc or Swrve turns it on.
	/// </summary>
	public static bool needToShowStartMessage;
	public static string startMessageButtonLink = string.Empty;
	/// <summary>
	/// Set once the start message panel has been created, so later reloads of the doc do not show
	/// it again on this instance.
	/// </summary>
	bool startUpMessageShown;


	//
	// Unity Event
	//
	void Awake()
	{
		// Subscribing before the first load means any later update to ServerVarsInfo re-runs the
		// whole load.
		GameController.instance.InfoDocUpdatedDelegate += InfoDocUpdatedHandler;
		LoadServerVarsFromInfoDoc ();
	}
	void OnDestroy()
	{
		// Removes the handler so the GameController delegate stops calling into this destroyed
		// component.
		GameController.instance.InfoDocUpdatedDelegate -= InfoDocUpdatedHandler;
	}
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	//
	// Delegate Handlers
	//
	void InfoDocUpdatedHandler(string docName)
	{
		// Other info docs raise the same delegate, and only this one triggers a reload.
		if (docName == "ServerVarsInfo")
		{
			if (GameModel.isTestMode) {Debug.Log ("ServerVarsInfo Updated. Refreshing server vars...");}
			LoadServerVarsFromInfoDoc ();
		}
	}
	//
	// Test
	//
	public void TestLoadServerVarsFromInfoDoc()
	{
		LoadServerVarsFromInfoDoc ();
	}
	//
	// Methods - VarsModel
	//
	void LoadServerVarsFromInfoDoc(){
		// The resource manager is captured only while Swrve is allowed. Otherwise the field keeps
		// its earlier value, which is null before any capture, and TryGetValue then skips the
		// Swrve override.
		if(AnalyticsModel.instance.CanDoSwrve()){
			swrveResourceManager = SwrveComponent.Instance.SDK.ResourceManager;
		}

		InfoDoc infoDoc = InfoDocs.GetInfoDoc ("ServerVarsInfo");
		int rowCount = infoDoc.GetRowCount ();

		// Selects which value column is read: Amazon when GameModel.isAmazonAppStore is true,
		// otherwise Google.
		string platformHeader = "iOS";
		if (GameModel.isAmazonAppStore) {
			platformHeader = "Amazon";
		} else {
			platformHeader = "Google";
		}

		// Rebuilding the dictionary drops keys that were removed from the doc. The fields for
		// those keys still keep their current values, because the fallback passed to TryGetValue
		// is the field itself.
		allServerVars = new Dictionary<string, string> ();
		string tmpKey = string.Empty;
		string tmpValue = string.Empty;
		for (int i = 0; i < rowCount; i++)
		{
			// Rows are read in order, so a key that appears twice keeps the value from its last
			// row.
			infoDoc.TryGetCell(i, "ServerVarsKey", out tmpKey, false);
			infoDoc.TryGetCell(i, platformHeader, out tmpValue, false);
			allServerVars [tmpKey] = tmpValue;
		}

		// prepare manual parsing
		TryGetValue<string>(out serverVarsVersion, "serverVarsVersion", serverVarsVersion);
		TryGetValue<string>(out inReviewVersion, "inReviewVersion", inReviewVersion);
		TryGetValue<string>(out testString, "testString", testString);
		TryGetValue<string>(out minVersion, "minVersion", minVersion);

		// Each call passes the field's current value as the fallback, so a missing or
		// unconvertible key leaves the field unchanged. For example, if "minutesToSyncServerTime"
		// is absent, the field stays 10 on the first load.
		TryGetValue<int>(out minutesToSyncServerTime, "minutesToSyncServerTime", minutesToSyncServerTime);
		TryGetValue<int>(out secondsToRejectTimeSync, "secondsToRejectTimeSync", secondsToRejectTimeSync);

		TryGetValue<float>(out playerUpgradeCostBase, "playerUpgradeCostBase", playerUpgradeCostBase);
		TryGetValue<float>(out playerUpgradeCostGrowth, "playerUpgradeCostGrowth", playerUpgradeCostGrowth);
		TryGetValue<float>(out playerProfitGrowth, "playerProfitGrowth", playerProfitGrowth);
		TryGetValue<float>(out playerBaseProfit, "playerBaseProfit", playerBaseProfit);
		TryGetValue<int>(out playerFirstCurveLevel, "playerFirstCurveLevel", playerFirstCurveLevel);
		TryGetValue<float>(out playerCritChance, "playerCritChance", playerCritChance);
		TryGetValue<float>(out playerCritMinMult, "playerCritMinMult", playerCritMinMult);
		TryGetValue<float>(out playerCritMaxMult, "playerCritMaxMult", playerCritMaxMult);

		TryGetValue<float>(out prestigeConstant1, "prestigeConstant1", prestigeConstant1);
		TryGetValue<double>(out prestigeConstant2, "prestigeConstant2", prestigeConstant2);
		TryGetValue<double>(out prestigeReq, "prestigeReq", prestigeReq);

		TryGetValue<double>(out armyConstant1, "armyConstant1", armyConstant1);
		TryGetValue<double>(out maxArmyPerWorld, "maxArmyPerWorld", maxArmyPerWorld);

		TryGetValue<int>(out minuteToResyncPlayer, "minuteToResyncPlayer", minuteToResyncPlayer);
		TryGetValue<int>(out secondsToSyncAgain, "secondsToSyncAgain", secondsToSyncAgain);
		TryGetValue<int>(out minuteToAutoSave, "minuteToAutoSave", minuteToAutoSave);

		TryGetValue<float>(out regularTechCardLevelUpBonus, "regularTechCardLevelUpBonus", regularTechCardLevelUpBonus);
		TryGetValue<float>(out goldTechCardLevelUpBonus, "goldTechCardLevelUpBonus", goldTechCardLevelUpBonus);

		TryGetValue<double>(out world1ExpandReq, "world1ExpandReq", world1ExpandReq);
		TryGetValue<double>(out world2ExpandReq, "world2ExpandReq", world2ExpandReq);
		TryGetValue<double>(out showWorldButtonReq, "showWorldButtonReq", showWorldButtonReq);

		TryGetValue<float>(out swrvePercentage, "swrvePercentage", swrvePercentage);

		TryGetValue<int>(out techPackDiamondCost, "techPackDiamondCost", techPackDiamondCost);
		TryGetValue<int>(out prestigeDiamondCost, "prestigeDiamondCost", prestigeDiamondCost);
		TryGetValue<int>(out resetSkillDiamondBaseCost, "resetSkillDiamondBaseCost", resetSkillDiamondBaseCost);
		TryGetValue<int>(out numTechCardsInPack, "numTechCardsInPack", numTechCardsInPack);
		TryGetValue<int>(out localDiamondRewardBase, "localDiamondRewardBase", localDiamondRewardBase);
		TryGetValue<int>(out localDiamondRewardInc, "localDiamondRewardInc", localDiamondRewardInc);

		TryGetValue<float>(out minFairySeconds, "minFairySeconds", minFairySeconds);
		TryGetValue<float>(out maxFairySeconds, "maxFairySeconds", maxFairySeconds);
		TryGetValue<double>(out networthToShowFairies, "networthToShowFairies", networthToShowFairies);
		TryGetValue<double>(out networthToShowVideoFairies, "networthToShowVideoFairies", networthToShowVideoFairies);
		TryGetValue<double>(out networthToShowFatCat, "networthToShowFatCat", networthToShowFatCat);
		TryGetValue<int>(out leaderboardPanelRefreshTime, "leaderboardPanelRefreshTime", leaderboardPanelRefreshTime);
		// Boolean cells go through Convert.ChangeType, which accepts "true" or "false" in any
		// letter case. Other text such as "1" throws inside TryGetValue, which logs a warning and
		// keeps the old value.
		TryGetValue<bool>(out needToAutoResyncServerTime, "needToAutoResyncServerTime", needToAutoResyncServerTime);
		TryGetValue<bool>(out needToLogFiksu, "needToLogFiksu", needToLogFiksu);
		TryGetValue<int>(out maxPlayerTitleIndex, "maxPlayerTitleIndex", maxPlayerTitleIndex);
		TryGetValue<int>(out businessIDToShowRateGame, "businessIDToShowRateGame", businessIDToShowRateGame);
		TryGetValue<int>(out levelToTransformPlayer, "levelToTransformPlayer", levelToTransformPlayer);
		TryGetValue<float>(out transformPlayerMultiplier, "transformPlayerMultiplier", transformPlayerMultiplier);
		TryGetValue<float>(out minFatCatComebackTime, "minFatCatComebackTime", minFatCatComebackTime);
		TryGetValue<float>(out maxFatCatComebackTime, "maxFatCatComebackTime", maxFatCatComebackTime);

		TryGetValue<bool>(out needToPunishCheaters, "needToPunishCheaters", needToPunishCheaters);
		TryGetValue<bool>(out restartWrongPrestigeCount, "restartWrongPrestigeCount", restartWrongPrestigeCount);

		TryGetValue<int>(out warEndDayOfWeek, "warEndDayOfWeek", warEndDayOfWeek);
		TryGetValue<int>(out warEndHour, "warEndHour", warEndHour);

		TryGetValue<int>(out maxTapsPerSec, "maxTapsPerSec", maxTapsPerSec);
		TryGetValue<bool>(out canDoDownloadProgress, "canDoDownloadProgress", canDoDownloadProgress);

		TryGetValue<float>(out videoWaitTime, "videoWaitTime", videoWaitTime);

		TryGetValue<string>(out titlePostfix1, "titlePostfix1", titlePostfix1);
		TryGetValue<string>(out titlePostfix2, "titlePostfix2", titlePostfix2);
		TryGetValue<string>(out titlePostfix3, "titlePostfix3", titlePostfix3);

		TryGetValue<float>(out interstitialChance, "interstitialChance", interstitialChance);

		TryGetValue<double>(out moneyForUnlockableTutorial, "moneyForUnlockableTutorial", moneyForUnlockableTutorial);
		TryGetValue<double>(out moneyForBusinessTutorial, "moneyForBusinessTutorial", moneyForBusinessTutorial);
		TryGetValue<double>(out moneyForPrestigeTutorial, "moneyForPrestigeTutorial", moneyForPrestigeTutorial);

		TryGetValue<int>(out iap6GiveNumGoldCards, "iap6GiveNumGoldCards", iap6GiveNumGoldCards);
		TryGetValue<float>(out tutorialCloseTime, "tutorialCloseTime", tutorialCloseTime);

		// This comma-separated text is used when the key is missing. Whichever text wins is parsed
		// by GHTool into a new list on every load.
		string prestigeTechCardListString = "2.1E+13, 2.2E+13, 2.3E+13, 5E+15, 1E+18, 1E+24, 1E+30, 1E+36, 1E+45, 1E+54, 1E+63, 1E+72, 1E+84, 1E+96, 1E+108, 1E+120, 1E+135, 1E+150, 1E+165, 1E+180, 1E+198, 1E+216, 1E+234, 1E+255, 1E+276, 1E+297";
		TryGetValue<string>(out prestigeTechCardListString, "prestigeTechCardListString", prestigeTechCardListString);
		prestigeTechCardList = GHTool.ParseStringToListDouble (prestigeTechCardListString);

		string iapAmountListSTring = "180,500,1200,3100,6500,14000,1000,6000";
		// Keys are matched exactly, so the doc must use this key with the same spelling and
		// capitalization.
		TryGetValue<string>(out iapAmountListSTring, "iapAmountListSTring", iapAmountListSTring);
		iapRewards = GHTool.ParseStringToListInt (iapAmountListSTring);

		TryGetValue<int>(out cheapPlayerNetworthExponent, "cheapPlayerNetworthExponent", cheapPlayerNetworthExponent);
		TryGetValue<int>(out diamondsPerTitleChange, "diamondsPerTitleChange", diamondsPerTitleChange);

		TryGetValue<double>(out makeItRainDefaultAmount, "makeItRainDefaultAmount", makeItRainDefaultAmount);
		TryGetValue<double>(out makeItRainFairyDefaultAmount, "makeItRainFairyDefaultAmount", makeItRainFairyDefaultAmount);
		TryGetValue<int>(out evtaZoAdsDiamondReward, "evtaZoAdsDiamondReward", evtaZoAdsDiamondReward);

		// The start message fields are read before the version check, so a panel shown afterwards
		// uses this load's values.
		TryGetValue<bool>(out needToShowStartMessage, "needToShowStartMessage", needToShowStartMessage);
		TryGetValue<string>(out startMessageTitle, "startMessageTitle", startMessageTitle);
		TryGetValue<string>(out startMessageDesc, "startMessageDesc", startMessageDesc);
		TryGetValue<bool>(out startMessageCanClose, "startMessageCanClose", startMessageCanClose);
		TryGetValue<string>(out startMessageButtonLink, "startMessageButtonLink", startMessageButtonLink);

		// CheckVersions returns false and raises the update panel when the app version is below
		// minVersion. In that case the start message is skipped for this load.
		bool needQuitCheckStartMessageBecauseInReview = CheckVersions (GameModel.appVersion, minVersion);
		if (!needQuitCheckStartMessageBecauseInReview) {
			return;
		}

		CheckStartMessage();
	}
	/// <summary>
	/// Sets variable in three steps. It first takes the fallback, then the doc value converted to T
	/// (Enum.Parse for enums, Convert.ChangeType otherwise), then the Swrve attribute in group
	/// "ServerVars" with the current result as its default. Swrve therefore wins over the doc, and
	/// the doc wins over the fallback. A failed conversion is logged and leaves the fallback in
	/// place.
	/// </summary>
	void TryGetValue<T>(out T variable, string key, T defaultValue)
	{
		variable = defaultValue;

		if (allServerVars.ContainsKey (key)) {
			try {
				if (typeof(T).IsEnum)
					variable = (T)Enum.Parse (typeof(T), allServerVars [key].ToString ());
				else
					variable = (T)Convert.ChangeType (allServerVars [key], typeof(T));
			} catch (Exception ex) {
				Debug.LogWarning ("ChangeType failed: " + ex.ToString () + ": convert " + allServerVars [key].ToString () + " to " + typeof(T).ToString ());
			}
		}

		// Runs even when the key is absent from the doc, so Swrve alone can set a value.
		if (AnalyticsModel.instance.CanDoSwrve () && swrveResourceManager != null) {
			variable = swrveResourceManager.GetResourceAttribute("ServerVars", key, variable);

			if (GameModel.isTestMode && key == "test") {
				Debug.Log ("testSwrve:" + variable);
			}
		}
	}

	/// <summary>
	/// Compares numerically by component through System.Version, so client "1.9.0" is below
	/// "1.10.0" and yields false plus the update panel. Equal or higher versions return true. Both
	/// strings must parse as versions, or the Version constructor throws.
	/// </summary>
	public bool CheckVersions(string clientVersionString, string serverVersionString){
		bool valid = true;
		Version serverVersion = new Version(serverVersionString);
		Version clientVersion = new Version(clientVersionString);
		int verComparison = clientVersion.CompareTo(serverVersion);
		if (verComparison == -1) {
			valid = false;
			CreateUpdateGamePanel ();
		}
		return valid;
	}
	public void CreateUpdateGamePanel()
	{
		// The message template is localized first and minVersion is substituted for the [XXX]
		// token afterwards, so translations must keep that token for the version number to appear.
		string alertTitle = LocalizationModel.GetLocalizedString ("Update");
		string alertDesc = LocalizationModel.GetLocalizedString("Version is too low! Please update the game to <color=#800000ff>v[XXX]</color>.");
		alertDesc = alertDesc.Replace ("[XXX]", ServerVarsModel.minVersion);
		AlertPanelScript alertPanel = PanelModel.instance.CreateAlertPanel(
			DownloadNewVersionHandler, null, alertDesc, alertTitle
		);
		// Made not closable, and its button runs DownloadNewVersionHandler, which opens the rate
		// game page through AdsModel.
		alertPanel.MakePanelNotClosable();
	}
	void DownloadNewVersionHandler(PanelScript panelScript)
	{
		AdsModel.instance.ShowRateGamePage ();
	}
	public void CheckStartMessage()
	{
		// The flag makes the message appear at most once per instance, even though every reload of
		// the doc calls this method again.
		if (!startUpMessageShown && needToShowStartMessage) {
			startUpMessageShown = true;
			AlertPanelScript tempPanel = PanelModel.instance.CreateAlertPanel(StartMessageYesButtonAction, null, startMessageDesc, startMessageTitle);
			if (!startMessageCanClose)
				tempPanel.MakePanelNotClosable ();
		}
	}

	void StartMessageYesButtonAction(PanelScript panelScript){
		// Links of zero or one character count as no link, so in that case the button opens
		// nothing.
		if (startMessageButtonLink.Length > 1) {
			if (GameModel.isTestMode) {
				Debug.Log ("Opening url:" + startMessageButtonLink);
			}
			Application.OpenURL (startMessageButtonLink);
		}
	}
}
