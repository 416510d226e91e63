/*
 * Keeps a text label in step with the diamond total held by IAPModel, listening for changes only
 * while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiamondUI : MonoBehaviour {
	public Text diamondCountText;

	// Use this for initialization
	void Start () {
        UpdateDiamond(IAPModel.instance.diamonds);
	}

	void OnEnable() {
		IAPModel.instance.diamondChangedDelegate += UpdateDiamond;
		// Refreshes on enable because changes made while disabled were not heard.
		UpdateDiamond(IAPModel.instance.diamonds);
	}

	void OnDisable() {
		IAPModel.instance.diamondChangedDelegate -= UpdateDiamond;
	}

	private void UpdateDiamond(int diamond) {
		diamondCountText.text = diamond.ToString();
	}
}
