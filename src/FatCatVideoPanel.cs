/// <summary>
/// Offers the fat cat's bonus for watching a video. Yes plays the video and starts the bonus once
/// it has been watched; no dismisses the fat cat until it comes back.
/// </summary>
public class FatCatVideoPanel : PanelScript
{
	public void InitializeFatCatVideoPanel()
	{
		SetTitle("FATCAT_TITLE");
		SetDescription("FATCAT_DESCRIPTION");
		SetYesButtonText("WATCH_VIDEO");
		SetNoButtonText("NO");
	}

	protected override void OnDestroy()
	{
		AdsModel.instance.VideoWatchedDelegate -= VideoWatchedHandler;
		base.OnDestroy();
	}

	protected override void YesButtonHandler()
	{
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
		// Hidden while the video plays, so it can't be started twice.
		yesButton.gameObject.SetActive(false);
		AdsModel.instance.VideoWatchedDelegate += VideoWatchedHandler;
		AdsModel.instance.ShowFairyVideo();
	}

	protected override void NoButtonHandler()
	{
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
		FairyModel.instance.DismissFatCatBonus();
		base.NoButtonHandler();
	}

	private void VideoWatchedHandler()
	{
		AdsModel.instance.VideoWatchedDelegate -= VideoWatchedHandler;
		FairyModel.instance.StartFatCatBonus();
		DestroyPanel();
	}
}
