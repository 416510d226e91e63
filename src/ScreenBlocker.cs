/*
 * Reference-counted screen blockers. Each Add returns an ID and places it in either the dim set or
 * the clear set. Each blocker object stays active while its set is non-empty. Dim requests also
 * show a spinner. A duration passed to Add schedules that request's own Remove, and Reset drops
 * every request at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScreenBlocker : Singleton<ScreenBlocker> {
	public GameObject clearBlocker;
	public GameObject dimBlocker;
	public GameObject spinner;

	static HashSet<int> clearBlockers = new HashSet<int>();
	static HashSet<int> dimBlockers = new HashSet<int>();
	static int counter = 0;

	void Update() {
		if(spinner.activeSelf){
			// 0.5 × 360 gives a turn rate of 180 degrees per second.
			spinner.transform.Rotate(0.5f * Vector3.back * 360f * Time.deltaTime);
		}
	}

	public static int Add(float duration = 0, bool dimScreen = true) {
		// Reset the position of the blocker
		instance.transform.SetAsLastSibling();
		counter++;
		if(dimScreen){
			dimBlockers.Add(counter);
		}
		else {
			clearBlockers.Add(counter);
		}
		
		// While any dim request exists, only the dim blocker is switched on here, even for a clear
		// request. Remove later sets both objects to match their sets.
		if(dimBlockers.Count > 0) {
			if(!instance.dimBlocker.activeSelf) {
				instance.dimBlocker.SetActive(true);
				instance.spinner.SetActive(true);
				instance.spinner.transform.rotation = Quaternion.identity;
			}
		}
		else {
			if(!instance.clearBlocker.activeSelf) {
				instance.clearBlocker.SetActive(true);
			}
		}
		
		if(duration > 0){
			instance.StartCoroutine(instance.DelayRemove(counter, duration));
		} 
		
		// IDs count up from 1, and Reset does not restart the counter, so a stale ID passed to
		// Remove removes nothing.
		return counter;
	}
	
	public static void Remove(int ID){
		dimBlockers.Remove(ID);
		clearBlockers.Remove(ID);
		
		instance.clearBlocker.SetActive(clearBlockers.Count > 0);
		instance.dimBlocker.SetActive(dimBlockers.Count > 0);
		instance.spinner.SetActive(dimBlockers.Count > 0);
	}
	
	public static void Reset(){
		clearBlockers.Clear();
		dimBlockers.Clear();
		
		instance.clearBlocker.SetActive(false);
		instance.dimBlocker.SetActive(false);
		instance.spinner.SetActive(false);
	}

	/// <summary>
	/// If the ID was already removed or cleared by Reset, this Remove leaves the sets unchanged.
	/// </summary>
	IEnumerator DelayRemove(int ID, float duration) {
		yield return new WaitForSeconds(duration);
		Remove(ID);
	}
}
