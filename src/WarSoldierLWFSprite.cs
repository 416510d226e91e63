/*
 * A war soldier sprite that carries a country flag. SetUpWarManager takes a flag from the
 * manager's pool, attaches it at flagPosition and sets it up for the country. When the Death clip
 * starts, the flag flies away; when Death completes, the soldier is handed back to the manager.
 * The handlers are added in Start, so clips played before Start runs don't trigger them.
 */
using UnityEngine;

public class WarSoldierLWFSprite : LWFSprite<WarSoldierAnimations>
{
	public Transform flagPosition;

	private WarResultsManager warManager;
	private WarFlagScript flag;

	void Start () 
	{
		animationStartDelegate += AnimationStartHandler;
		animationCompleteDelegate += AnimationCompletedHandler;
	}

	public void SetUpWarManager(WarResultsManager newManager, string countryCode)
	{
		warManager = newManager;

		if(warManager != null)
		{
			flag = warManager.GetFlag();
			if(flag != null)
			{
				flag.gameObject.transform.parent = flagPosition;
				flag.gameObject.transform.localPosition = Vector3.zero;
				flag.gameObject.transform.localScale = new Vector3(0.222f,0.222f,1f);
				// A negative world x scale means a mirrored parent, so x is flipped to keep the
				// flag unmirrored.
				if(flag.gameObject.transform.lossyScale.x < 0)
				{
					flag.gameObject.transform.localScale = new Vector3(-0.222f,0.222f,1f);
				}
				flag.SetUpFlag(countryCode, warManager);
			}
		}
	}

	void AnimationStartHandler(string animation)
	{
		// Matched by the clip's string name.
		if(animation == "Death")
		{
			if(flag != null)
			{
				flag.FlyAway();
			}
		}
	}

	void AnimationCompletedHandler(string animation)
	{
		if(animation == "Death")
		{
			if(warManager != null)
			{
				warManager.RemoveSoldierLWF(this);
			}
		}
	}
}
