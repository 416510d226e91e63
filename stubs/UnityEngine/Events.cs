// Part of the engine stand-in: a plain replacement for the Unity engine (no rendering).
// UnityEvent and UnityAction: runtime listeners only (a cloned event starts with none).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] internal List<Delegate> listeners = new List<Delegate>();
		List<Delegate> Listeners { get { return listeners ?? (listeners = new List<Delegate>()); } }
		protected void Add(Delegate d) { if (d != null) Listeners.Add(d); }
		protected void Remove(Delegate d)
		{
			int i = Listeners.FindIndex(x => x.Equals(d));
			if (i >= 0) listeners.RemoveAt(i);
		}
		protected Delegate[] Snapshot() { return Listeners.ToArray(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { foreach (Delegate d in Snapshot()) ((UnityAction)d)(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void Invoke(T0 arg0) { foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
	}
}
