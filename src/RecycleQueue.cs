/*
 * Keeps a fixed pool of objectCount prefab instances and hands them out by their recycle state
 * instead of creating new ones. Awake instantiates every instance off screen, optionally under
 * gameObjectContainer. It subscribes to each instance's OnRecycle and recycles it, so each starts
 * Ready. GetRecycled spawns a Ready item, and GetSpawned and GetRandomSpawned find a Spawned one;
 * all three scan circularly from a remembered index. Recycling raises OnObjectRecycled unless it
 * happens inside RecycleAll(true).
 */
using UnityEngine;
using System;

public class RecycleQueue<T> : MonoBehaviour where T : Recyclable {
	public GameObject gameObjectContainer;
	public GameObject spawnPrefab;

	public Action<T> OnObjectRecycled;

	/// <summary>
	/// Sets the pool size in Awake. The search loops also use this value as the array length.
	/// </summary>
	public int objectCount = 10;

	protected T[] recycleArr;

	protected int getIndex;
	protected int spawnIndex;

	bool ignoreCollection;

	void Awake() {
		recycleArr = new T[objectCount];
		for(int i = 0; i < recycleArr.Length; i++) {
			GameObject tempObj = Instantiate(spawnPrefab, GHConst.POS_OFF_SCREEN, Quaternion.identity) as GameObject;
			if(gameObjectContainer != null)
				tempObj.transform.parent = gameObjectContainer.transform;
			T tempItem = tempObj.GetComponent<T>();
			// Subscribing before Recycle means this first recycle also passes through
			// RecycledHandler.
			tempItem.OnRecycle += RecycledHandler;
			tempItem.Recycle();
			recycleArr[i] = tempItem; 
		}
	}

	public virtual T GetRecycled() {
		for(int i = 0; i < objectCount; i++) {
			// The scan starts at the last returned index. For example, with 10 objects and
			// getIndex 8, it checks 8, 9, 0, 1 and so on. When nothing is Ready it returns null,
			// and the pool does not grow.
			int tempI = (getIndex + i) % objectCount;
			if(recycleArr[tempI].recycleState == Recyclable.RecycleState.Ready) {
				T tempItem = recycleArr[tempI];
				getIndex = tempI;
				tempItem.Spawn();
				return tempItem;
			}
		}
		return null;
	}

	public virtual T GetSpawned() {
		for(int i = 0; i < objectCount; i++) {
			int tempI = (spawnIndex + i) % objectCount;
			if(recycleArr[tempI].recycleState == Recyclable.RecycleState.Spawned) {
				spawnIndex = tempI;
				return recycleArr[spawnIndex];
			}
		}
		return null;
	}

	public virtual T GetRandomSpawned() {
		T randomSpawnItem = null;
		// The search starts from a random index, and the first Spawned item at or after it is
		// returned.
		spawnIndex = UnityEngine.Random.Range(0, recycleArr.Length);
		for(int i = 0; i < objectCount; i++) {
			int tempI = (spawnIndex + i) % objectCount;
			if(recycleArr[tempI].recycleState == Recyclable.RecycleState.Spawned) {
				spawnIndex = tempI;
				randomSpawnItem = recycleArr[spawnIndex];
				break;
			}
		}
		return randomSpawnItem;
	}

	public void RecycleAll(bool ignoreCollect) {
		// The flag covers only recycle events raised while this loop runs.
		ignoreCollection = ignoreCollect;
		for(int i = 0; i < recycleArr.Length; i++) {
			if(recycleArr[i].recycleState != Recyclable.RecycleState.Ready) {
				recycleArr[i].Recycle();
			}
		}
		ignoreCollection = false;
	}

	void RecycledHandler(Recyclable recycledObj) {
		if(OnObjectRecycled != null && !ignoreCollection){
			OnObjectRecycled((T)recycledObj);
		} 
	}
}
