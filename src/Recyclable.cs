using UnityEngine;
using System;

/// <summary>
/// An object a RecycleQueue hands out and takes back. A recycled object is inactive until it is
/// spawned again.
/// </summary>
public class Recyclable : MonoBehaviour
{
	public enum RecycleState
	{
		Ready,
		Spawned,
	}

	public RecycleState recycleState { get; private set; }

	public Action<Recyclable> OnRecycle;

	public virtual void Recycle()
	{
		recycleState = RecycleState.Ready;
		gameObject.SetActive(false);
		if (OnRecycle != null)
		{
			OnRecycle(this);
		}
	}

	public virtual void Spawn()
	{
		recycleState = RecycleState.Spawned;
		gameObject.SetActive(true);
	}
}
