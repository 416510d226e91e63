using UnityEngine;

/// <summary>
/// Destroys its object destroyTime seconds after ResetDestroyTimer.
/// </summary>
public class AutoDestroyObject : MonoBehaviour {

	public float destroyTime = 1f;

	/// <summary>
	/// Starts the countdown again from the full destroyTime.
	/// </summary>
	public void ResetDestroyTimer() {
		CancelInvoke("DestroyNow");
		Invoke("DestroyNow", destroyTime);
	}

	void DestroyNow() {
		Destroy(gameObject);
	}
}
