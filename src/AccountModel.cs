using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The player's account with the game server: registration on first start, the ids and token every
/// request carries, and the periodic sync that hands the server's figures to the other models.
/// Saved globally.
///
/// What it reads from the server:
/// /player/register: player_id, auth_token, country_code, support_code, registered_at.
/// /player/server_stats: country_code, support_code, is_cheater, tech_cards_count, the diamond_*
/// totals (IAPModel.SyncDiamondToServer) and the country and world figures
/// (CountryModel.SyncCountryModelToServer).
/// /world/download_progress: the same as server_stats, plus tech_cards [{id, level}],
/// prestige_tech_card_count and the stats_* the last prestige sent.
/// /player/change_country: country_code.
/// </summary>
public class AccountModel : Singleton<AccountModel>, ISavableGlobal
{
	static readonly string[] TEST_COUNTRY_CODES = { "US", "CA", "CO", "TW", "HK", "SG", "JP", "KR", "DE", "FR", "GB", "BR" };

	public string playerID { get; private set; }
	/// <summary>
	/// The device's advertising id, made once and kept. ServerRequest signs every request with its
	/// second, first and fourth characters, so it is never shorter than 4.
	/// </summary>
	public string adID { get; private set; }
	public string authToken { get; private set; }
	public string displayName { get; private set; }
	public string countryCode { get; private set; }
	public string supportCode { get; private set; }
	public DateTime registeredTime { get; private set; }
	public CheaterState cheaterState { get; private set; }

	public Action DisplayNameChangedDelegate;

	bool isSynced;
	bool isConnected;
	bool isRegistering;
	bool isSyncing;
	bool startedOnce;
	DateTime lastSyncTime = DateTime.MinValue;
	bool needToForceResetOnDownload;
	int downloadScreenBlockerInt;

	void Awake()
	{
		playerID = string.Empty;
		adID = Guid.NewGuid().ToString("N");
		authToken = string.Empty;
		displayName = string.Empty;
		countryCode = string.Empty;
		supportCode = string.Empty;
		registeredTime = DateTime.MinValue;
		cheaterState = CheaterState.NotCheater;

		Singleton<GameController>.instance.GameLoadedDelegate += GameLoadedHandler;
	}

	void OnDestroy()
	{
		Singleton<GameController>.instance.GameLoadedDelegate -= GameLoadedHandler;
	}

	#region ISavableGlobal implementation
	public SaveDict GetSaveDictGlobal()
	{
		SaveDict saveDict = new SaveDict();
		saveDict.Add("playerID", playerID);
		saveDict.Add("adID", adID);
		saveDict.Add("authToken", authToken);
		saveDict.Add("displayName", displayName);
		saveDict.Add("countryCode", countryCode);
		saveDict.Add("supportCode", supportCode);
		saveDict.Add("registeredTime", registeredTime);
		saveDict.Add("cheaterState", cheaterState);
		return saveDict;
	}

	/// <summary>
	/// Missing keys keep the current values, so a new save keeps the ad id made in Awake.
	/// </summary>
	public void LoadSaveDictGlobal(SaveDict saveDict)
	{
		playerID = saveDict.GetValueOrDefault<string>("playerID", playerID);
		adID = saveDict.GetValueOrDefault<string>("adID", adID);
		if (adID == null || adID.Length < 4)
		{
			adID = Guid.NewGuid().ToString("N");
		}
		authToken = saveDict.GetValueOrDefault<string>("authToken", authToken);
		displayName = saveDict.GetValueOrDefault<string>("displayName", displayName);
		countryCode = saveDict.GetValueOrDefault<string>("countryCode", countryCode);
		supportCode = saveDict.GetValueOrDefault<string>("supportCode", supportCode);
		registeredTime = saveDict.GetValueOrDefault<DateTime>("registeredTime", registeredTime);
		cheaterState = saveDict.GetValueOrDefault<CheaterState>("cheaterState", cheaterState);
	}
	#endregion

	/// <summary>
	/// The first load registers a new player or syncs a registered one, and starts the periodic
	/// resync. Later loads (prestige, world switch) sync only when the last sync is old.
	/// </summary>
	private void GameLoadedHandler(bool isNewGame, bool isNewWorld)
	{
		if (!startedOnce)
		{
			startedOnce = true;
			float resyncSeconds = ServerVarsModel.minuteToResyncPlayer * Constant.SECOND_IN_MINUTE;
			InvokeRepeating("SyncPlayerLoop", resyncSeconds, resyncSeconds);
		}
		SyncPlayer(false);
	}

	void SyncPlayerLoop()
	{
		SyncPlayer(true);
	}

	void RetrySyncPlayer()
	{
		SyncPlayer(true);
	}

	/// <summary>
	/// One retry at a time, secondsToSyncAgain after the last failure.
	/// </summary>
	void RetrySyncPlayerSoon()
	{
		CancelInvoke("RetrySyncPlayer");
		Invoke("RetrySyncPlayer", ServerVarsModel.secondsToSyncAgain);
	}

	public bool IsPlayerRegistered()
	{
		return !string.IsNullOrEmpty(playerID);
	}

	/// <summary>
	/// True while the last server_stats answer was a success.
	/// </summary>
	public bool IsSyncedToServer()
	{
		return IsPlayerRegistered() && isSynced;
	}

	/// <summary>
	/// True once the server has answered anything, until a request fails to reach it.
	/// </summary>
	public bool IsConnectedToServer()
	{
		return isConnected;
	}

	public string GetShortPlayerID()
	{
		if (string.IsNullOrEmpty(playerID))
		{
			return "-";
		}
		return playerID.Length > 8 ? playerID.Substring(0, 8) : playerID;
	}

	public void SetDisplayName(string iDisplayName)
	{
		displayName = iDisplayName;
		if (DisplayNameChangedDelegate != null)
		{
			DisplayNameChangedDelegate();
		}
	}

	public void SetCheaterState(CheaterState iCheaterState)
	{
		cheaterState = iCheaterState;
		GHTool.LogErrorInTestMode("Cheater state: " + cheaterState);
	}

	/// <summary>
	/// A caught cheater gets no war result: the pending war is dropped, so prestiging (offline)
	/// goes on. When the server says not to punish, the player is cleared instead and the result
	/// is fetched as usual next time.
	/// </summary>
	public void PunishCheaterIfNeeded()
	{
		if (cheaterState != CheaterState.Caught)
		{
			return;
		}
		if (ServerVarsModel.needToPunishCheaters)
		{
			Singleton<CountryModel>.instance.SetWarEndsAt(DateTime.MaxValue);
		}
		else
		{
			SetCheaterState(CheaterState.NotCheater);
		}
	}

	#region Server
	/// <summary>
	/// Registers first if needed. Without force, a sync younger than minuteToResyncPlayer is kept.
	/// </summary>
	public void SyncPlayer(bool forceSync)
	{
		if (!IsPlayerRegistered())
		{
			Register();
			return;
		}
		if (isSyncing)
		{
			return;
		}
		if (!forceSync && isSynced && (GHTime.currentTimeUTC - lastSyncTime).TotalMinutes < ServerVarsModel.minuteToResyncPlayer)
		{
			return;
		}
		isSyncing = true;
		ServerAPI.ServerStats(ServerStatsCallBack);
	}

	private void Register()
	{
		if (isRegistering)
		{
			return;
		}
		isRegistering = true;
		ServerAPI.Register(RegisterCallBack);
	}

	private void RegisterCallBack(ServerResponse result)
	{
		isRegistering = false;
		SetConnected(result);
		if (result.IsSuccess && result.GetString("player_id").Length > 0)
		{
			playerID = result.GetString("player_id");
			authToken = result.GetString("auth_token");
			ReadAccountFields(result);
			registeredTime = result.GetDateTime("registered_at");
			if (registeredTime == DateTime.MinValue)
			{
				registeredTime = GHTime.currentTimeUTC;
			}
			else if (registeredTime.Kind == DateTimeKind.Local)
			{
				// A time with a zone is parsed into local time; the game counts days in UTC.
				registeredTime = registeredTime.ToUniversalTime();
			}
			GHTool.LogInTestMode("Registered player " + playerID + " (" + countryCode + ")");
			// The new identity is written at once, so it survives any restart.
			Singleton<SaveModel>.instance.Save(true);
			SyncPlayer(true);
		}
		else
		{
			RetrySyncPlayerSoon();
		}
	}

	private void ServerStatsCallBack(ServerResponse result)
	{
		isSyncing = false;
		SetConnected(result);
		if (result.IsSuccess)
		{
			isSynced = true;
			lastSyncTime = GHTime.currentTimeUTC;
			ReadAccountFields(result);
			if (result.GetBool("is_cheater") && cheaterState == CheaterState.NotCheater)
			{
				SetCheaterState(CheaterState.Caught);
			}
			Singleton<IAPModel>.instance.SyncDiamondToServer(result);
			Singleton<CountryModel>.instance.SyncCountryModelToServer(result);
			if (result.ContainsKey("tech_cards_count") && result.GetInt("tech_cards_count") != Singleton<TechModel>.instance.techCardReceivedCount)
			{
				Singleton<TechModel>.instance.SyncServerTechCards();
			}
		}
		else
		{
			isSynced = false;
			if (result.ErrorCode == GHConst.ERROR_CODE_CRITICAL && cheaterState == CheaterState.NotCheater)
			{
				SetCheaterState(CheaterState.Caught);
			}
			RetrySyncPlayerSoon();
		}
	}

	/// <summary>
	/// Takes the player's progress from the server: the country and world figures, diamonds, tech
	/// cards and stats. With needToForceReset every world's local save is dropped, so the worlds start
	/// again from the server's figures. The game then reloads.
	/// </summary>
	public void DownloadProgress(bool needToForceReset)
	{
		if (!ServerVarsModel.canDoDownloadProgress || !IsPlayerRegistered())
		{
			GHTool.LogErrorInTestMode("Can't download progress now");
			return;
		}
		needToForceResetOnDownload = needToForceReset;
		downloadScreenBlockerInt = ScreenBlocker.Add();
		ServerAPI.DownloadProgress(DownloadProgressCallBack);
	}

	private void DownloadProgressCallBack(ServerResponse result)
	{
		ScreenBlocker.Remove(downloadScreenBlockerInt);
		SetConnected(result);
		if (!result.IsSuccess)
		{
			Singleton<NotificationModel>.instance.ShowNotification(LocalizationModel.GetLocalizedString("INTERNET_REQUIRED"), 5f);
			return;
		}

		ReadAccountFields(result);
		Singleton<IAPModel>.instance.SyncDiamondToServer(result);
		Singleton<CountryModel>.instance.SyncCountryModelToServer(result, needToForceResetOnDownload);
		if (result.GetList("tech_cards") != null)
		{
			Singleton<TechModel>.instance.SetTechCardToBeServerResponse(result);
		}
		if (result.ContainsKey("prestige_tech_card_count"))
		{
			Singleton<TechModel>.instance.SetPrestigeTechCardCountByServer(result.GetInt("prestige_tech_card_count"));
		}
		Singleton<AchievementModel>.instance.SetStatsByServer(result);
		if (result.GetDouble("stats_total_active_time") > GHTime.totalActiveTime)
		{
			Singleton<GHTime>.instance.SetTotalActiveTimeByServer(result.GetDouble("stats_total_active_time"));
		}

		// The global file takes the downloaded figures. Saving also writes this world's file, so a
		// forced reset drops the world files again afterwards, as SyncCountryModelToServer did.
		Singleton<SaveModel>.instance.Save(true);
		if (needToForceResetOnDownload && ServerVarsModel.restartWrongPrestigeCount)
		{
			SaveModel.RemoveLocalSaveFile(WorldID.World1);
			SaveModel.RemoveLocalSaveFile(WorldID.World2);
			SaveModel.RemoveLocalSaveFile(WorldID.World3);
		}
		Singleton<GameController>.instance.RestartGame();
	}

	public void TEST_RandomCountry()
	{
		ChangeCountry(TEST_COUNTRY_CODES[UnityEngine.Random.Range(0, TEST_COUNTRY_CODES.Length)]);
	}

	private void ChangeCountry(string iCountryCode)
	{
		ServerAPI.ChangeCountry(iCountryCode, result => {
			SetConnected(result);
			if (result.IsSuccess)
			{
				countryCode = result.GetString("country_code").Length > 0 ? result.GetString("country_code") : iCountryCode;
				Singleton<HUD>.instance.RefreshCountryFlag();
				GHTool.LogInTestMode("Country changed to " + countryCode);
			}
			else
			{
				Singleton<NotificationModel>.instance.ShowNotification(LocalizationModel.GetLocalizedString("INTERNET_REQUIRED"), 5f);
			}
		});
	}

	/// <summary>
	/// Any answer with an HTTP status, even an error, means the server was reached; no answer
	/// ("Unknown", or a status of 0) means it was not.
	/// </summary>
	private void SetConnected(ServerResponse result)
	{
		int httpCode;
		isConnected = result.IsSuccess || (int.TryParse(result.ErrorCode, out httpCode) && httpCode > 0);
	}

	private void ReadAccountFields(ServerResponse result)
	{
		if (result.GetString("country_code").Length > 0 && result.GetString("country_code") != countryCode)
		{
			countryCode = result.GetString("country_code");
			Singleton<HUD>.instance.RefreshCountryFlag();
		}
		if (result.ContainsKey("support_code"))
		{
			supportCode = result.GetString("support_code");
		}
	}
	#endregion
}
