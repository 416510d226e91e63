/// <summary>
/// Offers a fairy bonus for watching a video. Yes starts the video through FairyController, which
/// turns this into a collect panel once the video is over; yes then grants the bonus.
/// </summary>
public class FairyVideoPanel : PanelScript
{
	private FairyBonusInfo fairyBonusInfo;
	private bool readyToCollect;

	public void InitializeFairyVideoPanel(FairyBonusInfo iFairyBonusInfo)
	{
		fairyBonusInfo = iFairyBonusInfo;
		SetTitle("FAIRY_VIDEO_TITLE");
		SetDescription(GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("FAIRY_VIDEO_" + iFairyBonusInfo.fairyBonusID), "[XXX]", ((int)iFairyBonusInfo.magnitude).ToString()));
		SetYesButtonText("WATCH_VIDEO");
		SetNoButtonText("NO");
	}

	/// <summary>
	/// The bonus is then already earned, so collecting is the only way out.
	/// </summary>
	public void ChangeToCollectPanel()
	{
		readyToCollect = true;
		yesButton.gameObject.SetActive(true);
		SetYesButtonText("COLLECT");
		HideNoButton();
		ShowSmallCloseButton(false);
		bigCloseButtonNeedToDestroyPanel = false;
	}

	protected override void YesButtonHandler()
	{
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
		if (readyToCollect)
		{
			FairyController.instance.RewardVideoBonus(fairyBonusInfo);
			base.YesButtonHandler();
		}
		else
		{
			// Hidden while the video plays, so it can't be started twice.
			yesButton.gameObject.SetActive(false);
			FairyController.instance.WatchVideo(fairyBonusInfo, this);
		}
	}
}
