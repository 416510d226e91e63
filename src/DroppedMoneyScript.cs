/*
 * A pooled money pickup whose state tracks whether it is an ordinary drop, one of two critical
 * drops, collected, or back in the pool. Spawn resets it to an ordinary drop with a random looping
 * sprite; SetCritical and SetTapCritical swap in bag or tap sprites that play a drop animation
 * followed by a landing animation. Collect hides every sprite, slows the body with heavy drag and
 * returns it to the pool one frame later. Falling below a fixed height also returns it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DroppedMoneyScript : Recyclable {
	public enum State {
		Recycled,
		Spawned,
		SpawnedCritical,
		SpawnedCriticalTap,
		Collected,
	}

	public LWFSprite	moneySprite;
	public LWFSprite	bagSprite;
	public LWFSprite	bagMoneySprite;
	public LWFSprite	tapCritMoney;

	public SphereCollider	sphereCollider;
	
	public State		   	state {get; private set;}
	public bool				tappedCritical {get; private set;}

	private Rigidbody _rigidbody;
	
	void Start() {
		tappedCritical = false;

		// One handler serves all four sprites, so it tells them apart by animation name and which
		// sprite object is active.
		moneySprite.animationCompleteDelegate  += AnimationCompleteHandler;
		bagSprite.animationCompleteDelegate += AnimationCompleteHandler;
		bagMoneySprite.animationCompleteDelegate += AnimationCompleteHandler;
		tapCritMoney.animationCompleteDelegate += AnimationCompleteHandler;

		MoneyStateController.instance.allMoneyColorChangedDelegate += OnColourChangeHandler;
	}
	
	void OnDestroy() {
		moneySprite.animationCompleteDelegate  -= AnimationCompleteHandler;
		bagSprite.animationCompleteDelegate -= AnimationCompleteHandler;
		bagMoneySprite.animationCompleteDelegate -= AnimationCompleteHandler;
		tapCritMoney.animationCompleteDelegate -= AnimationCompleteHandler;

		MoneyStateController.instance.allMoneyColorChangedDelegate -= OnColourChangeHandler;
	}

	private Rigidbody GetRigidBody() {
		if (_rigidbody == null) {
			_rigidbody = GetComponent<Rigidbody>();
		}
		
		return _rigidbody;
	}
	
	void Update() {
		// Drops that fall out of the scene below y = -3 go straight back to the pool.
		if (transform.position.y < -3) {
			Recycle();
		}
	}

	void OnCollisionEnter(Collision collision) {
		if (collision.collider.gameObject.layer == 10) {
			moneySprite.Stop();
		}
	}

	public void Collect() {
		// Only uncollected drops can be collected, so repeated calls on the same drop do nothing.
		if (state != State.Spawned && state != State.SpawnedCritical && state != State.SpawnedCriticalTap) {
			return;
		}

		moneySprite.gameObject.SetActive(false);
		bagSprite.gameObject.SetActive(false);
		bagMoneySprite.gameObject.SetActive(false);
		tapCritMoney.gameObject.SetActive(false);
		
		// The heavy drag nearly stops the body during the frame before it is recycled.
		GetRigidBody().drag = 200f;
		state = State.Collected;
		transform.localScale = Vector3.one;
		// Waiting one frame lets anything still handling this drop during the current frame finish
		// before it returns to the pool.
		StartCoroutine("RecycleSoon");
	}
	
	private IEnumerator RecycleSoon() {
		yield return null;
		Recycle();
	}
	
	public override void Recycle() {
		state = State.Recycled;
		base.Recycle();
	}
	
	public override void Spawn() {
		state = State.Spawned;
		// A reused drop starts clean: ordinary state with only the plain money sprite visible.
		tappedCritical = false;

		moneySprite.gameObject.SetActive(true);
		bagSprite.gameObject.SetActive(false);
		bagMoneySprite.gameObject.SetActive(false);
		tapCritMoney.gameObject.SetActive(false);

		OnColourChangeHandler(MoneyStateController.instance.CurrentColor);
		GetRigidBody().drag = 20f;
		// Random.Range with integers excludes the upper bound, so one of Money01 to Money05 is
		// chosen.
		moneySprite.PlayAnimation("Money0" + Random.Range (1, 6), LWFAnimationClipType.Loop);
		base.Spawn();
	}

	public void SetCritical(double moneyAmount) {
		state = State.SpawnedCritical;
		bagSprite.gameObject.SetActive(true);
		bagMoneySprite.gameObject.SetActive(true);
		bagSprite.PlayAnimation("CriticalDrop", LWFAnimationClipType.PlayOnce);
		bagMoneySprite.PlayAnimation("CriticalDrop", LWFAnimationClipType.PlayOnce);
		AudioController.instance.PlaySound(SoundEnum.MoneyBagDrop);
		tapCritMoney.gameObject.SetActive(false);
		moneySprite.gameObject.SetActive(false);
	}

	public void SetTapCritical(double moneyAmount) {
		state = State.SpawnedCriticalTap;
		tapCritMoney.gameObject.SetActive(true);
		tapCritMoney.PlayAnimation("CriticalDrop", LWFAnimationClipType.PlayOnce);
		moneySprite.gameObject.SetActive(false);
		bagSprite.gameObject.SetActive(false);
		bagMoneySprite.gameObject.SetActive(false);
	}

	public void Whoosh() {
		moneySprite.PlayAnimation("MoneySwipe", LWFAnimationClipType.PlayOnce);
	}

	public bool IsCritical() {
		// Both kinds of critical drop count, whether a bag or a tap critical.
		return state == State.SpawnedCritical || state == State.SpawnedCriticalTap;
	}

	private void AnimationCompleteHandler(string animationName) {
		if (animationName.Equals("MoneySwipe")) {
			// After a swipe the drop goes back to the first looping money animation, whichever
			// variant it started with.
			moneySprite.PlayAnimation("Money01", LWFAnimationClipType.Loop);
		}
		if (animationName.Equals("CriticalDrop")) {
			// The active sprite decides which landing animation follows a critical drop: bag
			// sprites if shown, otherwise the tap sprite.
			if (bagSprite.gameObject.activeInHierarchy) {
				bagSprite.PlayAnimation("CriticalLand", LWFAnimationClipType.PlayOnce);
				bagMoneySprite.PlayAnimation("CriticalLand", LWFAnimationClipType.PlayOnce);
			} else if (tapCritMoney.gameObject.activeInHierarchy) {
				tapCritMoney.PlayAnimation("CriticalLand", LWFAnimationClipType.PlayOnce);
			}
		}
	}

	private void OnColourChangeHandler(MoneyColor newColor) {
	}
}
