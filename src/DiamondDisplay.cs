/*
 * Shows the player's diamond count on a panel that slides in and out, with the number counting up
 * or down to its new value. Each Show call adds one hold on the panel and a timed Show releases it
 * later through an Invoke, so the panel slides out only when no holds remain or a forced hide
 * clears them. Count changes set a target that Update moves the text toward over 0.2 seconds, then
 * Update switches itself off. Flying diamond clones split an amount and travel to the icon
 * position captured in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiamondDisplay : Singleton<DiamondDisplay> {
	public Image diamondSprite;
	public Text diamondText;
	public GameObject flyingDiamondPrefab;
	public Button closeButton;

	/// <summary>
	/// Number of outstanding Show holds: the panel moves in when this leaves zero and moves out
	/// when it returns to zero.
	/// </summary>
	private int counter = 0;
	private int targetCount = 0;
	private int currentCount = 0;
	private int lastCount = 0;
	private float lastUpdateTime = 0f;

	private static Vector3 diamondIconInPos;

	// Use this for initialization
	void Awake () {
		GameController.instance.GameLoadedDelegate += GameLoadedHandler;
		closeButton.onClick.AddListener(OnCloseButtonPressed);
	}
	
	void Start () {
		GHTool.MoveIn(gameObject, false);
		// The icon position is read while the panel is moved in, then offset one unit along
		// negative z, so flying diamonds head for where the icon sits when the panel is visible.
		diamondIconInPos = diamondSprite.transform.position + Vector3.back;
		GHTool.MoveOut(gameObject, false, false);
		// Update stays off until an animated count change turns it on.
		enabled = false;
	}

	void OnDestroy() {
		GameController.instance.GameLoadedDelegate -= GameLoadedHandler;
	}
	
	private void GameLoadedHandler(bool isNewGame, bool isNewWorld) {
		SetDiamondCount(IAPModel.instance.diamonds, false);
		Show(3f);
	}

	// Update is called once per frame
	void Update () {
		// Mathf.Lerp clamps its fraction to 0..1, so the count lands on the target 0.2 seconds
		// after the change: from 10 to 20, at 0.1 seconds the fraction is 0.5 and 15 is shown.
		currentCount = (int)Mathf.Lerp(lastCount, targetCount, (Time.time - lastUpdateTime) / 0.2f);
		diamondText.text = currentCount.ToString();

		if (currentCount == targetCount) {
			instance.enabled = false;
		}
	}

	private void OnCloseButtonPressed() {
		Hide(true);
	}

	public static void Show(float duration = 0) {
		instance.IncrementCounter();

		if (duration > 0f) {
			// Each timed Show schedules its own release, so overlapping calls each keep the panel
			// up for their full duration.
			instance.Invoke("DecrementCounter", duration);
		}
	}

	public static void Hide(bool forceHide = false) {
		if (forceHide) {
			// A forced hide drops every outstanding hold and cancels their delayed releases, so none
			// can release a later hold.
			instance.CancelInvoke("DecrementCounter");
			instance.counter = 0;
			GHTool.MoveOut(instance.gameObject, true, false);
		}
		else {
			instance.DecrementCounter();
		}
	}

	private void IncrementCounter() {
		if (counter == 0) {
			GHTool.MoveIn(gameObject);
		}
		counter++;
	}

	private void DecrementCounter() {
		if (counter > 0) {
			counter--;
		}

		if (counter <= 0) {
			GHTool.MoveOut(gameObject);
		}
	}

	public static void SetDiamondCount(int newAmount, bool useAnimation = true) {
		instance.targetCount = newAmount;
		instance.lastUpdateTime = Time.time;

		if (useAnimation) {
			// Starting from the displayed value lets a change that arrives mid-animation carry on
			// from the number on screen rather than jumping.
			instance.lastCount = instance.currentCount;
			instance.enabled = true;
		}
		else {
			instance.currentCount = newAmount;
			instance.lastCount = newAmount;
			instance.diamondText.text = instance.targetCount.ToString();
		}

		Show(2f);
	}

	public static void IncrementDiamondCount(int value, bool useAnimation = true) {
		AudioController.instance.PlaySound(SoundEnum.DiamondSound);
		// Adds to the target rather than the displayed value, so several quick increments all
		// count even while an animation is still running.
		instance.targetCount += value;
		instance.lastUpdateTime = Time.time;
		
		if (useAnimation) {
			instance.lastCount = instance.currentCount;
			instance.enabled = true;
		}
		else {
			instance.currentCount = instance.targetCount;
			instance.lastCount = instance.targetCount;
			instance.diamondText.text = instance.targetCount.ToString();
		}
		
		Show(2f);
	}

	public static void ShowFlyingDiamonds(int diamondAmount) {
		ShowFlyingDiamonds(diamondAmount, Vector3.zero);
	}

	public static void ShowFlyingDiamonds(int diamondAmount, Vector3 _spawnPosition) {

        Vector3 spawnPosition = _spawnPosition;
		// A zero position stands for "none given", so a spawn exactly at the origin is replaced by
		// (0, 100, 0).
		if (spawnPosition == Vector3.zero) {
			spawnPosition = new Vector3(0f, 100f, 0f);
		}

		// This return also keeps the division below from ever running with zero clones.
		if (diamondAmount <= 0) {
			return;
		}


		int maxClones = 20;
		int numClones = diamondAmount > maxClones ? maxClones : diamondAmount;
		int cloneAmount = diamondAmount / numClones;

		Vector3 spawnPos = spawnPosition;
        spawnPos.z = diamondIconInPos.z;

		for (int i = 0; i < numClones; i++) {
			// Every clone but the last carries the rounded-down share and the last takes the
			// remainder: 47 diamonds gives 20 clones, 19 carrying 2 each and the last carrying 9.
			int amount = i < numClones - 1 ? cloneAmount : diamondAmount;
			diamondAmount -= amount;

			GameObject go = Instantiate(instance.flyingDiamondPrefab, spawnPos, Quaternion.identity) as GameObject;
			go.GetComponent<FlyingDiamond>().Init(amount, diamondIconInPos);
		}

		Show(2f);
	}

	public static void PulsateIcon() {
		// Stopping the running tween first keeps rapid pulses from stacking scales on top of each
		// other.
		GHTool.StopTween(instance.diamondSprite.gameObject);
		GHTool.ScaleTo(instance.diamondSprite.gameObject, Vector3.one * 1.3f, 0.1f, 0f, LeanTweenType.easeOutExpo, delegate {
			GHTool.ScaleTo(instance.diamondSprite.gameObject, Vector3.one, 0.2f);
		});
	}
}
