using System;
using UnityEngine;

public class GHTime : Singleton<GHTime>, ISavableGlobal
{
    public Action<float> InactiveElapsedTime;
    
    public static float time
    {
        get
        {
            return Time.time;
        }
    }

    public static float deltaTime
    {
        get
        {
            return Time.deltaTime;
        }
    }

    public static float realtimeSinceStartup
    {
        get
        {
            return GetRealTimeSinceStartup();
        }
    }

    public static DateTime currentTime
    {
        get
        {
            return GetCurrentTime();
        }
    }

    public static DateTime currentTimeUTC
    {
        get
        {
            return GetCurrentTimeUTC();
        }
    }

    public static DateTime maxDateTime
    {
        get;
        private set;
    }

    public static double totalActiveTime
    {
        get;
        private set;
    }
    #region local variables
    private static TimeSpan timeOffset = TimeSpan.Zero;
    private static bool isTimeSynced = false;
    private static DateTime lastSyncedTime = DateTime.MinValue;
    private static DateTime lastResyncTime = DateTime.MinValue;
    private static DateTime syncStartTime = DateTime.MinValue;
    private static DateTime startDateTime;
    private static DateTime lastInactiveTime;
    private static double totalInactiveTime;
    
    private static bool needToForceSyncServerTime = false;
    private bool timeSyncedOnStartUp;
    #endregion

    #region MONO
    private void Awake()
    {
        maxDateTime = DateTime.UtcNow;
        startDateTime = DateTime.UtcNow;
        // MaxValue makes the first inactive delta negative, and it is clamped to 0. Nothing is
        // reported before a pause has been recorded.
        lastInactiveTime = DateTime.MaxValue;
        GameController.instance.GameLoadedDelegate += GameLoadedHandler;
    }
    
    private void OnDestroy()
    {
        GameController.instance.GameLoadedDelegate -= GameLoadedHandler;
    }
    
    private void GameLoadedHandler(bool isNewGame, bool isNewWorld)
    {
        // Runs once, on the first load only. Later foreground events come through
        // OnApplicationPause.
        if (!timeSyncedOnStartUp)
        {
            timeSyncedOnStartUp = true;
            OnEnterForegroundAction();
        }
    }
    
    private void Update()
    {
        totalActiveTime += Time.deltaTime;
        
        // maxDateTime only ever moves forward, so setting the device clock back does not shrink
        // elapsed or inactive time.
        if (DateTime.UtcNow > maxDateTime)
        {
            maxDateTime = DateTime.UtcNow;
        }
    }

    private void OnApplicationPause(bool iPause)
    {
        if (!iPause)
        {
            //Game not loaded yet? don't do anything
            if(GameController.isGameLoaded)
                OnEnterForegroundAction();
        }
        else
        {
            if (DateTime.UtcNow > maxDateTime)
            {
                maxDateTime = DateTime.UtcNow;
            }
            // Marks the start of the away period with the non-decreasing max, not the raw clock.
            lastInactiveTime = maxDateTime;
        }
    }
    #endregion

    private void OnEnterForegroundAction()
    {
        if (DateTime.UtcNow > maxDateTime)
        {
            maxDateTime = DateTime.UtcNow;
        }
        // Returning to the foreground always resyncs, whatever the minutes threshold says.
        needToForceSyncServerTime = true;
        SyncServerTime();
        BroadcastInactiveElapsedTime();
    }

    /// <summary>
    /// Broadcast the elapsed inactive time to other scripts
    /// </summary>
    private void BroadcastInactiveElapsedTime()
    {
        // Get deltaTime between last saved time and now
        float deltaTime = (float)(maxDateTime - lastInactiveTime).TotalSeconds;
        // Zero when lastInactiveTime is still DateTime.MaxValue (set in Awake, or the load
        // fallback) or when the clock went backwards, so listeners never get a negative catch-up.
        if (deltaTime < 0) deltaTime = 0;
        
        //Game has been loaded? if not, do not do this process
        if (GameController.isGameLoaded)
		{
            // Only counted once the game is loaded. Before that the delta is computed and then
            // discarded.
            totalInactiveTime += deltaTime;
			
			//request other system to do a process by said delta time
			if (InactiveElapsedTime != null)
			{
				InactiveElapsedTime(deltaTime);
			}
		}
    }

    public static float GetRealTimeSinceStartup()
    {
        return (float)(maxDateTime - startDateTime).TotalSeconds;
    }

    public static DateTime GetCurrentTimeUTC()
    {
        return DateTime.UtcNow + timeOffset;
    }

    public static DateTime GetCurrentTime()
    {
        return DateTime.Now + timeOffset;
    }

    public bool IsTimeSyncedToServer()
    {
        if (!isTimeSynced)
        {
            SyncServerTime();
        }
        return isTimeSynced;
    }
    
    private void SyncServerTime()
    {
        // Outside a forced sync, the request is skipped unless the last sync is more than
        // minutesToSyncServerTime away from the corrected clock in either direction. A forced
        // sync stays forced until one succeeds, so a failed or slow one is sent again.
        if (needToForceSyncServerTime || Mathf.Abs((float)(lastSyncedTime - currentTimeUTC).TotalMinutes) > ServerVarsModel.minutesToSyncServerTime)
        {
            isTimeSynced = false;
            // Records the request start, used for the round-trip check and the half-trip
            // correction.
            syncStartTime = DateTime.UtcNow;
            ServerAPI.ServerTime(
                delegate (ServerResponse response)
                {
                    if (response.IsSuccess && response.ContainsKey("server_time"))
                    {
                        DateTime serverTime = response.GetDateTime("server_time");
                        TimeSpan txDeltaTime = DateTime.UtcNow - syncStartTime;

                        // Sending and Response for server time has taken too long, we should retry				
                        if (Math.Abs(txDeltaTime.TotalSeconds) > ServerVarsModel.secondsToRejectTimeSync)
                        {
                            RetrySyncTime();
                        }
                        else
                        {
                            isTimeSynced = true;
                            needToForceSyncServerTime = false;
                            //the request started at syncStartTime (0%), this serverTime response arrives at 100%
                            //this method here is round trip, so we need to assume the actual time at ground (t0 of now) is about 50% duration
                            //due to this reason we need to add half of deltaTime back for better result
                            serverTime += TimeSpan.FromSeconds(txDeltaTime.TotalSeconds / 2.0);
                            SetTimeOffset(serverTime);
                        }
                    }
                    else
                    {

                    }
                }
            );
        }
        else
        {

        }
    }
    
    private void RetrySyncTime()
    {
        // Minimize the Max Retries.
        if ((currentTimeUTC - lastResyncTime).TotalSeconds > 60)
        {
            lastResyncTime = currentTimeUTC;
            Invoke("SyncServerTime", 1f);
        }
    }

    private void SetTimeOffset(DateTime _serverTime)
    {
        // The offset is measured against the raw UTC clock because both current-time getters add
        // it to their raw clock.
        TimeSpan newOffset = _serverTime - DateTime.UtcNow;
        timeOffset = newOffset;
        // Read after the offset is set, so this equals the corrected server time.
        lastSyncedTime = currentTimeUTC;
    }

    public TimeSpan GetTotalActiveTime()
    {
        return TimeSpan.FromSeconds(totalActiveTime);
    }

    public void SetMaxDateTimeByServer(DateTime newMaxDateTime)
    {
        maxDateTime = newMaxDateTime;
    }

    public void SetTotalActiveTimeByServer(double amount)
    {
        totalActiveTime = amount;
    }

    public SaveDict GetSaveDictGlobal()
    {
        SaveDict saveDict = new SaveDict();
        saveDict["timeOffset"] = timeOffset;
        saveDict["maxDateTime"] = maxDateTime;
        saveDict["totalActiveTime"] = totalActiveTime;
        saveDict["totalInactiveTime"] = totalInactiveTime;
        return saveDict;
    }

    public void LoadSaveDictGlobal(SaveDict saveDict)
    {
        try
        {
            totalActiveTime = saveDict.GetValueOrDefault("totalActiveTime", 0.0);
            totalInactiveTime = saveDict.GetValueOrDefault("totalInactiveTime", 0.0);
            timeOffset = saveDict.GetValueOrDefault("timeOffset", TimeSpan.Zero);
            // The saved maxDateTime becomes the start of the away period. The first foreground
            // after loading then reports the time since the last save. With no saved value,
            // MaxValue makes that report zero.
            lastInactiveTime = saveDict.GetValueOrDefault("maxDateTime", DateTime.MaxValue);
            maxDateTime = saveDict.GetValueOrDefault("maxDateTime", DateTime.UtcNow);
            startDateTime = DateTime.UtcNow;

            // startDateTime becomes the later of now and the saved max, and maxDateTime is set to
            // match it. realtimeSinceStartup then restarts at 0 and cannot go negative when the
            // device clock is behind the saved time.
            if (maxDateTime > startDateTime)
            {
                startDateTime = maxDateTime;
            }
            else
            {
                maxDateTime = startDateTime;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to load <" + GetType() + ">: " + e);
        }
    }
}
