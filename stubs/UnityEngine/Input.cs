// Part of the engine stand-in: a plain replacement for the Unity engine (no rendering).
// Input: keys, touches and the mouse, answered per frame from the input the host queued
// (Engine.QueueKeys / Engine.QueueTouch). A touch also moves mouse button 0, as on a phone.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Comma = 44, Minus = 45, Period = 46, Slash = 47, Semicolon = 59, Equals = 61,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadEnter = 271,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		LeftCommand = 310, LeftApple = 310, RightCommand = 309, RightApple = 309,
		Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2,
	}

	/// <summary>
	/// Unity's TouchPhase also has Stationary between Moved and Ended. This stub lacks it, so Ended
	/// and Canceled have smaller numbers than in Unity.
	/// </summary>
	public enum TouchPhase { Began, Moved, Ended, Canceled }

	/// <summary>
	/// Unity's Touch also carries fingerId, deltaPosition, tapCount and more. This stub holds only
	/// position and phase.
	/// </summary>
	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		sealed class InputFrame
		{
			public HashSet<KeyCode> keys = new HashSet<KeyCode>();
			public List<Touch> touches = new List<Touch>();
			public bool mouseHeld;
			public Vector2 mousePos;
		}

		static readonly Queue<InputFrame> queued = new Queue<InputFrame>();
		static HashSet<KeyCode> held = new HashSet<KeyCode>();
		static HashSet<KeyCode> previous = new HashSet<KeyCode>();
		static Touch[] currentTouches = new Touch[0];
		static Vector3 mousePos;

		internal static void ResetState()
		{
			queued.Clear();
			held = new HashSet<KeyCode>();
			previous = new HashSet<KeyCode>();
			currentTouches = new Touch[0];
			mousePos = Vector3.zero;
		}

		internal static int PendingFrames { get { return queued.Count; } }

		internal static void Queue(KeyCode[] keys, Touch[] touches)
		{
			InputFrame f = new InputFrame();
			if (keys != null) foreach (KeyCode k in keys) f.keys.Add(k);
			queued.Enqueue(f);
		}

		internal static void QueueTouch(Vector2 pos)
		{
			InputFrame down = new InputFrame { mouseHeld = true, mousePos = pos };
			down.keys.Add(KeyCode.Mouse0);
			down.touches.Add(new Touch { position = pos, phase = TouchPhase.Began });
			InputFrame up = new InputFrame { mouseHeld = false, mousePos = pos };
			up.touches.Add(new Touch { position = pos, phase = TouchPhase.Ended });
			queued.Enqueue(down);
			queued.Enqueue(up);
		}

		/// <summary>Takes the next queued input frame (or nothing held).</summary>
		internal static void NextFrame()
		{
			previous = held;
			InputFrame f = queued.Count > 0 ? queued.Dequeue() : null;
			held = f != null ? f.keys : new HashSet<KeyCode>();
			currentTouches = f != null ? f.touches.ToArray() : new Touch[0];
			if (f != null && (f.mouseHeld || f.touches.Count > 0)) mousePos = new Vector3(f.mousePos.x, f.mousePos.y, 0);
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !previous.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !held.Contains(key) && previous.Contains(key); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }

		/// <summary>A key by the engine's key names: "a", "1", "`", "space", "left alt", "[1]", "f1", or a KeyCode name.</summary>
		public static KeyCode KeyFromName(string name)
		{
			if (string.IsNullOrEmpty(name)) throw new ArgumentException("Input Key named: " + name + " is unknown");
			string n = name.ToLowerInvariant();
			if (n.Length == 1)
			{
				char c = n[0];
				if (c >= 'a' && c <= 'z') return KeyCode.A + (c - 'a');
				if (c >= '0' && c <= '9') return KeyCode.Alpha0 + (c - '0');
				switch (c)
				{
					case '`': return KeyCode.BackQuote; case '-': return KeyCode.Minus; case '=': return KeyCode.Equals;
					case ',': return KeyCode.Comma; case '.': return KeyCode.Period; case '/': return KeyCode.Slash;
					case ';': return KeyCode.Semicolon; case '[': return KeyCode.LeftBracket; case ']': return KeyCode.RightBracket;
					case '\\': return KeyCode.Backslash; case ' ': return KeyCode.Space;
				}
			}
			if (n.Length == 3 && n[0] == '[' && n[2] == ']' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
			switch (n)
			{
				case "space": return KeyCode.Space; case "return": case "enter": return KeyCode.Return; case "escape": return KeyCode.Escape;
				case "tab": return KeyCode.Tab; case "backspace": return KeyCode.Backspace; case "delete": return KeyCode.Delete;
				case "left shift": return KeyCode.LeftShift; case "right shift": return KeyCode.RightShift;
				case "left alt": return KeyCode.LeftAlt; case "right alt": return KeyCode.RightAlt;
				case "left ctrl": return KeyCode.LeftControl; case "right ctrl": return KeyCode.RightControl;
				case "left cmd": return KeyCode.LeftCommand; case "right cmd": return KeyCode.RightCommand;
				case "up": return KeyCode.UpArrow; case "down": return KeyCode.DownArrow; case "left": return KeyCode.LeftArrow; case "right": return KeyCode.RightArrow;
			}
			if (n.Length >= 2 && n[0] == 'f' && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 12) return KeyCode.F1 + (f - 1);
			KeyCode k;
			if (Enum.TryParse(name, true, out k)) return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		/// <summary>
		/// Unity follows the pointer every frame. Here the position changes only on a queued frame
		/// that holds the mouse or has touches, and otherwise keeps its last value.
		/// </summary>
		public static Vector3 mousePosition { get { return mousePos; } }

		public static int touchCount { get { return currentTouches.Length; } }
		public static Touch GetTouch(int index) { return currentTouches[index]; }
	}
}
