/*
 * Drops a chest from its current height to a fixed ground level, swaying as it falls, then opens
 * it with confetti and a sound, activates a random fairy and destroys the chest two seconds later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FairyChest : MonoBehaviour {
	public SpriteRenderer closedSpriteRenderer;
	public SpriteRenderer openedSpriteRenderer;
	public ParticleSystem confettiPS;

	private float dropTime = 1.5f;
	private float destroyTime = 2f;
	private float groundY = 0.26f;

	// Use this for initialization
	void Start () {
		closedSpriteRenderer.enabled = false;
		openedSpriteRenderer.enabled = false;
	}

	public void DropChest(bool facingRight) {
		AudioController.instance.PlaySound(SoundEnum.FairyTap, transform.position, 0.15f);
		StartCoroutine(DropChestAnimation(facingRight));
	}

	//Coroutines
	private IEnumerator DropChestAnimation(bool facingRight) {
		// The speed is chosen so the fall takes dropTime seconds from any height: starting at y =
		// 3.26 gives (3.26 - 0.26) / 1.5 = 2 units per second.
		float dropSpeed = (transform.position.y - groundY) / dropTime;

		// Starting the sway phase at pi makes a right-facing chest tilt to -30 degrees first,
		// while a left-facing one tilts to +30.
		float sinTimer = facingRight ? Mathf.PI : 0f;
		float sinSpeed = 4f;
		float maxAngle = 30f;

		closedSpriteRenderer.enabled = true;

		// If the chest already starts at or below ground, the loop is skipped and it opens at
		// once.
		while (transform.position.y > groundY) {
			transform.position += Time.deltaTime * dropSpeed * Vector3.down;

			sinTimer += sinSpeed * Time.deltaTime;
			transform.rotation = Quaternion.Euler(Mathf.Cos (sinTimer) * maxAngle * Vector3.forward);
			yield return null;
		}
		
		Vector3 finalPos = transform.position;
		// The last frame's step usually overshoots, so the chest is snapped back onto the ground
		// and upright.
		finalPos.y = groundY;
		transform.position = finalPos;
		transform.rotation = Quaternion.identity;

		OpenChest();
	}

	private void OpenChest () {
		closedSpriteRenderer.enabled = false;
		openedSpriteRenderer.enabled = true;
		confettiPS.Emit(30);

		AudioController.instance.PlaySound(SoundEnum.FairyBoxOpen, transform.position, 0.5f);
		FairyController.instance.ActivateRandomFairy ();

		StartCoroutine (RemoveChestSoon());
	}
	
	private IEnumerator RemoveChestSoon() {
		yield return new WaitForSeconds(destroyTime);
		Destroy(gameObject);
	}
}
