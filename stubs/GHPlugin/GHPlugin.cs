// Stand-in for the game's native device plug-in (GHPlugin): immersive mode does nothing, local
// notifications are printed instead of scheduled, and the bundle identifier the start hands it
// (GameModel.bundleIdentifier) is answered.
using System;

public static class GHPlugin
{
	/// <summary>The installed app's bundle identifier, as the device knows it; set by the start.</summary>
	public static string bundleIdentifier;

	public static void TriggerImmersiveMode()
	{
	}

	public static void ScheduleLocalAndroidNotification(int delaySeconds, string title, string body, int id)
	{
		Console.WriteLine("[GHPlugin] schedule local notification: delay=" + delaySeconds + "s, title=\"" + title + "\", body=\"" + body + "\", id=" + id);
	}

	public static void CancelAllLocalAndroidNotification()
	{
		Console.WriteLine("[GHPlugin] cancel all local notifications");
	}

	public static string GetBundleIdentifier()
	{
		return bundleIdentifier;
	}
}
