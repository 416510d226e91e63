/*
 * Swings this object's local z rotation back and forth between two angles along a sine wave, and
 * shows an optional extra object while the swing is held near its top.
 */
using UnityEngine;

public class TutorialFingerScript : MonoBehaviour {
	public float speed = 1f;
	public float minRotation;
	public float maxRotation;
	public float toggleValue = 0.9f;
	
	private float sineTimer = 0f;
	private Vector3 rotationVec = Vector3.zero;
	
	public GameObject toggleOnSinGO;
	
	private void Awake()
	{
		if (this.toggleOnSinGO != null)
		{
			this.toggleOnSinGO.SetActive(false);
		}
	}
	
	
	void Start () {
		// Keeps the starting x and y rotation; only z is driven afterwards.
		rotationVec = this.transform.localEulerAngles;
	}
	
	void Update () {
		float sin = Mathf.Sin(this.sineTimer * this.speed);
		
		// (sin+1)/2 maps the wave to 0..1, and the cap holds the pose there: with toggleValue 0.9
		// the angle stops 90% of the way from min to max while the wave is above that; LerpAngle
		// takes the shorter way round.
		this.rotationVec.z = Mathf.LerpAngle(this.minRotation, this.maxRotation, Mathf.Min((sin + 1)/2, this.toggleValue));
		this.transform.localEulerAngles = this.rotationVec;

		this.sineTimer += Time.deltaTime;
		
		if (this.toggleOnSinGO != null)
		{
			// Visible exactly while the wave is above the cap, that is, while the angle is held.
			this.toggleOnSinGO.SetActive((sin + 1)/2 > this.toggleValue);
		}
	}
	
	public void Reset()
	{
		// Restarting at 0 puts the wave at its midpoint, halfway between min and max when
		// toggleValue is at least 0.5.
		this.sineTimer = 0f;
	}
}
