using UnityEngine;

public static class GHConst {
	/// <summary>
	/// Every data document: the server lists a hash and URL for each, and InfoDocs reads each one.
	/// </summary>
	public static readonly string[] SERVER_INFO_FILES = {
		"BusinessInfo",
		"ImprovementInfo",
		"UnlockablesInfo",
		"TechInfo",
		"FairyInfo",
		"ServerVarsInfo",
		"LocalizationInfo",
		"LocalizationUpdateInfo"
	};

	/// <summary>
	/// The number of IAPItem values.
	/// </summary>
	public const int IAP_TYPE_COUNT = 9;

	public static readonly Color MONEY_COLOR = new Color(0.55f, 0.85f, 0.45f, 1f);
	public static readonly Color GOLD_MONEY_COLOR = new Color(1f, 0.84f, 0f, 1f);

	/// <summary>
	/// Where pooled objects wait, far outside every camera.
	/// </summary>
	public static readonly Vector3 POS_OFF_SCREEN = new Vector3(10000f, 10000f, 0f);

	/// <summary>
	/// Server error codes (the http_code of an error answer). Critical: the server doubts the
	/// player's numbers. Off sync: the player must sync first. Server busy: the war result is
	/// being calculated.
	/// </summary>
	public const string ERROR_CODE_CRITICAL = "403";
	public const string ERROR_CODE_OFF_SYNC = "409";
	public const string ERROR_CODE_SERVER_BUSY = "503";
}
