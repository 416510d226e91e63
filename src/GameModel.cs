/*
 * Holds the game's global settings and state, such as the current world, the upgrade amount, audio
 * and notification options and a per-ad done list, and writes them to and restores them from a
 * SaveDict through GetSaveDictGlobal and LoadSaveDictGlobal, with a default for each missing key.
 * On Awake it subscribes to GameController's GameLoadedDelegate, and the first load pushes the
 * loaded options into their setters and starts background music a second later. Static fields
 * carry build-wide values such as test mode, device type and app version.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class GameModel : Singleton<GameModel>, ISavableGlobal
{
    public static bool isTestMode = false;
    public static bool isAmazonAppStore = false;
    public static string bundleIdentifier = "com.evtazocorp.tapmoney";
    public bool ratedGame = false;

    public static int bundleVersion = 5;
    public static string appVersion = "1.0.1";
    public static bool isNewGame = true;
    public static DeviceType deviceType = DeviceType.android;

    public static string majorAppVersion
	{
        get
        {
            // Needs at least one dot in appVersion, or index 1 throws; for "1.0.1" this yields
            // "1.0".
            string[] appNumArr = appVersion.Split('.');
            string majorAppNum = appNumArr[0] + "." + appNumArr[1];
            return majorAppNum;
        }
    }

    public WorldID currentWorld { get; private set; }
    public UpgradeAmount upgradeAmount { get; private set; }
    public bool isDev { get; private set; }
    public List<int> socialMediaBonuses { get; private set; }

    public int optionVolume { get; private set; }
    public int optionMusic { get; private set; }
    public bool optionNotification { get; private set; }
    public bool optionFairyVideoOn { get; private set; }

    /// <summary>
    /// The last Hud Panel Index
    /// </summary>
    public int lastHudPanelIndex = 1;

	/// <summary>
	/// Inits your class.
	/// </summary>
	void Awake()
	{
        socialMediaBonuses = new List<int>();
                
        GameController.instance.GameLoadedDelegate += GameLoadedHandler;
	}

	void OnDestroy()
	{
		GameController.instance.GameLoadedDelegate -= GameLoadedHandler;
	}

	/// <summary>
	/// Gets the save dict global.
	/// </summary>
	/// <returns>The save dict global.</returns>
	public SaveDict GetSaveDictGlobal()
	{
		SaveDict saveDict = new SaveDict();

		saveDict.Add("currentWorld", currentWorld);
		saveDict.Add("lastHudPanelIndex", lastHudPanelIndex);
		saveDict.Add("upgradeAmount", upgradeAmount);
		saveDict.Add("optionVolume", optionVolume);
		saveDict.Add("optionMusic", optionMusic);
		saveDict.Add("optionNotification", optionNotification);
		saveDict.Add("optionFairyVideoOn", optionFairyVideoOn);

		saveDict.Add("socialMediaBonuses", socialMediaBonuses);

		saveDict.Add("ratedGame", ratedGame);

        return saveDict;
	}

	/// <summary>
	/// Loads the dave dict global.
	/// </summary>
	/// <param name="saveDict">Save dict.</param>
	public void LoadSaveDictGlobal(SaveDict saveDict)
	{
		// GameController.GoToWorld sets isSwitchingWorld and the new world before reloading, and
		// LoadGame clears the flag afterwards, so skipping the stored value here keeps the newly
		// chosen world instead of the one last saved.
		if (!GameController.instance.isSwitchingWorld)
        {
            currentWorld = saveDict.GetValueOrDefault<WorldID>("currentWorld", WorldID.World1);
		}

		lastHudPanelIndex = saveDict.GetValueOrDefault<int>("lastHudPanelIndex", 1);
		upgradeAmount = saveDict.GetValueOrDefault<UpgradeAmount>("upgradeAmount", UpgradeAmount.Upgrade1);
		optionFairyVideoOn = saveDict.GetValueOrDefault<bool>("optionFairyVideoOn", true);
		optionNotification = saveDict.GetValueOrDefault<bool>("optionNotification", true);
		optionVolume = saveDict.GetValueOrDefault<int>("optionVolume", 2);
		optionMusic = saveDict.GetValueOrDefault<int>("optionMusic", 1);
		socialMediaBonuses = saveDict.GetValueOrEmpty<List<int>>("socialMediaBonuses");

		isDev = saveDict.GetValueOrDefault<bool>("isDev", false);

		// Test mode always forces developer status on, whatever the save holds.
		if(!isDev && isTestMode)
		{
			isDev = true;
		}

		ratedGame = saveDict.GetValueOrDefault<bool>("ratedGame", false);
	}
       
	private bool optionsIsSet = false;
	private void GameLoadedHandler(bool newGame, bool newWorld)
	{
		// GameLoadedDelegate fires again on each restart or world switch; this flag limits
		// applying the options and starting the music to the first load.
		if(!optionsIsSet)
		{
			optionsIsSet = true;
			SetFairyVideo(optionFairyVideoOn);
			SetLocalNotification(optionNotification);
			SetOptionsVolume(optionVolume);
			SetOptionsMusic(optionMusic);

			// Invoke calls by method name, so renaming PlayBGMusicSoon without updating this
			// string would stop the music from starting.
			Invoke("PlayBGMusicSoon", 1);
		}
	}

	void PlayBGMusicSoon()
	{
		AudioSource callee = AudioController.instance.PlayAmbientSound(Resources.Load("Audio/Music/bgMusic") as AudioClip, 1f);
		callee.loop = true;
	}

	/// <summary>
	/// Sets the current world.
	/// </summary>
	/// <param name="iWorldID">I world I.</param>
	public void SetCurrentWorld(WorldID iWorldID)
	{
		currentWorld = iWorldID;
	}

	public System.Action<UpgradeAmount> UpgradeAmountChangedDelegate = null;

	public void SetUpgradeAmount(UpgradeAmount iUpgradeAmount)
	{
		upgradeAmount = iUpgradeAmount;

		if (UpgradeAmountChangedDelegate != null)
		{
			UpgradeAmountChangedDelegate(upgradeAmount);
		}
	}

	public void SetOptionsVolume(int iVolume)
	{
		optionVolume = iVolume;

		// The level is stored even when no AudioController exists, so it is still saved; only the
		// audio change is skipped.
		if (AudioController.instance != null)
		{
			AudioController.instance.SetSoundsLevel(AudioController.GetSoundLevel(iVolume));
        }       
	}

	public void SetOptionsMusic(int iVolume)
	{
		optionMusic = iVolume;

		if (AudioController.instance != null)
		{
			AudioController.instance.SetAmbientSoundLevel(AudioController.GetSoundLevel(iVolume));
		}
	}
		
	public void SetFairyVideo(bool on)
	{
		optionFairyVideoOn = on;
	}

	public void SetLocalNotification(bool on)
	{
		optionNotification = on;
	}

	/// <summary>
	/// This method's accuracy is based on it being called only when the Hud is instantiated.
	/// </summary>
	public static bool IsIPad()
	{
		// With the HUD present, only iOS devices whose main camera aspect (width over height) is
		// at least 0.67 count, e.g. 768/1024 = 0.75 passes while 640/1136 ≈ 0.56 fails; without
		// it, the HUD Camera's aspect alone is compared with 0.75.
		if (Singleton<HUD>.instance != null)
		{
			return Camera.main.aspect >= 0.67f && (GameModel.deviceType == DeviceType.iOS);
		}
		else
		{
			return GameObject.Find("HUD Camera").GetComponent<Camera>().aspect >= 3.0f/4.0f;
		}
	}

	public static string GetWorldName(WorldID world)
	{
		switch (world)
		{
		case WorldID.World1:
			return "α";
		case WorldID.World2:
			return "β";
		case WorldID.World3:
			return "ɣ";
		// Worlds beyond the first three fall back to the enum name.
		default:
			return world.ToString();
		}
	}

	#region EvtaZo Ads

	public bool IsEvtaZoAdsDone(int adID)
	{
		bool isDone = false;

		// The list holds a done flag (1) at each ad ID's position.
		if (adID < socialMediaBonuses.Count)
		{
			// An ad ID past the end of the list counts as not done, e.g. with [0, 1] ID 1 is done
			// and ID 5 is not.
			if (socialMediaBonuses[adID] == 1)
				isDone = true;
		}

		return isDone;
	}

	public void SetEvtaZoAdsByServer(List<int> serverList)
	{
		// Replaces the list reference with the server's list rather than merging the two.
		socialMediaBonuses = serverList;
	}

	public string GetEvtaZoAdsServerString()
	{
		string result = null;

		// Serialized as a JSON array, so [0, 1] becomes "[0,1]".
		result = Json.Serialize(socialMediaBonuses);

		return result;
	}

	#endregion
}
