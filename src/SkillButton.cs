/*
 * Drives one on-screen skill button: a circular active or cooldown ring, an mm:ss countdown, a
 * level label and click-to-activate. After the game loads, it binds to the SkillModel entry for
 * skillID and hides its children while the skill level is 0 or below. It shows them again when the
 * level reaches 1. Status and level events from SkillModel recolor and resync it, while a status
 * event for fairySkillID grays the sprite and blocks clicks while that fairy skill is active.
 * Update counts the timer down locally and re-reads the model's timers at most once per syncTime
 * seconds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

//==========================================
// SKILL BUTTON SCRIPT
//==========================================
public class SkillButton : MonoBehaviour 
{
	//
	// Fields
	//
	public SkillID skillID;
	/// <summary>
	/// SkillID.none means the button is not tied to any fairy skill.
	/// </summary>
	public SkillID fairySkillID;

	public Text timerText;
	public Text levelText;
	public Button skillButton;
	public Image skillSprite;

	public Image baseColorBG;
	public Image baseColor1;
	public Image baseColor2;
	public Image fillColor1;
	public Image fillColor2;

	//
	// Variables
	//
	private SkillInfo skillInfo;
	private float timer;
	private float totalDuration;
	private float nextSyncTime;
	/// <summary>
	/// Seconds between full resyncs of timer and countdown text with the model; between resyncs
	/// only the ring moves.
	/// </summary>
	private float syncTime = 1.0f; // time constraint between sync

	private bool isFairySkillActive;

	// skill color
	private Color COLOR_BASE_ACTIVE = new Color (1f, 0.675f, 0.045f);
	private Color COLOR_BASE_INACTIVE = new Color (0.17f, 0.17f, 0.17f);
	private Color COLOR_FILL_ACTIVE = new Color (0.17f, 0.17f, 0.17f);
	private Color COLOR_FILL_INACTIVE = Color.white;

	//
	// Unity
	//
	void Awake()
	{
		GameController.instance.GameLoadedDelegate += GameLoadedHandler;
		SkillModel.instance.skillStatusChangedDelegate += SkillStatusChangedHandler;
		SkillModel.instance.skillLevelChangedDelegate += SkillLevelChangedHandler;
		skillButton.onClick.AddListener (OnClick);
	}
	void OnDestroy()
	{
		GameController.instance.GameLoadedDelegate -= GameLoadedHandler;
		SkillModel.instance.skillStatusChangedDelegate -= SkillStatusChangedHandler;
		SkillModel.instance.skillLevelChangedDelegate -= SkillLevelChangedHandler;
	}
	void Update ()
	{
		// The text changes only in SyncTimer, so the countdown label updates about once per second
		// while the ring updates every frame.
		if (timer > 0f)
		{
			timer -= Time.deltaTime;
			if (timer < 0f) { timer = 0f; }
			if (nextSyncTime < Time.time) {
				nextSyncTime = Time.time + syncTime;
				SyncTimer ();
			} else {
				UpdateTimer ();
			}
		}
	}
	//
	// Delegate Handlers
	//
	void GameLoadedHandler(bool isNewGame, bool isNewWorld)
	{
		skillInfo = SkillModel.instance.GetSkillInfo (skillID);

		// Only the children are hidden and the component disabled. The button's own object stays
		// active, so the handlers subscribed in Awake still run and SkillLevelChangedHandler can
		// show it again.
		if (skillInfo.level <= 0) {
			// inactive skillbutton, hide game object
			base.enabled = false;
			foreach (Transform child in base.GetComponentsInChildren<Transform>(true)) {
				if (child != base.transform) {
					child.gameObject.SetActive (false);
				}
			}
		} else {
			SetTimerColor(); // always do this before timer sync
			SyncTimer();
			if (skillInfo.level <= 1) {
				levelText.text = string.Empty;
			} else {
				levelText.text = skillInfo.level.ToString ();
			}
		}
	}
	void SkillStatusChangedHandler(SkillID skillID, SkillStatus skillStatus)
	{
		if (skillID == this.skillID) {
			SetTimerColor(); // always do this before timer sync
			SyncTimer();
		} else if (fairySkillID != SkillID.none && skillID == fairySkillID) {
			// turn skill sprite gray when fairy is active, since it will block other skill activation
			isFairySkillActive = skillStatus == SkillStatus.Active ? true : false;
			SetTimerColor();
		}
	}
	void SkillLevelChangedHandler(SkillID skillID, int newLevel)
	{
		// Compares against the SkillInfo fetched in GameLoadedHandler, and the label below reads
		// that object's level.
		if (skillID == skillInfo.ID) {

			if (newLevel == 1) {
				// activation a new skill
				base.enabled = true;
				foreach (Transform child in base.GetComponentsInChildren<Transform>(true)) {
					if (child != base.transform) {
						child.gameObject.SetActive (true);
					}
				}
			}

			// Level 1 shows no number, while level 3, for example, shows "3".
			if (skillInfo.level <= 1) {
				levelText.text = string.Empty;
			} else {
				levelText.text = skillInfo.level.ToString ();
			}
		}
	}
	void OnClick()
	{
		if (isFairySkillActive) {
			// skill that fairy use can not be activated
			return;
		}
		if (skillInfo.status == SkillStatus.Ready) {
			AudioController.instance.PlaySound (SoundEnum.ButtonClick);
			// When the tutorial check returns true, this click does not activate the skill.
			if (!TutorialController.instance.CheckToShowSkillTutorial (this.skillID)) {
				SkillModel.instance.ActivateSkill (skillID);
			}
		} else if (skillInfo.status == SkillStatus.OnCooldown) {
		}
	}
	void UpdateTimer()
	{
		// Fraction of the period already elapsed. For example, 30 s left of a 120 s cooldown gives
		// 0.75 and a 270 degree turn of the fill image. With no duration it is 1, a full ring.
		float normalizedTime = (totalDuration > 0f) ? 1f - (timer / totalDuration) : 1f;
		fillColor1.transform.localRotation = Quaternion.Euler (Vector3.back * Mathf.Lerp (0f, 360f, normalizedTime));

		if (normalizedTime >= 0.5f) {
			// this fill amount means timer is passed half way and need to switch to the next triggered state
			if (!baseColorBG.enabled) { baseColorBG.enabled = true; }
			if (baseColor1.enabled) { baseColor1.enabled = false; }
			if (!fillColor2.enabled) { fillColor2.enabled = true; }
		} else {
			if (baseColorBG.enabled) { baseColorBG.enabled = false; }
			if (!baseColor1.enabled) { baseColor1.enabled = true; }
			if (fillColor2.enabled) { fillColor2.enabled = false; }
		}
	}
	//
	// Methods
	//
	void SyncTimer()
	{
		// A null skillInfo is treated as Locked, so timer and duration both become 0.
		SkillStatus skillStatus = skillInfo != null ? skillInfo.status : SkillStatus.Locked;
		if (skillStatus == SkillStatus.Active)
		{
			timer = skillInfo.activeTimer;
			totalDuration = skillInfo.duration;
		}
		else if (skillStatus == SkillStatus.OnCooldown)
		{
			timer = skillInfo.cooldownTimer;
			totalDuration = skillInfo.cooldown;
		}
		else
		{
			timer = 0f;
			totalDuration = 0f;
		}

		// Minutes come from TotalMinutes, so durations over an hour do not wrap; for example, 3725
		// s shows "62:05".
		TimeSpan ts = TimeSpan.FromSeconds (timer);
		timerText.text = string.Format ("{0:00}:{1:00}", ((int)ts.TotalMinutes), ts.Seconds);
		UpdateTimer ();
	}
	void SetTimerColor()
	{
		SkillStatus skillStatus = skillInfo != null ? skillInfo.status : SkillStatus.Locked;
		if (skillStatus == SkillStatus.Active) {
			SetSpriteColor (Color.white);
			SetBaseColor (COLOR_BASE_ACTIVE);
			SetFillingColor (COLOR_FILL_ACTIVE);
			SetTimerTextActive (true);
			SetLevelTextColor (Color.white);
		} else if (skillStatus == SkillStatus.OnCooldown) {
			SetSpriteColor (Color.gray);
			SetBaseColor (COLOR_BASE_INACTIVE);
			SetFillingColor (COLOR_FILL_INACTIVE);
			SetTimerTextActive (true);
			SetLevelTextColor (Color.gray);
		} else if (skillStatus == SkillStatus.Ready){
			SetSpriteColor (Color.white);
			SetBaseColor (Color.white);
			SetFillingColor (Color.white);
			SetTimerTextActive (false);
			SetLevelTextColor (Color.white);
		} else if (skillStatus == SkillStatus.Locked) {
			SetSpriteColor (Color.gray);
			SetBaseColor (Color.gray);
			SetFillingColor (Color.gray);
			SetTimerTextActive (false);
			SetLevelTextColor (Color.clear);
		}

		// Applied last so the fairy gray overrides whatever sprite color the status chose.
		if (isFairySkillActive) {
			SetSpriteColor (Color.gray);
		}
	}
	void SetTimerTextActive(bool enabled) { timerText.enabled = enabled; }
	void SetLevelTextColor(Color color) { levelText.color = color; }
	void SetSpriteColor(Color color) { skillSprite.color = color; }
	void SetBaseColor (Color color) {
		baseColorBG.color = color;
		baseColor1.color = color;
		baseColor2.color = color;
	}
	void SetFillingColor (Color color) {
		fillColor1.color = color;
		fillColor2.color = color;
	}
}
