/*
 * Scrolls a background layer left at moveAmount times parallaxFactor per second, wrapping it by
 * parallaxWidth so it tiles endlessly.
 */
using UnityEngine;

public class WarScreenParallaxObject : MonoBehaviour 
{
	public GameObject parralaxSide;
	public float parallaxFactor;
	public float parallaxWidth;

	public float moveAmount;

	void Update()
	{
		if(moveAmount != 0)
		{
			Vector3 otherPosition = gameObject.transform.localPosition;
			otherPosition.x -= moveAmount * parallaxFactor * Time.deltaTime;

			// Wraps back by whole widths: with a width of 10, an x of -12 becomes -2.
			while(otherPosition.x <= -parallaxWidth)
			{
				otherPosition.x += parallaxWidth;
			}
			gameObject.transform.localPosition = otherPosition;
		}
	}

	public void ShowSide()
	{
		// Turns on the optional side piece; WarResultsManager calls this on every speed change.
		if(parralaxSide != null)
		{
			parralaxSide.SetActive(true);
		}
	}
}
