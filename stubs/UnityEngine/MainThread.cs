// Part of the engine stand-in: a plain replacement for the Unity engine (no rendering).
// MainThread: how the other stand-ins (BestHTTP, billing) hand callbacks from their own threads to
// the frame loop. Post is thread safe; the frame loop runs posted actions at the start of the next frame.
using System;

namespace UnityEngine
{
	public static class MainThread
	{
		/// <summary>Runs the action on the frame loop at the start of the next frame.</summary>
		public static void Post(Action action) { Engine.RunOnMainThread(action); }

		/// <summary>Marks work in flight on another thread (Engine.WaitForWork waits for it); pair with EndWork after Post.</summary>
		public static void BeginWork() { Engine.BeginWork(); }
		public static void EndWork() { Engine.EndWork(); }
	}
}
