// The typed commands of the start program, one a line. The host program reads them from its input;
// tests make a game with HostGame.Start and call Run the same way, getting back what it prints.
//
//   screen            every active Text (that shows something), Button, Toggle and InputField, by hierarchy path, in hierarchy order
//   click PATH        a click on the Button at PATH        toggle PATH   flips the Toggle at PATH
//   type PATH TEXT    types TEXT into the InputField at PATH and ends the edit (PATH in quotes if it has spaces)
//   tap               a touch down and up on the tap button (PlayScene.TapTarget)
//   touch X Y         a touch down and up at world position X Y
//   key KEYS          keys held together for one frame, e.g. key LeftAlt+Alpha3 (KeyCode names, or "`", "a", "1")
//   wait SECONDS      runs frames of simulated time, 60 per second
//   pause / resume    OnApplicationPause(true) / OnApplicationPause(false) to every script
//                     (while paused, wait SECONDS runs no frames: the device clock moves on, see Wait)
//   quit              OnApplicationQuit to every script, then the game ends
//
// A path is the names from the root down, "Canvas/Panel/OkButton"; a second, third... sibling of the
// same name is "Name#2", "Name#3". A path that matches no object whole may match the end of one
// ("OkButton" finds "Canvas/Panel/OkButton"). Each command runs at least one frame after it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Commands
{
	/// <summary>How long (real seconds) a frame waits for background work in flight (HTTP) before it runs.</summary>
	public static double WorkTimeoutSeconds = 10;

	bool paused;

	/// <summary>True once the game has quit (the `quit` command, or Application.Quit).</summary>
	public bool HasQuit { get; private set; }

	/// <summary>Runs one command line and returns what it prints ("" for most commands).</summary>
	public string Run(string line)
	{
		if (HasQuit) return "the game has quit";
		line = (line ?? "").Trim();
		if (line.Length == 0 || line.StartsWith("#")) return "";
		int sp = line.IndexOf(' ');
		string verb = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
		string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
		string output;
		int frameBefore = Time.frameCount;
		switch (verb)
		{
			case "screen": output = Screen(); Frames(1); break;
			case "click": output = Click(rest); break;
			case "toggle": output = Toggle(rest); break;
			case "type": output = Type(rest); break;
			case "tap": output = Tap(); break;
			case "touch": output = Touch(rest); break;
			case "key": output = Key(rest); break;
			case "wait": output = Wait(rest); break;
			case "pause": Engine.Pause(true); paused = true; Frames(1); output = ""; break;
			case "resume": Engine.Pause(false); paused = false; Frames(1); output = ""; break;
			case "quit": Quit(); output = ""; break;
			default: output = "unknown command: " + verb; break;
		}
		if (!HasQuit && Time.frameCount == frameBefore && !(paused && verb == "wait")) Frames(1);
		if (!HasQuit && Engine.QuitRequested)
		{
			Quit();
			output += (output.Length > 0 ? "\n" : "") + "the game quit";
		}
		return output;
	}

	void Quit()
	{
		Engine.Quit();
		HasQuit = true;
	}

	/// <summary>Runs at least min frames, and more until the queued input is delivered.</summary>
	void Frames(int min)
	{
		for (int n = 0; (n < min || Engine.PendingInputFrames > 0) && !Engine.QuitRequested; n++)
		{
			if (Engine.PendingWork > 0) Engine.WaitForWork(WorkTimeoutSeconds);
			Engine.Step(1);
		}
	}

	// ------------------------------------------------------------ screen and paths

	/// <summary>The screen: every active Text, Button, Toggle and InputField, path then what it shows.</summary>
	public string Screen()
	{
		StringBuilder b = new StringBuilder();
		foreach (KeyValuePair<Transform, string> entry in ActiveObjects())
		{
			foreach (Component c in entry.Key.GetComponents<Component>())
			{
				Behaviour be = c as Behaviour;
				if (be == null || !be.enabled) continue;
				if (c is Text t) { if (!string.IsNullOrEmpty(t.text)) b.Append(entry.Value).Append(": ").Append(OneLine(t.text)).Append('\n'); }
				else if (c is Button bt) b.Append(entry.Value).Append(" [button").Append(bt.interactable ? "" : ", not interactable").Append("]\n");
				else if (c is Toggle tg) b.Append(entry.Value).Append(" [toggle ").Append(tg.isOn ? "on" : "off").Append(tg.interactable ? "" : ", not interactable").Append("]\n");
				else if (c is InputField f) b.Append(entry.Value).Append(" [input] ").Append(OneLine(f.text)).Append('\n');
			}
		}
		return b.ToString();
	}

	static string OneLine(string s) { return (s ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n"); }

	/// <summary>Active scene objects in hierarchy order (roots in creation order, children in sibling order) with their paths.</summary>
	public static List<KeyValuePair<Transform, string>> ActiveObjects()
	{
		List<KeyValuePair<Transform, string>> list = new List<KeyValuePair<Transform, string>>();
		List<Transform> roots = Engine.Roots().ConvertAll(g => g.transform);
		foreach (Transform r in roots)
			if (r.gameObject.activeInHierarchy) Walk(r, Segment(r, roots), list);
		return list;
	}

	static void Walk(Transform t, string path, List<KeyValuePair<Transform, string>> list)
	{
		list.Add(new KeyValuePair<Transform, string>(t, path));
		List<Transform> kids = new List<Transform>();
		for (int i = 0; i < t.childCount; i++) kids.Add(t.GetChild(i));
		foreach (Transform k in kids)
			if (k.gameObject.activeSelf) Walk(k, path + "/" + Segment(k, kids), list);
	}

	/// <summary>The name, with "#n" for the n-th sibling of the same name (n from 2).</summary>
	static string Segment(Transform t, List<Transform> siblings)
	{
		int same = 0;
		foreach (Transform s in siblings)
		{
			if (s == t) break;
			if (s.name == t.name) same++;
		}
		return same == 0 ? t.name : t.name + "#" + (same + 1);
	}

	/// <summary>The active object at the path (whole path first, else the first whose path ends with it).</summary>
	public static Transform Find(string path)
	{
		path = (path ?? "").Trim().Trim('/');
		if (path.Length == 0) return null;
		Transform suffixMatch = null;
		foreach (KeyValuePair<Transform, string> e in ActiveObjects())
		{
			if (e.Value == path) return e.Key;
			if (suffixMatch == null && e.Value.EndsWith("/" + path)) suffixMatch = e.Key;
		}
		return suffixMatch;
	}

	/// <summary>The component at the path (null when missing), or an error text.</summary>
	static T FindComponent<T>(string path, string what, out string error) where T : Behaviour
	{
		error = null;
		Transform t = Find(path);
		T c = t != null ? t.GetComponent<T>() : null;
		if (c == null || !c.enabled) { error = "no active " + what + " at " + path; return null; }
		return c;
	}

	// ------------------------------------------------------------ UI input

	string Click(string path)
	{
		string error;
		Button b = FindComponent<Button>(path, "button", out error);
		if (b == null) return error;
		if (!b.interactable) return "the button at " + path + " is not interactable";
		Engine.RunFn(() => b.onClick.Invoke());
		Frames(1);
		return "";
	}

	string Toggle(string path)
	{
		string error;
		Toggle t = FindComponent<Toggle>(path, "toggle", out error);
		if (t == null) return error;
		if (!t.interactable) return "the toggle at " + path + " is not interactable";
		Engine.RunFn(() => t.isOn = !t.isOn);
		Frames(1);
		return "";
	}

	string Type(string rest)
	{
		string path, text;
		if (rest.StartsWith("\""))
		{
			int end = rest.IndexOf('"', 1);
			if (end < 0) return "type: unclosed quote";
			path = rest.Substring(1, end - 1);
			text = rest.Substring(end + 1).TrimStart();
		}
		else
		{
			int sp = rest.IndexOf(' ');
			path = sp < 0 ? rest : rest.Substring(0, sp);
			text = sp < 0 ? "" : rest.Substring(sp + 1);
		}
		string error;
		InputField f = FindComponent<InputField>(path, "input field", out error);
		if (f == null) return error;
		if (!f.interactable) return "the input field at " + path + " is not interactable";
		Engine.RunFn(() => f.TypeAndSubmit(text));
		Frames(1);
		return "";
	}

	// ------------------------------------------------------------ touches, keys, time

	string Tap()
	{
		Transform target = PlayScene.TapTarget;
		if (target == null) return "no tap button in this scene";
		TouchAt(target.position);
		return "";
	}

	string Touch(string rest)
	{
		string[] parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		float x, y;
		if (parts.Length != 2 || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
			|| !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			return "usage: touch X Y";
		TouchAt(new Vector3(x, y, 0));
		return "";
	}

	void TouchAt(Vector3 world)
	{
		Camera cam = Camera.main;
		Vector3 screen = cam != null ? cam.WorldToScreenPoint(world) : world;
		Engine.QueueTouch(screen.x, screen.y);
		Frames(1);
	}

	string Key(string rest)
	{
		List<KeyCode> keys = new List<KeyCode>();
		foreach (string name in rest.Split(new[] { '+', ' ' }, StringSplitOptions.RemoveEmptyEntries))
		{
			KeyCode k;
			try { k = Input.KeyFromName(name); }
			catch (ArgumentException) { return "unknown key: " + name; }
			keys.Add(k);
		}
		if (keys.Count == 0) return "usage: key KEYS (e.g. key LeftAlt+Alpha3)";
		Engine.QueueKeys(keys.ToArray());
		Frames(1);
		return "";
	}

	string Wait(string rest)
	{
		double seconds;
		if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
			return "usage: wait SECONDS";
		if (paused)
		{
			// A paused app runs no frames while the device clock moves on. The game measures its time
			// away on the wall clock (GHTime: from the moment it paused, lastInactiveTime, to
			// DateTime.UtcNow on resume), so the seconds waited move that moment back by as much.
			FieldInfo away = typeof(GHTime).GetField("lastInactiveTime", BindingFlags.Static | BindingFlags.NonPublic);
			DateTime since = (DateTime)away.GetValue(null);
			if (since != DateTime.MaxValue) away.SetValue(null, since.AddSeconds(-seconds));
			return "";
		}
		Frames(Math.Max(1, (int)Math.Round(seconds * Engine.FramesPerSecond)));
		return "";
	}
}
