/*
 * When the Button on the same object is pressed, plays a click sound and closes the menu bar's
 * open tab. Without a Button it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class CloseScrollListButton : MonoBehaviour
{
    Button button;

	void Awake ()
    {
        button = GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(() => {
                AudioController.instance.PlaySound(SoundEnum.ButtonClick, null, 1);
                Singleton<HUD>.instance.menuBar.SwitchTab(Tab.Closed, false);
                });
        }
        	
	}
}
