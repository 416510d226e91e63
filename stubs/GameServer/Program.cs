// The game server stand-in, as a program of its own:
//   GameServer --port 5099 --info-docs src/Resources/InfoDocs [--country US]
//              [--war-minutes M] [--calc-seconds S]
// It runs until Ctrl+C.
using System;
using System.IO;
using System.Threading;

public static class GameServerProgram
{
	static int Main(string[] args)
	{
		GameServerOptions options = new GameServerOptions { Port = 5099, Log = true };
		try {
			for (int i = 0; i < args.Length; i++) {
				switch (args[i]) {
					case "--port": options.Port = int.Parse(args[++i]); break;
					case "--info-docs": options.InfoDocsFolder = args[++i]; break;
					case "--country": options.DefaultCountry = args[++i].ToUpperInvariant(); break;
					case "--war-minutes": options.WarMinutes = double.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture); break;
					case "--calc-seconds": options.CalcSeconds = double.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture); break;
					default: throw new ArgumentException("unknown option " + args[i]);
				}
			}
		}
		catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException) {
			Console.Error.WriteLine(e.Message);
			Console.Error.WriteLine("usage: GameServer --port N --info-docs DIR [--country CC] [--war-minutes M] [--calc-seconds S]");
			return 2;
		}
		options.InfoDocsFolder = options.InfoDocsFolder ?? FindInfoDocs();
		if (options.InfoDocsFolder == null) {
			Console.Error.WriteLine("no --info-docs folder given and no src/Resources/InfoDocs found above " + Directory.GetCurrentDirectory());
			return 2;
		}

		using (RunningGameServer server = GameServer.Start(options)) {
			Console.WriteLine("game server stand-in listening on " + server.Url + " (documents from " + Path.GetFullPath(options.InfoDocsFolder) + ")");
			ManualResetEventSlim stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
			stop.Wait();
		}
		return 0;
	}

	/// <summary>
	/// src/Resources/InfoDocs in the working directory or a folder above it.
	/// </summary>
	public static string FindInfoDocs()
	{
		for (DirectoryInfo folder = new DirectoryInfo(Directory.GetCurrentDirectory()); folder != null; folder = folder.Parent) {
			string candidate = Path.Combine(folder.FullName, "src", "Resources", "InfoDocs");
			if (Directory.Exists(candidate)) {
				return candidate;
			}
		}
		return null;
	}
}
