/*
 * Static entry points for the game-server endpoints. Each method builds a ServerRequest for one
 * path, fills its body from the process-wide Singleton models, and sends it; the caller's callback
 * receives the parsed ServerResponse. Most calls identify the device and account with ad_id and
 * player_id. The two server-time calls use the GET constructor and add no data. Some methods also
 * pass a value as the request's sender, which comes back unchanged on ServerResponse.Sender so the
 * callback can tell which action the reply answers.
 */
using System;
using System.Security.Cryptography;

using UnityEngine;

public class ServerAPI
{
    public static void ServerTime(RequestFinishedDelegate callback)
    {
        // Built with the two-argument constructor, so it goes out as GET and the JSON body is not
        // sent. The signature in the query is still computed over the encoded empty data
        // dictionary.
        ServerRequest request = new ServerRequest("/server_time", BestHTTP.HTTPMethods.Get);
        request.Send(callback);
    }

    public static void ServerTimeDelayed(RequestFinishedDelegate callback)
    {
        // Same shape as ServerTime, aimed at a different path. No body fields are added, so only
        // the query parameters reach the server.
        ServerRequest request = new ServerRequest("/server_time_delayed", BestHTTP.HTTPMethods.Get);
        request.Send(callback);
    }

    public static void InfoFilesVersion(RequestFinishedDelegate callback)
    {
        // Uses the one-argument constructor, so this and every call below is a POST with the added
        // fields sent as a JSON body.
        ServerRequest request = new ServerRequest("/info_files");
        request.AddData("player_id", Singleton<AccountModel>.instance.playerID);
        request.AddData("ad_id", Singleton<AccountModel>.instance.adID);
        request.Send(callback);
    }

    public static void Register(RequestFinishedDelegate callback)
    {
        // Unlike the other account calls, this one sends ad_id but no player_id, together with the
        // developer flag from GameModel.
        ServerRequest request = new ServerRequest("/player/register");
        request.AddData("ad_id", Singleton<AccountModel>.instance.adID);
        request.AddData("is_developer", Singleton<GameModel>.instance.isDev);
        request.Send(callback);
    }

    public static void ServerStats(RequestFinishedDelegate callback)
    {
        ServerRequest request = new ServerRequest("/player/server_stats");
        request.AddData("ad_id", Singleton<AccountModel>.instance.adID);
        request.AddData("player_id", Singleton<AccountModel>.instance.playerID);
        request.AddData("is_developer", Singleton<GameModel>.instance.isDev);
        request.Send(callback);
    }

    public static void DownloadProgress(RequestFinishedDelegate callback)
    {
        // Only identity fields are sent; whatever progress data the server returns is read by the
        // callback through the ServerResponse getters.
        ServerRequest request = new ServerRequest("/world/download_progress");
        request.AddData("ad_id", Singleton<AccountModel>.instance.adID);
        request.AddData("player_id", Singleton<AccountModel>.instance.playerID);
        request.Send(callback);
    }

    public static void SyncTechCards(RequestFinishedDelegate callback)
    {
        ServerRequest request = new ServerRequest("/tech_card/list");
        request.AddData("ad_id", Singleton<AccountModel>.instance.adID);
        request.AddData("player_id", Singleton<AccountModel>.instance.playerID);
        request.Send(callback);
    }

    public static void BuyTechCards(RequestFinishedDelegate callback)
    {
        // Sends identity plus the four local diamond counters. Each counter is cast to int before
        // being added, so any fractional part is dropped before encoding.
        ServerRequest request = new ServerRequest("/tech_card/buy");
        request.AddData("ad_id", Singleton<AccountModel>.instance.adID);
        request.AddData("player_id", Singleton<AccountModel>.instance.playerID);
        request.AddData("diamond_received_local", (int) Singleton<IAPModel>.instance.diamondReceivedLocal);
        request.AddData("diamond_received_achievement", (int) Singleton<IAPModel>.instance.diamondReceivedAchievement);
        request.AddData("diamond_received_net_worth", (int) Singleton<IAPModel>.instance.diamondReceivedNetworth);
        request.AddData("diamond_spent_local", (int) Singleton<IAPModel>.instance.diamondSpentLocal);
        request.Send(callback);
    }

    public static void Prestige(bool withoutResetting, RequestFinishedDelegate callback)
    {
        // Uploads one snapshot of world, net worth, prestige count, diamond counters and
        // accumulated achievement stats in a single body.
        ServerRequest request = new ServerRequest("/war/prestige");
        request.AddData("ad_id", Singleton<AccountModel>.instance.adID);
        request.AddData("player_id", Singleton<AccountModel>.instance.playerID);
        // The current world is cast to int, so it is encoded as a JSON number.
        request.AddData("world", (int) Singleton<GameModel>.instance.currentWorld);
        request.AddData("net_worth", (double) Singleton<PlayerModel>.instance.netWorth);
        request.AddData("prestige_count", Singleton<CountryModel>.instance.prestigeCount);
        request.AddData("diamond_received_local", (int) Singleton<IAPModel>.instance.diamondReceivedLocal);
        request.AddData("diamond_received_achievement", (int) Singleton<IAPModel>.instance.diamondReceivedAchievement);
        request.AddData("diamond_received_net_worth", (int) Singleton<IAPModel>.instance.diamondReceivedNetworth);
        request.AddData("diamond_spent_local", (int) Singleton<IAPModel>.instance.diamondSpentLocal);
        request.AddData("without_resetting", withoutResetting);
        request.AddData("stats_taps", Singleton<AchievementModel>.instance.statsTaps);
        request.AddData("stats_max_business_pps", Singleton<AchievementModel>.instance.statsMaxBusinessPPS);
        request.AddData("stats_fairy_clicked", Singleton<AchievementModel>.instance.statsFairyClicked);
        // The skill-count collection is serialized to JSON text first, so the body carries it as a
        // string value inside the outer JSON rather than as a nested object.
        request.AddData("stats_skill_count", MiniJSON.Json.Serialize(Singleton<AchievementModel>.instance.statsSkillCount));
        request.AddData("stats_total_active_time", GHTime.totalActiveTime);
        // Sent as text in a fixed pattern; T and Z are not custom format specifiers here, so they
        // are copied literally into the output.
        request.AddData("stats_max_date_time", GHTime.maxDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ"));
        request.AddData("stats_cash", Singleton<AchievementModel>.instance.statsAccuCash);
        request.AddData("stats_critical", Singleton<AchievementModel>.instance.statsAccuCritical);
        request.AddData("stats_player_upgrades", Singleton<AchievementModel>.instance.statsAccuPlayerUpgrades);
        request.AddData("stats_business_upgrades", Singleton<AchievementModel>.instance.statsAccuBusinessUpgrades);
        request.AddData("stats_improvements", Singleton<AchievementModel>.instance.statsAccuImprovements);
        request.AddData("stats_unlockables", Singleton<AchievementModel>.instance.statsAccuUnlockables);
        request.AddData("stats_evtazo_ads", Singleton<GameModel>.instance.GetEvtaZoAdsServerString());
        // withoutResetting is both a body field and the request's sender, so the callback can read
        // it back from response.Sender as a boxed bool.
        request.Send(callback, withoutResetting);
    }

    public static void CountryLeaderboard(RequestFinishedDelegate callback)
    {
        ServerRequest request = new ServerRequest("/war/country_leaderboard");
        request.AddData("ad_id", Singleton<AccountModel>.instance.adID);
        request.AddData("player_id", Singleton<AccountModel>.instance.playerID);
        request.Send(callback);
    }

    public static void GlobalLeaderboard(RequestFinishedDelegate callback)
    {
        ServerRequest request = new ServerRequest("/war/global_leaderboard");
        request.AddData("ad_id", Singleton<AccountModel>.instance.adID);
        request.AddData("player_id", Singleton<AccountModel>.instance.playerID);
        request.Send(callback);
    }

    public static void Expand(int world, RequestFinishedDelegate callback)
    {
        // The world argument is sent as current_world and is also passed as sender. The callback
        // therefore gets the same boxed int on response.Sender without any extra state.
        ServerRequest request = new ServerRequest("/world/expand");
        request.AddData("ad_id", Singleton<AccountModel>.instance.adID);
        request.AddData("player_id", Singleton<AccountModel>.instance.playerID);
        request.AddData("current_world", world);
        request.Send(callback, world);
    }

    public static void ChangeCountry(string country_code, RequestFinishedDelegate callback)
    {
        ServerRequest request = new ServerRequest("/player/change_country");
        request.AddData("ad_id", Singleton<AccountModel>.instance.adID);
        request.AddData("player_id", Singleton<AccountModel>.instance.playerID);
        // country_code is forwarded exactly as given; nothing in this method checks its form or
        // length.
        request.AddData("country_code", country_code);
        request.Send(callback);
    }

    public static void WarResults(RequestFinishedDelegate callback)
    {
        // Carries only identity, like the leaderboard calls; the results come back in the response
        // body.
        ServerRequest request = new ServerRequest("/war/result");
        request.AddData("ad_id", Singleton<AccountModel>.instance.adID);
        request.AddData("player_id", Singleton<AccountModel>.instance.playerID);
        request.Send(callback);
    }

    // IAP
    public static void VerifyReceiptIOS(string receipt, string product, RequestFinishedDelegate callback, System.Object sender)
    {
        // An iOS receipt comes with no user or extra data, so both of those fields are sent as
        // empty strings.
        ValidatePurchase("ios", receipt, product, string.Empty, string.Empty, callback, sender);
    }

    public static void VerifyReceiptAndroid()
    {
        Debug.LogError("need to fix");
    }
   
    public static void VerifyReceiptAmazon()
    {
        Debug.LogError("need to fix");
    }

    public static void VerifyReceiptAndroid(string receipt, string product, string user, string data, RequestFinishedDelegate callback, System.Object sender)
    {
        // The Google Play user and data strings are passed through unchanged beside the receipt.
        ValidatePurchase("android", receipt, product, user, data, callback, sender);
    }

    public static void VerifyReceiptAmazon(string receipt, string product, string user, string data, RequestFinishedDelegate callback, System.Object sender)
    {
        // Same shape as the Android overload; only the store name sent to the server differs.
        ValidatePurchase("amazon", receipt, product, user, data, callback, sender);
    }

    private static void ValidatePurchase(string store, string receipt, string product, string userID, string data, RequestFinishedDelegate callback, System.Object sender)
    {
        // All stores share one endpoint, and the server tells them apart only by the store field.
        // sender is returned unchanged on response.Sender.
        ServerRequest request = new ServerRequest("/purchase/validate");
        request.AddData("player_id", Singleton<AccountModel>.instance.playerID);
        request.AddData("ad_id", Singleton<AccountModel>.instance.adID);
        request.AddData("store", store);
        request.AddData("receipt", receipt);
        request.AddData("product", product);
        request.AddData("user_id", userID);
        request.AddData("data", data);
        request.Send(callback, sender);
    }
}
