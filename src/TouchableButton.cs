using UnityEngine;

/// <summary>
/// OnClick fires only for the chosen touch type and only inside the collider. The base delegate
/// still fires for every touch.
/// </summary>
public class TouchableButton : TouchableObject {

    #region NGUI implementation

    /// <summary>
    /// delegate to the MonoBehaviour
    /// </summary>
    public TouchEventDelegate OnClick;

    protected Collider thisCollider;

    void Awake()
    {
        // init thisCollider
        thisCollider = GetComponent<Collider>();
        // A collider is required, because TouchAction reads its bounds.
        if (thisCollider == null)
        {
            Debug.LogError("Button needs a collider!");
        }
    }

    // check if position is within button's collider's region
    public override void TouchAction(int touchIndex, TouchType touchType, Vector3 position)
    {
        if (OnClick != null && touchType == triggerType)
        {
            // ignore depth when checking bounds
            Vector3 positionZEqual = position;
            // Z is set to the collider's centre, so only x and y decide containment.
            positionZEqual.z = thisCollider.bounds.center.z;

            if (thisCollider.bounds.Contains(positionZEqual))
            {
                OnClick(touchIndex, touchType, position);
            }
        }
        // Runs for every touch type, inside the bounds or not.
        base.TouchAction(touchIndex, touchType, position);
    }

    #endregion

    // the input event type to trigger the delegate chain, defaults to TouchEnded
    private TouchType triggerType = TouchType.Ended;
    public void SetTriggerType(TouchType touchType)
    {
        triggerType = touchType;
    }

}
