// Part of the engine stand-in: a plain replacement for the Unity engine (no rendering).
// Application, Time, Debug, PlayerPrefs, Screen, QualitySettings, SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, Android }

	public enum SystemLanguage
	{
		Chinese, Danish, Dutch, English, French, German, Italian, Japanese, Korean, Norwegian, Portuguese,
		Russian, Spanish, Swedish, Turkish,
	}

	public enum LogType { Error, Warning, Log, Exception }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static string dataFolder;
		/// <summary>Sets the data folder and creates it.</summary>
		internal static void SetDataFolder(string path)
		{
			dataFolder = Path.GetFullPath(path);
			Directory.CreateDirectory(dataFolder);
		}
		static LogCallback logCallback;
		internal static readonly List<string> openedURLs = new List<string>();

		internal static void ResetState()
		{
			logCallback = null;
			targetFrameRate = -1;
			platform = RuntimePlatform.Android;
			systemLanguage = SystemLanguage.English;
			openedURLs.Clear();
		}

		/// <summary>The data folder (Engine.DataPath); "data" in the working directory unless the host sets it.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (dataFolder == null) SetDataFolder("data");
				return dataFolder;
			}
		}

		/// <summary>Android: SaveModel.GetDocumentPath then yields the data folder with a trailing slash.</summary>
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static bool isEditor { get { return false; } }
		public static int targetFrameRate = -1;
		public static SystemLanguage systemLanguage = SystemLanguage.English;

		/// <summary>Loads the scene at the end of the current frame (at once when no frame is running).</summary>
		public static void LoadLevel(string name) { Engine.RequestSceneLoad(name); }

		/// <summary>Prints the URL (there is no browser).</summary>
		public static void OpenURL(string url)
		{
			openedURLs.Add(url);
			Engine.LogWriter?.WriteLine("[OpenURL] " + url);
		}

		/// <summary>Only marks the request (Engine.QuitRequested); the host decides to stop.</summary>
		public static void Quit()
		{
			Engine.QuitRequested = true;
			Engine.LogWriter?.WriteLine("[Application.Quit]");
		}

		/// <summary>Replaces the handler that receives every Debug.Log* message.</summary>
		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }

		static bool inCallback;
		internal static void DeliverLog(string condition, string stackTrace, LogType type)
		{
			if (inCallback) return;
			inCallback = true;
			try
			{
				logCallback?.Invoke(condition, stackTrace, type);
			}
			catch (Exception e) { Engine.LogWriter?.WriteLine("Exception in a log handler: " + e); }
			finally { inCallback = false; }
		}
	}

	public static class Time
	{
		internal static double timeExact;
		static float delta;
		static int frames;
		static float scale = 1f;

		internal static void ResetClock() { timeExact = 0; delta = 0; frames = 0; scale = 1f; }

		internal static void Advance(double unscaled)
		{
			frames++;
			delta = (float)(unscaled * scale);
			timeExact += unscaled * scale;
		}

		/// <summary>Simulated game time (scaled), advanced 1/60 s per frame.</summary>
		public static float time { get { return (float)timeExact; } }
		public static float deltaTime { get { return delta; } }
		public static int frameCount { get { return frames; } }
		public static float timeScale
		{
			get { return scale; }
			set { scale = Math.Max(0f, value); }
		}
	}

	public static class Debug
	{
		/// <summary>Records, prints and hands the message to the log handlers (on the frame loop when logged from another thread).</summary>
		static void Emit(LogType type, string text, string printed, string stackTrace)
		{
			lock (Engine.logLock)
			{
				Engine.Logs.Add(new KeyValuePair<LogType, string>(type, text));
				Engine.LogWriter?.WriteLine(printed);
			}
			if (Engine.IsMainThread) Application.DeliverLog(text, stackTrace, type);
			else Engine.RunOnMainThread(() => Application.DeliverLog(text, stackTrace, type));
		}

		static void Emit(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			Emit(type, text, type == LogType.Log ? text : type + ": " + text, stackTrace ?? Environment.StackTrace);
		}

		public static void Log(object message) { Emit(LogType.Log, message, ""); }
		public static void LogWarning(object message) { Emit(LogType.Warning, message, ""); }
		public static void LogError(object message) { Emit(LogType.Error, message, null); }
		public static void LogException(Exception exception) { LogException(exception, null); }
		public static void LogException(Exception exception, Object context)
		{
			Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, "Exception: " + exception, exception.StackTrace ?? "");
		}
	}

	/// <summary>Key/value settings kept in the file PlayerPrefs.txt in the data folder (a line "key TAB value", escaped).</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		internal static void Unload() { values = null; }

		static Dictionary<string, string> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, string>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
					{
						int tab = line.IndexOf('\t');
						if (tab >= 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
					}
				return values;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char c = s[++i];
					b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else b.Append(s[i]);
			}
			return b.ToString();
		}

		public static void SetString(string key, string value) { Values[key] = value ?? ""; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }

		/// <summary>Writes the file (the engine also saves on quit).</summary>
		public static void Save()
		{
			if (values == null) return;
			StringBuilder b = new StringBuilder();
			foreach (var kv in values) b.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
			File.WriteAllText(FilePath, b.ToString(), Encoding.UTF8);
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	/// <summary>A portrait phone screen of 1080 x 1920 pixels.</summary>
	public static class Screen
	{
		internal static void ResetState() { sleepTimeout = SleepTimeout.SystemSetting; }
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}
}
