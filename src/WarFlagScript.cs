/*
 * A country flag carried by a war soldier. SetUpFlag loads the flag sprite for a country code and
 * clears the flying state for reuse. FlyAway reparents the flag to the manager, spins it at a
 * random rate and tweens it to a random point on the left. After the same duration it hands itself
 * back to the manager's pool through RemoveWarFlag.
 */
using UnityEngine;
using System.Collections;

public class WarFlagScript : MonoBehaviour 
{

	public SpriteRenderer flagImage;
	public float minMoveTime;
	public float maxMoveTime;
	public float rotaionMin;
	public float rotaionMax;

	/// <summary>
	/// Radius, in the new parent's local units, of the point the flag flies to.
	/// </summary>
	private float distanceMultiplier = 5f;
	private float moveAmount;
	private float rotationAmount;
	private float currentRotation;
	private Vector3 moveVector;
	private bool isFlying;
	private WarResultsManager warManager;


	public void SetUpFlag(string countryCode, WarResultsManager newManager)
	{
		isFlying = false;
		warManager = newManager;
		GHTool.ChangeSprite(flagImage, "Images/Flag/CountryFlag_"+countryCode);
	}

	public void Update()
	{
		if(isFlying)
		{
			// The spin builds up only while flying, at rotationAmount degrees per second about z.
			currentRotation += rotationAmount * Time.deltaTime;
			gameObject.transform.localRotation = Quaternion.Euler(0f,0f,currentRotation);
		}
	}
	public void FlyAway()
	{
		rotationAmount = UnityEngine.Random.Range(rotaionMin, rotaionMax);
		isFlying = true;
		if(warManager != null)
		{
			// Reparented before the target is picked, so the target below is in the manager's
			// local space.
			transform.parent = warManager.gameObject.transform;
		}

		float destroyTime = UnityEngine.Random.Range(minMoveTime, maxMoveTime);

		Vector2 randomUnitVect = UnityEngine.Random.insideUnitCircle.normalized;
		// Forcing x to be zero or less sends the flag left or straight up or down: a unit vector
		// (0.6, 0.8) becomes (-0.6, 0.8), then (-3, 4) after scaling.
		randomUnitVect.x = -Mathf.Abs(randomUnitVect.x);
		randomUnitVect *= distanceMultiplier;

		LeanTween.moveLocal(gameObject,new Vector3(randomUnitVect.x,randomUnitVect.y,gameObject.transform.localPosition.z),destroyTime);
		// The wait matches the tween time, so the flag returns to the pool just as its move ends.
		StartCoroutine(DestroyFlag(destroyTime));
	}

	IEnumerator DestroyFlag(float destroyTime)
	{
		yield return new WaitForSeconds(destroyTime);

		if(warManager != null)
		{
			warManager.RemoveWarFlag(this);
		}
	}


}
