// Stand-in for the ad network's SDK (rewarded videos and interstitial ads): it plays no video and
// shows no ad. It prints what it was asked to show and reports every video as watched to the end.
using System;

public static class AdNetwork
{
	/// <summary>
	/// "Plays" a rewarded video: reports it finished (true: watched to the end) on the next frame,
	/// as a network reports from outside the game's frame.
	/// </summary>
	public static void ShowRewardedVideo(string placement, Action<bool> onFinished)
	{
		Console.WriteLine("[AdNetwork] rewarded video: placement=\"" + placement + "\" (not played, reported finished)");
		if (onFinished != null)
		{
			UnityEngine.MainThread.Post(() => onFinished(true));
		}
	}

	public static void ShowInterstitial(string placement)
	{
		Console.WriteLine("[AdNetwork] interstitial: placement=\"" + placement + "\" (not shown)");
	}
}
