using System;
using System.IO;
using UnityEngine;

/// <summary>Starts the game as the start program does, in a fresh data folder of its own.</summary>
public static class TestGame
{
	public static string NewDataFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "tapgame-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static Commands Start(string dataFolder = null, bool testMode = false)
	{
		Engine.LogWriter = null;
		return HostGame.Start(new HostOptions { DataPath = dataFolder ?? NewDataFolder(), TestMode = testMode });
	}

	/// <summary>What screen shows at the first path ending with end (null when none).</summary>
	public static string Shown(Commands g, string end)
	{
		foreach (string l in g.Run("screen").Split('\n'))
		{
			int i = l.IndexOf(": ");
			if (i > 0 && l.Substring(0, i).EndsWith(end)) return l.Substring(i + 2);
		}
		return null;
	}
}
