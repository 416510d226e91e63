// The start: builds a fresh game on the engine stand-in. The host program and the tests both
// start the game through HostGame.Start and drive it through the Commands it returns.
using System;
using UnityEngine;

public class HostOptions
{
	/// <summary>The data folder (saves, PlayerPrefs): Application.persistentDataPath. Default "data" in the working directory.</summary>
	public string DataPath = "data";
	/// <summary>The game server's address (--server URL); null starts the game server stand-in on this machine.</summary>
	public string Server;
	/// <summary>The game's test mode (GameModel.isTestMode).</summary>
	public bool TestMode;
}

public static class HostGame
{
	/// <summary>The game server stand-in started with the game (null when --server names another).</summary>
	public static RunningGameServer Server;

	/// <summary>
	/// Resets the engine, sets the data folder and the options, registers the scenes
	/// "LoadingScene" and "PlayScene", loads LoadingScene and returns the command interpreter.
	/// </summary>
	public static Commands Start(HostOptions options = null)
	{
		options = options ?? new HostOptions();
		Engine.Reset();
		Engine.DataPath = options.DataPath ?? "data";
		if (Server != null) Server.Stop();
		Server = null;
		if (options.Server == null)
		{
			System.IO.Directory.CreateDirectory(Engine.DataPath);
			Server = GameServer.Start(new GameServerOptions { InfoDocsFolder = GameServerProgram.FindInfoDocs() ?? System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "InfoDocs"), StateFile = System.IO.Path.Combine(Engine.DataPath, "game-server-state.json") });
		}
		ServerRequest.baseUrl = options.Server ?? Server.Url;
		GameModel.isTestMode = options.TestMode;
		GHPlugin.bundleIdentifier = GameModel.bundleIdentifier;
		Engine.RegisterScene("LoadingScene", BuildLoadingScene);
		Engine.RegisterScene("PlayScene", PlayScene.Build);
		Engine.LoadScene("LoadingScene");
		return new Commands();
	}

	/// <summary>The loading scene: one object with the game's LoadingScene script (it loads PlayScene after 0.1 s).</summary>
	static void BuildLoadingScene()
	{
		GameObject go = new GameObject("LoadingScene");
		go.AddComponent<LoadingScene>();
	}
}
