/*
 * Shows hideGO while this object's world Y lies within the nearest parent Mask's vertical extent,
 * widened by maxOffset above and minOffset below, and hides it otherwise. The check runs every 0.1
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class HideScrollListItem : MonoBehaviour {
	public GameObject hideGO;
	public float maxOffset;
	public float minOffset;

	private Mask mask;

	// Use this for initialization
	void Start () {
		mask = GetComponentInParent<Mask>();
		// Without a Mask or hideGO the component turns itself off and schedules no checks.
		if(mask == null || hideGO == null) {
			enabled = false;
		}
		else {
			InvokeRepeating("CheckBounds", 0.1f, 0.1f);
		}
	}
	
	void CheckBounds () {
		Vector2 maskCenter = mask.rectTransform.rect.center;
		maskCenter.y = mask.rectTransform.rect.yMax;
		float maskTop = mask.rectTransform.TransformPoint(maskCenter).y + maxOffset;

		maskCenter.y = mask.rectTransform.rect.yMin;
		float maskBot = mask.rectTransform.TransformPoint(maskCenter).y - minOffset;

		float itemCenter = this.transform.position.y;
		if(!hideGO.activeSelf && itemCenter <= maskTop && itemCenter >= maskBot) {
			hideGO.SetActive(true);
		}
		else if(hideGO.activeSelf) {
			if(itemCenter > maskTop || itemCenter < maskBot) {
				hideGO.SetActive(false);
			}
		}
	}

}
