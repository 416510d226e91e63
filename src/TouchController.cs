using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Turns each frame's touches (or, without touches, the mouse) into TouchableObject.TouchAction: a
/// ray from the main camera through the touch finds the nearest collider carrying a
/// TouchableObject, which gets the touch with the point where the ray met it. Also keeps each
/// touch's velocity in world units per second.
/// </summary>
public class TouchController : Singleton<TouchController>
{
	/// <summary>
	/// The mouse counts as touch 0.
	/// </summary>
	private const int MOUSE_TOUCH_INDEX = 0;

	private Dictionary<int, Vector3> lastTouchPositions = new Dictionary<int, Vector3>();
	private Dictionary<int, Vector3> touchVelocities = new Dictionary<int, Vector3>();
	private Vector3 lastMouseScreenPosition;

	void Update()
	{
		// A touch also moves the mouse (as on a phone), so the mouse is read only without touches.
		if (Input.touchCount > 0)
		{
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch touch = Input.GetTouch(i);
				switch (touch.phase)
				{
					case TouchPhase.Began:
						HandleTouch(i, TouchType.Began, touch.position);
						break;
					case TouchPhase.Moved:
						HandleTouch(i, TouchType.Moved, touch.position);
						break;
					case TouchPhase.Ended:
						HandleTouch(i, TouchType.Ended, touch.position);
						break;
					case TouchPhase.Canceled:
						HandleTouch(i, TouchType.Cancelled, touch.position);
						break;
				}
			}
		}
		else if (Input.GetMouseButtonDown(0))
		{
			HandleTouch(MOUSE_TOUCH_INDEX, TouchType.Began, Input.mousePosition);
		}
		else if (Input.GetMouseButtonUp(0))
		{
			HandleTouch(MOUSE_TOUCH_INDEX, TouchType.Ended, Input.mousePosition);
		}
		else if (Input.GetMouseButton(0) && Input.mousePosition != lastMouseScreenPosition)
		{
			HandleTouch(MOUSE_TOUCH_INDEX, TouchType.Moved, Input.mousePosition);
		}
		lastMouseScreenPosition = Input.mousePosition;
	}

	private void HandleTouch(int touchIndex, TouchType touchType, Vector3 screenPosition)
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			return;
		}
		Ray ray = camera.ScreenPointToRay(screenPosition);
		UpdateVelocity(touchIndex, touchType, ray.origin);

		// Hits come nearest first; colliders without a TouchableObject (money, the floor) don't
		// stop the touch.
		foreach (RaycastHit hit in Physics.RaycastAll(ray, Mathf.Infinity))
		{
			TouchableObject touchable = hit.collider.GetComponent<TouchableObject>();
			if (touchable != null)
			{
				touchable.TouchAction(touchIndex, touchType, hit.point);
				break;
			}
		}
	}

	/// <summary>
	/// A touch starts still; each move measures the distance since the last position. An end
	/// without movement keeps the last velocity, so a swipe that ends is still a swipe.
	/// </summary>
	private void UpdateVelocity(int touchIndex, TouchType touchType, Vector3 worldPosition)
	{
		Vector3 lastPosition;
		if (touchType == TouchType.Began || !lastTouchPositions.TryGetValue(touchIndex, out lastPosition))
		{
			touchVelocities[touchIndex] = Vector3.zero;
		}
		else if (worldPosition != lastPosition && Time.deltaTime > 0)
		{
			touchVelocities[touchIndex] = (worldPosition - lastPosition) / Time.deltaTime;
		}
		lastTouchPositions[touchIndex] = worldPosition;
	}

	/// <summary>
	/// World units per second; zero for a touch not seen.
	/// </summary>
	public Vector3 GetTouchVelocity(int touchIndex)
	{
		Vector3 velocity;
		if (touchVelocities.TryGetValue(touchIndex, out velocity))
		{
			return velocity;
		}
		return Vector3.zero;
	}
}
