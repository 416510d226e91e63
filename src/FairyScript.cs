using UnityEngine;
using System.Collections;

/// <summary>
/// A fairy flying across the top of the screen. A tap on it drops a chest that opens into a random
/// bonus; untapped, it leaves at the other side.
/// </summary>
public class FairyScript : TouchableObject
{
	public GameObject chestPrefab;
	public float flyTime = 8f;
	public float lowestY = 5f;

	private bool facingRight;
	private bool tapped;

	public void MoveInFairy()
	{
		StartCoroutine(Fly());
	}

	/// <summary>
	/// From its start above one top corner the fairy dips to lowestY halfway across and rises out
	/// above the other corner.
	/// </summary>
	IEnumerator Fly()
	{
		Vector3 startPosition = transform.position;
		Vector3 endPosition = new Vector3(-startPosition.x, startPosition.y, startPosition.z);
		facingRight = endPosition.x > startPosition.x;
		float time = 0f;
		while (time < flyTime)
		{
			float t = time / flyTime;
			Vector3 position = Vector3.Lerp(startPosition, endPosition, t);
			position.y = Mathf.Lerp(startPosition.y, lowestY, Mathf.Sin(Mathf.PI * t));
			transform.position = position;
			time += Time.deltaTime;
			yield return null;
		}
		Destroy(gameObject);
	}

	public override void TouchAction(int touchIndex, TouchType touchType, Vector3 position)
	{
		if (touchType == TouchType.Ended && !tapped)
		{
			tapped = true;
			DropChest();
		}
		base.TouchAction(touchIndex, touchType, position);
	}

	void DropChest()
	{
		GameObject chest = Instantiate(chestPrefab, transform.position, Quaternion.identity) as GameObject;
		chest.GetComponent<FairyChest>().DropChest(facingRight);
		FairyController.instance.AddChestToFairyController(chest);
		Singleton<AchievementModel>.instance.IncrementFairyClicked();
		Destroy(gameObject);
	}
}
