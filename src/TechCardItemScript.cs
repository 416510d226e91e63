/*
 * Shows one tech card in a card list and opens its info when tapped. After a card is gained or
 * upgraded, a Refresh method updates the icon or level text and plays a highlight with a pulsing
 * scale. isAnimationDone stays false while that highlight is pending, which lets OnEnable clean up
 * if the object was hidden part way through.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TechCardItemScript : MonoBehaviour {
	
	public Button techCardButton;
	public Image iconImage;
	public Text levelText;
	public GameObject highlightPrefab;

	private int    techID;
	private Vector3 currentScale;
	private GameObject highlightGO;
	private bool isAnimationDone;
	
	void Awake() {
		// The scale cached at Awake is the rest scale that the pulse returns to.
		currentScale = gameObject.transform.localScale;
	}
	
	public void InitTechCardItemScript(int iTechID) {
		techID = iTechID;
		
		isAnimationDone = true;
		
		TechInfo ti = Singleton<TechModel>.instance.GetTechInfo(techID);
		
		GHTool.ChangeSprite(iconImage, "Images/TechCards/iconTechCard" + techID);
		if (ti.level <= 0) {
			iconImage.color = new Color(1,1,1,0.2f);
		} else {
			iconImage.color = new Color(1,1,1,1);
		}
		
		levelText.text = string.Empty;
		
		techCardButton.onClick.AddListener(TechCardItemClicked);
	}
	
	void TechCardItemClicked() {
		AudioController.instance.PlayUISound(SoundEnum.ButtonClick);
		Singleton<TechModel>.instance.ShowCardInfo(techID);
	}
	
	public void RefreshWithNewIcon() {
		TechInfo ti = Singleton<TechModel>.instance.GetTechInfo(techID);
			
		GHTool.ChangeSprite(iconImage, "Images/TechCards/iconTechCard" + techID);
		iconImage.color = Color.white;
		
		PlayAnimation();
	}
	
	public void RefreshWithUpgradedIcon() {
		TechInfo ti = Singleton<TechModel>.instance.GetTechInfo(techID);
		if (ti.level > 1) {
			// The level label appears only from level 2.
			levelText.text = " Lv." + ti.level;
		}
		PlayAnimation();
	}
	
	private void PlayAnimation() {
		isAnimationDone = false;
		
		// Every call replaces the highlight; only the latest is tracked and removed.
		if (highlightGO != null) {
			Destroy(highlightGO);
		}
		highlightGO = (GameObject) GameObject.Instantiate(highlightPrefab);
		highlightGO.transform.SetParent(transform, false);
		highlightGO.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
		
		// run animation
		StopCoroutine("PlayerAnimationHelper");
		StartCoroutine("PlayerAnimationHelper");
	}
	
	IEnumerator PlayerAnimationHelper() {
		// The timeline is a one-second wait, four 0.3-second pulses between 1.3 and 0.85, 0.3
		// seconds back to rest, then 4 more seconds, so the highlight is removed about 6.5 seconds
		// after the call.
		yield return new WaitForSeconds(1.0f);
		const float DUR = 0.3f;
		Vector3 SCALE_UP = new Vector3(1.3f, 1.3f, 1.0f);
		Vector3 SCALE_DOWN = new Vector3(0.85f, 0.85f, 1.0f);
		GHTool.ScaleTo(gameObject, SCALE_UP, DUR);
		yield return new WaitForSeconds(DUR);
		GHTool.ScaleTo(gameObject, SCALE_DOWN, DUR);
		yield return new WaitForSeconds(DUR);
		GHTool.ScaleTo(gameObject, SCALE_UP, DUR);
		yield return new WaitForSeconds(DUR);
		GHTool.ScaleTo(gameObject, SCALE_DOWN, DUR);
		yield return new WaitForSeconds(DUR);
		GHTool.ScaleTo(gameObject, currentScale, DUR);
		yield return new WaitForSeconds(DUR);
		
		const float WAIT = 4.0f;
		yield return new WaitForSeconds(WAIT);
		if (highlightGO != null) {
			Destroy(highlightGO);
			highlightGO = null;
			transform.localScale = currentScale;
		}
		isAnimationDone = true;
	}

	void OnEnable() {
		// Coroutines stop when a GameObject is deactivated, so the cleanup in
		// PlayerAnimationHelper may never have run. The scale is restored here, and the highlight
		// is removed 4 seconds later.
		if (!isAnimationDone)
		{
			if (currentScale == Vector3.zero) {
				currentScale = Vector3.one;
			}
			gameObject.transform.localScale = currentScale;
			Invoke("RemoveHighlighter", 4.0f);
		}
	}

	void RemoveHighlighter() {
		if (highlightGO != null)	
		{
			Destroy(highlightGO);
			highlightGO = null;
			isAnimationDone = true;
		}
	}
	
	void OnDestroy() {
		StopCoroutine("PlayerAnimationHelper");
	}
}
