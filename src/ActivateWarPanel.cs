using System.Collections.Generic;

/// <summary>
/// Tells that the war has ended. Its only way out is the yes button, which plays the war scene;
/// the scene ends in the war results panel.
/// </summary>
public class ActivateWarPanel : PanelScript
{
	private Dictionary<string, object> serverData;

	public void InitData(Dictionary<string, object> iServerData)
	{
		serverData = iServerData;
		SetTitle("WAR_END_TITLE");
		SetDescription("ACTIVATE_WAR_DESCRIPTION");
		SetYesButtonText("OKAY");
		HideNoButton();
		ShowSmallCloseButton(false);
		bigCloseButtonNeedToDestroyPanel = false;
	}

	protected override void YesButtonHandler()
	{
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
		Singleton<CountryModel>.instance.StartWarCollection(serverData);
		base.YesButtonHandler();
	}
}
