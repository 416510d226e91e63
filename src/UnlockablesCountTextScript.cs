/*
 * Shows the model's unlockable count and total as "(count/total)", e.g. "(3/40)", refreshed on
 * each unlockable change.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockablesCountTextScript : MonoBehaviour {

	public Text unlocakblesCountText;
	
	// Use this for initialization
	void Start () {
		UnlockablesModel.instance.UnlockableChangedDelegate += UnlockableChangedHandler;
		// The first fill waits one second; Invoke calls RefreshText by its name, so the string
		// must match the method name.
		this.Invoke("RefreshText", 1f);
	}
	
	void OnDestroy () {
		UnlockablesModel.instance.UnlockableChangedDelegate -= UnlockableChangedHandler;
	}
	
	private void UnlockableChangedHandler(UnlockableInfo info)
	{
		this.RefreshText();
	}
	
	private void RefreshText()
	{
		this.unlocakblesCountText.text = "(" + UnlockablesModel.instance.GetUnlockableCount() + "/" + UnlockablesModel.instance.GetTotalUnlockableCount() + ")";
	}
}
