using UnityEngine;

/// <summary>
/// The alert and confirmation panel that PanelModel creates.
/// </summary>
public class AlertPanelScript : PanelScript
{
	/// <summary>
	/// For the first iDuration seconds the panel can't be closed and shows no yes button, so a tap
	/// meant for the game does not dismiss it unread.
	/// </summary>
	public void SetNotClosableForDuration(float iDuration)
	{
		MakePanelNotClosable();
		yesButton.gameObject.SetActive(false);
		Invoke("MakePanelClosable", iDuration);
	}

	void MakePanelClosable()
	{
		closable = true;
		yesButton.gameObject.SetActive(true);
		ShowSmallCloseButton(true);
	}
}
