using UnityEngine;

/// <summary>
/// ray cast from the touch input will find the first object in it's way, and try to find TouchableObject on that item, then do this object's TouchAction() if found any
/// </summary>
public class TouchableObject : MonoBehaviour
{

    /// <summary>
    /// delegate to the MonoBehaviour
    /// </summary>
    public TouchEventDelegate touchEventDelegate;

    /// <summary>
    /// when this TouchableObject is found, the TouchAction is fired
    /// </summary>
    /// <param name="touchIndex">starting from 0, index of the current touch event</param>
    /// <param name="touchType">type of the event(began, moved, ended, cancelled)</param>
    /// <param name="position">raycast position of the event</param>
    public virtual void TouchAction(int touchIndex, TouchType touchType, Vector3 position)
    {
        // Fires for every touch type. Subclasses call base to keep this delegate firing.
        if (touchEventDelegate != null)
        {
            touchEventDelegate(touchIndex, touchType, position);
        }
    }

}
