using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Shows the fat cat while FairyModel says its bonus is available, and opens its video panel when
/// it is clicked. The fat cat needs video ads, so it stays away while they are turned off, while it
/// is dismissed, and while its double profit is not ready again.
/// </summary>
public class FatCatController : Singleton<FatCatController>
{
	public Button fatCatButton;

	/// <summary>
	/// Seconds between checks of FairyModel's timing.
	/// </summary>
	private const float REFRESH_INTERVAL = 1f;

	void Awake()
	{
		fatCatButton.onClick.AddListener(FatCatClicked);
		fatCatButton.gameObject.SetActive(false);
	}

	void Start()
	{
		InvokeRepeating("RefreshFatCat", 0f, REFRESH_INTERVAL);
	}

	void RefreshFatCat()
	{
		bool show = GameController.isGameLoaded && IsFatCatShowing();
		if (fatCatButton.gameObject.activeSelf != show)
		{
			fatCatButton.gameObject.SetActive(show);
		}
	}

	private bool IsFatCatShowing()
	{
		FairyModel fairyModel = Singleton<FairyModel>.instance;
		// The net worth is checked here first, since FairyModel logs each check in test mode.
		if (Singleton<AchievementModel>.instance.statsMaxNetworth < ServerVarsModel.networthToShowFatCat && !Singleton<GameController>.instance.IsInReview())
		{
			return false;
		}
		return Singleton<GameModel>.instance.optionFairyVideoOn
			&& !fairyModel.IsFatCatDimissed()
			&& Singleton<SkillModel>.instance.GetSkillInfo(SkillID.DoubleProfitVideo).status == SkillStatus.Ready
			&& fairyModel.IsFatCatBonusAvailable();
	}

	public void FatCatClicked()
	{
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
		Singleton<PanelModel>.instance.CreateFatCatVideoPanel();
	}

	/// <summary>
	/// Schedules a notification for when the fat cat comes back (its bonus is available again or
	/// its dismissal is over). Nothing is scheduled when it is already there, or can't come.
	/// </summary>
	public void SetUpFatCatLocalNotification()
	{
		if (Singleton<AchievementModel>.instance.statsMaxNetworth < ServerVarsModel.networthToShowFatCat || !Singleton<GameModel>.instance.optionFairyVideoOn)
		{
			return;
		}

		FairyModel fairyModel = Singleton<FairyModel>.instance;
		DateTime comeBackTime = fairyModel.nextFatCatActivatableTime;
		if (fairyModel.fatCatdismissedReappearTime > comeBackTime)
		{
			comeBackTime = fairyModel.fatCatdismissedReappearTime;
		}

		int waitSeconds = (int)(comeBackTime - DateTime.Now).TotalSeconds;
		if (waitSeconds <= 0)
		{
			return;
		}

		string title = LocalizationModel.GetLocalizedString("NOTIFICATION_FATCAT_TITLE");
		string body = LocalizationModel.GetLocalizedString("NOTIFICATION_FATCAT_BODY");
		Singleton<LocalNotificationController>.instance.SetLocalNotification(waitSeconds, title, body, LocalNotificationController.LocalNotificationType.FatCat);
	}
}
