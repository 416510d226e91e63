/*
 * Helpers for LWF sprites. A component tints an LWF sprite's root movie to match the global money
 * color state. Plain data classes describe animation frame ranges and named events at given
 * frames, and LWFSprite gets a non-generic form. The color component subscribes to the money color
 * event in Start, applies the current color right away, and unsubscribes in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

#region LWFColorChangeScript
[AddComponentMenu("GHTools/LWFColorChangeScript LWFSprite")]
public class LWFColorChangeScript : LWFColorChangeScript<LWFSprite>
{
}

public class LWFColorChangeScript<T> : MonoBehaviour where T : LWFObject
{
	/// <summary>
	/// Assigned only in Start, so SetColor and the handler need Start to have run first.
	/// </summary>
	T sprite;
	public Color lwfColor = Color.white;

	void Start()
	{
		MoneyStateController.instance.allMoneyColorChangedDelegate += OnMoneyColorChangedHandler;
		sprite = GetComponent<T>();
		// Applies the current state at once, so the sprite is correct before any change event
		// fires.
		OnMoneyColorChangedHandler(MoneyStateController.instance.CurrentColor);
	}

	void OnDestroy()
	{
		MoneyStateController.instance.allMoneyColorChangedDelegate -= OnMoneyColorChangedHandler;
	}

	public void SetColor(Color newColor)
	{
		// The stored color is also what the None state reapplies later, while SetColor itself
		// applies it immediately whatever the current state.
		lwfColor = newColor;
		sprite.lwf.rootMovie.SetColorTransform(new LWF.ColorTransform(lwfColor.r, lwfColor.g, lwfColor.b, lwfColor.a, 0, 0, 0, 0));
	}

	/// <summary>
	/// Each case sets the rgba multipliers and zeroes the additive terms. Enum values without a
	/// case leave the current transform unchanged.
	/// </summary>
	void OnMoneyColorChangedHandler(MoneyColor newColor)
	{
		switch (newColor)
		{
			case MoneyColor.None:
				sprite.lwf.rootMovie.SetColorTransform(new LWF.ColorTransform(lwfColor.r, lwfColor.g, lwfColor.b, lwfColor.a, 0, 0, 0, 0));
				break;
			case MoneyColor.Normal:
				sprite.lwf.rootMovie.SetColorTransform(new LWF.ColorTransform(GHConst.MONEY_COLOR.r, GHConst.MONEY_COLOR.g, GHConst.MONEY_COLOR.b, GHConst.MONEY_COLOR.a, 0, 0, 0, 0));
				break;
			case MoneyColor.Special:
				sprite.lwf.rootMovie.SetColorTransform(new LWF.ColorTransform(GHConst.GOLD_MONEY_COLOR.r, GHConst.GOLD_MONEY_COLOR.g, GHConst.GOLD_MONEY_COLOR.b, GHConst.GOLD_MONEY_COLOR.a, 0, 0, 0, 0));
				break;
		}
	}
}
#endregion

#region LWFAnimationClips
/// <summary>
/// Animation data from the .json file, in a form that can be read from script
/// </summary>
public class LWFAnimationInfo
{
	public int startFrame;
	public int frameCount;
	public string animation;
	public List<LWFEventInfo> eventList = new List<LWFEventInfo>();

	public LWFAnimationInfo()
	{ }

	public LWFAnimationInfo(int startFrame, int frameCount, string animation = null)
	{
		this.startFrame = startFrame;
		this.frameCount = frameCount;
		this.animation = animation;
	}
}

/// <summary>
/// Just a sub class resembling an event with a name and when it should start
/// </summary>
public class LWFEventInfo
{
	public string eventID;
	public int eventStart;

	public LWFEventInfo(string eventID, int eventStart)
	{
		this.eventID = eventID;
		this.eventStart = eventStart;
	}
}

public class LWFAnimationClip
{
	public LWFAnimationInfo animInfo;
	public LWFAnimationClipType clipType;
	public int playValue;
	public List<LWFEventInfo> eventList = new List<LWFEventInfo>();
	public Queue<LWFEventInfo> eventQueue = new Queue<LWFEventInfo>();

	// default constructor
	public LWFAnimationClip(LWFAnimationInfo animInfo, LWFAnimationClipType clipType, int playValue = 0, List<LWFEventInfo> events = null)
	{
		this.animInfo = animInfo;
		this.clipType = clipType;
		this.playValue = playValue;
		if (events != null)
		{
			// The list and queue are separate copies of events, so dequeuing does not shorten
			// eventList or change the caller's list.
			eventList = new List<LWFEventInfo>(events);
			eventQueue = new Queue<LWFEventInfo>(events);
		}
	}

	// easier alternative if we have all the variables already
	public LWFAnimationClip(int startFrame, int frameCount, LWFAnimationClipType clipType, int playValue = 0)
	{
		// The animation name stays null here, and the clip's event list and queue stay empty.
		this.animInfo = new LWFAnimationInfo(startFrame, frameCount);
		this.clipType = clipType;
		this.playValue = playValue;
	}
}
#endregion // end LWFAnimationClips

#region LWFSprite
/// <summary>
/// Closes the generic LWFSprite over System.Enum so it can be used as a plain component type.
/// </summary>
public class LWFSprite : LWFSprite<System.Enum>
{
}
#endregion // end LWFSprite
