using UnityEngine;
using System;

/// <summary>
/// The game's side of the ad network: rewarded videos for the fairies and the fat cat, the odd
/// interstitial between tabs, the store's rating page, and the install-tracking event for
/// purchases, which is only printed.
/// </summary>
public class AdsModel : Singleton<AdsModel>
{
	/// <summary>
	/// Raised once a video has been watched to the end.
	/// </summary>
	public Action VideoWatchedDelegate;

	/// <summary>
	/// The rating panel is offered at most once a session.
	/// </summary>
	bool rateGamePanelShown;

	public void ShowFairyVideo()
	{
		GHTool.LogInTestMode("Showing fairy video");
		AdNetwork.ShowRewardedVideo("fairy", VideoFinishedHandler);
	}

	private void VideoFinishedHandler(bool watchedToEnd)
	{
		if (watchedToEnd && VideoWatchedDelegate != null)
		{
			VideoWatchedDelegate();
		}
	}

	/// <summary>
	/// Opens the game's page in the store, where it can be rated (or updated).
	/// </summary>
	public void ShowRateGamePage()
	{
		Singleton<GameModel>.instance.ratedGame = true;
		string url;
		if (GameModel.isAmazonAppStore)
		{
			url = "amzn://apps/android?p=" + GHPlugin.GetBundleIdentifier();
		}
		else
		{
			url = "https://play.google.com/store/apps/details?id=" + GHPlugin.GetBundleIdentifier();
		}
		Application.OpenURL(url);
	}

	/// <summary>
	/// A tab click shows an interstitial with the server's chance.
	/// </summary>
	public void TabClicked()
	{
		if (UnityEngine.Random.value < ServerVarsModel.interstitialChance)
		{
			AdNetwork.ShowInterstitial("tab");
		}
	}

	/// <summary>
	/// Upgrading the server's chosen business asks a player who hasn't rated the game for a rating.
	/// </summary>
	public void CheckIfNeedToShowRateGamePanel(int iBusinessID)
	{
		if (Singleton<GameModel>.instance.ratedGame || rateGamePanelShown)
		{
			return;
		}
		if (iBusinessID != ServerVarsModel.businessIDToShowRateGame)
		{
			return;
		}
		rateGamePanelShown = true;
		Singleton<PanelModel>.instance.CreateRateGamePanel();
	}

	public void LogFiksuIAPPurchased(double priceInUSD)
	{
		if (ServerVarsModel.needToLogFiksu)
		{
			Debug.Log("[Fiksu] purchase event: price=" + priceInUSD + " USD");
		}
	}
}
