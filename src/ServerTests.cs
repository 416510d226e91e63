/*
 * On Start, fires both leaderboard requests with null callbacks, so replies show only through
 * test-mode logging.
 */
using UnityEngine;

public class ServerTests : MonoBehaviour {
    void Start () {
        CallEndpoints();
    }

    void CallEndpoints() {
        string[] countryCodes = new string[]{"US", "CA", "CO", "TW", "XX", "HK"};
        ServerAPI.CountryLeaderboard(null);
        ServerAPI.GlobalLeaderboard(null);
    }
}
