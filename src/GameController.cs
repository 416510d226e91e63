using UnityEngine;
using MiniJSON;

/// <summary>
/// Controls the aspects of a game that can be controlled by other classes/scripts.
/// </summary>
public class GameController : Singleton<GameController>
{
	public System.Action GameResetDelegate = null;
	public System.Action<bool, bool> SaveFileLoadedDelegate = null;
	public System.Action<bool, bool> GameLoadedDelegate = null;
	public System.Action<string> InfoDocUpdatedDelegate = null;

	public bool isSwitchingWorld = false;

	public static bool isGameLoaded = false;
	void Awake()
	{
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 60;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		GHPlugin.TriggerImmersiveMode();
	}

	void Start()
	{
		LoadGame();

		float time = ServerVarsModel.minuteToAutoSave * 60;
		InvokeRepeating("SaveLoop", time, time);
		
		InfoDocsUpdater.Run();

		//init money state color
		MoneyStateController.instance.ChangeColor(MoneyColor.Normal);
	}

	void OnApplicationQuit()
	{
		SaveModel.instance.Save(true);
		Debug.Log("GH: OnApplicationQuit");
	}

	void OnApplicationPause(bool iPause)
	{
		if (iPause)
        {
			if (isGameLoaded)
            {
				SaveModel.instance.Save(true);
			}
			
			SetNotifications();
        }
        else
        {
			LocalNotificationController.instance.ClearAllLocalNotifications();
        }
	}

	/// <summary>
	/// Saves the loop.
	/// </summary>
	void SaveLoop()
	{
		SaveModel.instance.Save(false);
	}

	public void RestartGame()
	{
		if (GameResetDelegate != null)
		{
			GameResetDelegate();
		}

		isGameLoaded = false;

		LoadGame();
	}

	public void LoadGame()
	{
		bool newGame = SaveModel.instance.LoadGlobal();

		if (GameModel.isTestMode)
		{
			Debug.Log("loading local save file: " + GameModel.instance.currentWorld);
		}
		bool newWorld = SaveModel.instance.LoadLocal(GameModel.instance.currentWorld);

#if !UNITY_EDITOR
		bool hackerDetected = false;

		if (!GameModel.isAmazonAppStore && !hackerDetected)
		{
			string bootDataFile = SaveModel.GetDocumentPath() + "taptitans_boot.bin";

			if (System.IO.File.Exists(bootDataFile))
			{
				AccountModel.instance.SetCheaterState(CheaterState.Caught);
				System.IO.File.Delete(bootDataFile);
			}
		}
#endif

		if (SaveFileLoadedDelegate != null)
		{
			SaveFileLoadedDelegate(newGame, newWorld);
		}

		isGameLoaded = true;

		if (GameLoadedDelegate != null)
		{
			GameLoadedDelegate(newGame, newWorld);
		}

		isSwitchingWorld = false;

		if (newGame)
		{
			PanelModel.instance.CreateNameInputPanel(true);
		}
	}

	void Update()
	{
		if (GameModel.isTestMode)
		{
			if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha1))
			{
				AccountModel.instance.DownloadProgress(true);
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha2))
			{
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha3))
			{
				AchievementModel.instance.IncrementStatsTaps();
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha4))
			{
				IAPModel.instance.AddDiamond(5, DiamondTransactionType.Local);
				Debug.LogError(IAPModel.instance.LocalDiamondsToCollect());
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha5))
			{
				TechModel.instance.RemoveAllTechCards();
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha1))
			{
				BonusModel.instance.ModifyBonus(BonusType.AllBusinessSpeed, 2);
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha2))
			{
				Debug.LogError(UnlockablesModel.instance.CanBuyAtLeastOneUnlockabe());
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha3))
			{
				IAPModel.instance.AddDiamondsWithAnimation(100, DiamondTransactionType.Server);
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha4))
			{
				ServerVarsModel.instance.CreateUpdateGamePanel();
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha5))
			{
				SkillModel.instance.ActivateSkill(SkillID.MakeItRain);
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha6))
			{
				SkillModel.instance.UpgradeSkill(SkillID.AutoTap, 1);
				SkillModel.instance.UpgradeSkill(SkillID.BurstCash, 1);
				SkillModel.instance.UpgradeSkill(SkillID.BusinessDuration, 1);
				SkillModel.instance.UpgradeSkill(SkillID.CritChance, 1);
				SkillModel.instance.UpgradeSkill(SkillID.MakeItRain, 1);
				SkillModel.instance.UpgradeSkill(SkillID.SuperTap, 1);
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha8))
			{
				PanelModel.instance.CreateAlertPanel(null, null, "Would you like to buy 180 diamonds?", "In App Purchase");
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha9))
			{
				NotificationModel.instance.ShowNotification("10");
				BusinessModel.instance.GetBusinessInfo(BusinessID.Business1).AccumulateCollectTimeByTime(10);
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha0))
			{
				CountryModel.instance.GetWarResult();
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.F))
			{
				TechModel.instance.TESTGetNewRandomTechCard2(-1);
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.G))
			{
				FairyController.instance.TEST_DONT_USE_CreateAndMoveFairy();
			}
			else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.R))
			{
				//Reset skill timer
				SkillModel.instance.ActivateSkill(SkillID.ResetSkillCooldown);
			}
		}
	}

	public void GoToWorld(WorldID wourldID)
	{
		if(CountryModel.instance.isPrestiging)
		{
			if (GameModel.isTestMode)
			{
				NotificationModel.instance.ShowNotification("Can't swap world while prestiging");
			}

			return;
		}

		SaveModel.instance.Save(true);
		isSwitchingWorld = true;
		GameModel.instance.SetCurrentWorld(wourldID);
		GameController.instance.RestartGame();
	}

	public void TestResetWholeGame()
	{
		SaveModel.RemoveAllSaveFiles();
		GameController.instance.RestartGame();
		Application.Quit();
	}

	void SetNotifications()
	{
		LocalNotificationController.instance.ClearAllLocalNotifications();

		if (FairyModel.instance.receiveFatCatNotification)
		{
			FatCatController.instance.SetUpFatCatLocalNotification();
		}

		if (!GameModel.instance.optionNotification)  // not notification option
		{
			return;
		}

		LocalNotificationController.instance.SetRetentionNotification(1, LocalNotificationController.LocalNotificationType.Retention1);
		LocalNotificationController.instance.SetRetentionNotification(7, LocalNotificationController.LocalNotificationType.Retention2);
		LocalNotificationController.instance.SetRetentionNotification(14, LocalNotificationController.LocalNotificationType.Retention3);
		
		System.TimeSpan timeLeft = CountryModel.instance.warEndsAt - GHTime.GetCurrentTimeUTC();

		if (timeLeft.TotalDays < 10 && timeLeft.TotalMinutes > 5)
		{
			int timeDiff = (int)timeLeft.TotalSeconds;

			string tlstr = (int)GameModel.deviceType == (int)DeviceType.iOS ? LocalizationModel.GetLocalizedString("NOTIFICATION_WAR_END_TITLE_IOS") : LocalizationModel.GetLocalizedString("NOTIFICATION_WAR_END_TITLE_ANDROID");
			string ntstr = (int)GameModel.deviceType == (int)DeviceType.iOS ? LocalizationModel.GetLocalizedString("NOTIFICATION_WAR_END_BODY_IOS") : LocalizationModel.GetLocalizedString("NOTIFICATION_WAR_END_BODY_ANDROID");

			LocalNotificationController.instance.SetLocalNotification(timeDiff, tlstr, ntstr, LocalNotificationController.LocalNotificationType.General1);
		}
	}

	public bool IsInReview()
	{
		if (GameModel.appVersion == ServerVarsModel.inReviewVersion)
			return true;
		else
			return false;
	}
}
