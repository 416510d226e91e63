using UnityEngine;
using System.Collections;

/// <summary>
/// One diamond pickup: bursts out from where it was spawned, flies to the diamond counter, adds
/// its amount there and is gone.
/// </summary>
public class FlyingDiamond : MonoBehaviour {

	public float burstDistance = 1.5f;
	public float flyTime = 0.8f;

	private int amount;

	public void Init(int iAmount, Vector3 iTargetPosition) {
		amount = iAmount;
		StartCoroutine(Fly(iTargetPosition));
	}

	/// <summary>
	/// A curve through a random point near the start, so the pickups of one reward fan out before
	/// they meet at the counter.
	/// </summary>
	IEnumerator Fly(Vector3 targetPosition) {
		Vector3 startPosition = transform.position;
		Vector3 burstPosition = startPosition + (Vector3)(Random.insideUnitCircle * burstDistance);
		float time = 0f;
		while (time < flyTime) {
			float t = time / flyTime;
			Vector3 a = Vector3.Lerp(startPosition, burstPosition, t);
			Vector3 b = Vector3.Lerp(burstPosition, targetPosition, t);
			transform.position = Vector3.Lerp(a, b, t);
			time += Time.deltaTime;
			yield return null;
		}
		transform.position = targetPosition;

		DiamondDisplay.IncrementDiamondCount(amount);
		DiamondDisplay.PulsateIcon();
		Destroy(gameObject);
	}
}
