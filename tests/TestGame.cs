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

	/// <summary>Seeded before the first frame: the tests' crits and fairies roll the same each run.</summary>
	public static Commands Start(string dataFolder = null, bool testMode = false)
	{
		Engine.LogWriter = null;
		Commands g = HostGame.Start(new HostOptions { DataPath = dataFolder ?? NewDataFolder(), TestMode = testMode });
		UnityEngine.Random.InitState(12345);
		return g;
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

	public static PlayerModel P => PlayerModel.instance;
	public static BusinessInfo B1 => BusinessModel.instance.GetBusinessInfo(BusinessID.Business1);

	/// <summary>A new game (in dataFolder when given), waited 1s, the name panel's yes clicked, the money given (when > 0),
	/// then waited waitAfter seconds (none at 0).</summary>
	public static Commands Named(double money = 0, int waitAfter = 1, string dataFolder = null, bool testMode = false)
	{
		Commands g = Start(dataFolder, testMode);
		g.Run("wait 1");
		g.Run("click NameInputPanel(Clone)/yesButton");
		if (money > 0) P.AddMoney(money);
		if (waitAfter > 0) g.Run("wait " + waitAfter);
		return g;
	}

	/// <summary>What is printed to the console (by the device stand-ins and anything else) while run runs.</summary>
	public static string Printed(Action run)
	{
		StringWriter w = new StringWriter();
		TextWriter old = Console.Out;
		Console.SetOut(w);
		try { run(); } finally { Console.SetOut(old); }
		return w.ToString();
	}
}
