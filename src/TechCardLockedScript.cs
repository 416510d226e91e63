/*
 * Places the lock icon to the left of the localized "LOCKED" text, then shifts both 40 units
 * right.
 */
using UnityEngine;
using UnityEngine.UI;

public class TechCardLockedScript : MonoBehaviour {
	
	public Text lockedText;
	public Image lockedIcon;
	
	// Use this for initialization
	void Start () {
		lockedText.text = LocalizationModel.GetLocalizedString("LOCKED");
		RectTransform iconTransform = lockedIcon.GetComponent<RectTransform>();

		// With the text at x 0, a preferred width of 100 and an icon width of 40, the icon goes to
		// -50 - 20 - 25 = -95, ending at -55 after the shift.
		float lockedPosX = lockedText.rectTransform.anchoredPosition.x - lockedText.preferredWidth/2 
			- lockedIcon.rectTransform.sizeDelta.x/2
			- 25;

		iconTransform.anchoredPosition = new Vector2(lockedPosX, iconTransform.anchoredPosition.y);

		float deltaX = 40;
		lockedText.rectTransform.anchoredPosition += new Vector2(deltaX, 0);
		lockedIcon.rectTransform.anchoredPosition += new Vector2(deltaX, 0); 
	}
}
