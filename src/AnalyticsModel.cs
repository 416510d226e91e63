using UnityEngine;

/// <summary>
/// The analytics side (Swrve): which players take part, and the purchase events, which are only
/// printed.
/// </summary>
public class AnalyticsModel : Singleton<AnalyticsModel>
{
	/// <summary>
	/// This session's draw against swrvePercentage; drawn on first use.
	/// </summary>
	float swrveRoll = -1f;

	/// <summary>
	/// Only the server's share of players (swrvePercentage) uses Swrve.
	/// </summary>
	public bool CanDoSwrve()
	{
		if (swrveRoll < 0)
		{
			swrveRoll = Random.value;
		}
		return swrveRoll < ServerVarsModel.swrvePercentage;
	}

	public void LogIAP(IAPItem iapItem, string receipt, string signature, PurchaseType purchaseType, string note)
	{
		Debug.Log("[Analytics] IAP: item=" + iapItem + ", type=" + purchaseType + ", note=" + note + ", receipt=" + receipt + ", signature=" + signature);
	}
}
