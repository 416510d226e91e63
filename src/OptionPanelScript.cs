/*
 * Runs the options panel. Awake wires each button's click handler and fills the version label
 * once. InitOptionPanel, which PanelModel.CreateOptionPanel calls after building the panel, copies
 * the current GameModel settings into the labels and off icons. Volume and music are stored as
 * integers that each click advances by one, wrapping at the count of SoundLevel names.
 * GetVolumeString turns a level into a localized upper-case word. Notification and fairy video are
 * toggled booleans, and the Fat Cat button can switch fairy video on through FairyButtonClicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class OptionPanelScript : PanelScript
{
  public Button volumeButton;
  public Button musicButton;
  public Button notificationButton;
  public Button helpButton;
  public Button rateGameButton;

  public Button fairyButton;
	public Button fatCatButton;

  /// <summary>
  /// Each off image is shown only while the matching level is 0.
  /// </summary>
  public Image volumeOffImage;
  public Image musicOffImage;

  public Text volumeText;
  public Text volumeOnOffText;

  public Text musicText;
  public Text musicOnOffText;

  public Text notificationText;
  public Text notificationOnOffText;

  public Text rateGameText;

  public Text fairyText;
  public Text fairyOnOffText;

	public Text fatCatText;

  public Text versionText;

  override protected void Awake()
  {
    // PanelScript's own Awake runs before these listeners are added. Listeners are attached only
    // here, so calling InitOptionPanel again adds no duplicates.
    base.Awake();

    volumeButton.onClick.AddListener(VolumeButtonClicked);
    musicButton.onClick.AddListener(MusicButtonClicked);
    notificationButton.onClick.AddListener(NotificationButtonClicked);
    // The help button needs no handler method; it just asks the PanelModel singleton for a new
    // help panel.
    helpButton.onClick.AddListener(delegate()
    {
      Singleton<PanelModel>.instance.CreateHelpPanel();
    });
    rateGameButton.onClick.AddListener(RateGameButtonClicked);
    fairyButton.onClick.AddListener(FairyButtonClicked);
		fatCatButton.onClick.AddListener(FatCatButtonClicked);

    // The version label is filled only here, so a later change in connection state or support code
    // shows only on a newly created panel.
    SetVersionText();
  }

  public void InitOptionPanel()
  {
    // Set localized text.
    volumeText.text = LocalizationModel.GetLocalizedString("SOUND") + ": ";
    musicText.text = LocalizationModel.GetLocalizedString("MUSIC") + ": ";
    notificationText.text = LocalizationModel.GetLocalizedString("NOTIFICATION") + ": ";
    rateGameText.text = LocalizationModel.GetLocalizedString("RATE_GAME");
    fairyText.text = LocalizationModel.GetLocalizedString("FAIRY_VIDEO_ADS") + ": ";
		fatCatText.text = LocalizationModel.GetLocalizedString("FATCAT_COME_BACK");

    // The stored value is reduced modulo the SoundLevel name count, so an out-of-range saved value
    // still lands on a level; if SoundLevel had four names, a stored 5 would show as 1, LOW.
    int optionVolume = Singleton<GameModel>.instance.optionVolume % System.Enum.GetNames(typeof(SoundLevel)).Length;

    if (optionVolume == 0)
    {
      volumeOffImage.gameObject.SetActive(true);
    }
    else
    {
      volumeOffImage.gameObject.SetActive(false);
    }

    volumeOnOffText.text = GetVolumeString(optionVolume);

    int optionMusic = Singleton<GameModel>.instance.optionMusic % System.Enum.GetNames(typeof(SoundLevel)).Length;

    if (optionMusic == 0)
    {
      musicOffImage.gameObject.SetActive(true);
    }
    else
    {
      musicOffImage.gameObject.SetActive(false);
    }

    musicOnOffText.text = GetVolumeString(optionMusic);

    if (Singleton<GameModel>.instance.optionNotification == true)
    {
      notificationOnOffText.text = LocalizationModel.GetLocalizedString("ON");
    }
    else
    {
      notificationOnOffText.text = LocalizationModel.GetLocalizedString("OFF");
    }

    if (Singleton<GameModel>.instance.optionFairyVideoOn == true)
    {
      fairyOnOffText.text = LocalizationModel.GetLocalizedString("ON");
    }
    else
    {
      fairyOnOffText.text = LocalizationModel.GetLocalizedString("OFF");
    }
      
		// The Fat Cat button is dimmed to half alpha in three cases: Fat Cat is not dismissed
		// while fairy video is on, the best net worth is below the server threshold, or the Fat
		// Cat bonus is not available.
		if ( ( !Singleton<FairyModel>.instance.IsFatCatDimissed() &&
		      Singleton<GameModel>.instance.optionFairyVideoOn ) ||
		    ( Singleton<AchievementModel>.instance.statsMaxNetworth < ServerVarsModel.networthToShowFatCat ||
		      !Singleton<FairyModel>.instance.IsFatCatBonusAvailable() ) )
		{
			fatCatButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f); // Dim the Fat Cat button
		}
  }

  private void VolumeButtonClicked()
  {
    // Advances one step and wraps, so with N level names a stored N-1 becomes 0 and the off icon
    // appears. The new level is saved before the UI is updated, and the click sound plays last.
    int optionVolume = (Singleton<GameModel>.instance.optionVolume + 1) % System.Enum.GetNames(typeof(SoundLevel)).Length;
    Singleton<GameModel>.instance.SetOptionsVolume(optionVolume);

    if (optionVolume == 0)
    {
      volumeOffImage.gameObject.SetActive(true);
    }
    else
    {
      volumeOffImage.gameObject.SetActive(false);
    }

    volumeOnOffText.text = GetVolumeString(optionVolume);
    AudioController.instance.PlayUISound(SoundEnum.ButtonClick, 1.0f);
  }

  private void MusicButtonClicked()
  {
    // Same wrap-around cycle as volume, applied to the music level and its own icon and label.
    int optionMusic = (Singleton<GameModel>.instance.optionMusic + 1) % System.Enum.GetNames(typeof(SoundLevel)).Length;
    Singleton<GameModel>.instance.SetOptionsMusic(optionMusic);

    if (optionMusic == 0)
    {
      musicOffImage.gameObject.SetActive(true);
    }
    else
    {
      musicOffImage.gameObject.SetActive(false);
    }

    musicOnOffText.text = GetVolumeString(optionMusic);
    AudioController.instance.PlayUISound(SoundEnum.ButtonClick, 1.0f);
  }

  /// <summary>
  /// Maps 0, 1 and 2 to OFF, LOW and MEDIUM; every other value reads HIGH.
  /// </summary>
  private string GetVolumeString(int volume)
  {
    string result = string.Empty;
    if (volume == 0)
    {
      result = LocalizationModel.GetLocalizedString("OFF").ToUpper();
    }
    else if (volume == 1)
    {
      result = LocalizationModel.GetLocalizedString("LOW").ToUpper();
    }
    else if (volume == 2)
    {
      result = LocalizationModel.GetLocalizedString("MEDIUM").ToUpper();
    }
    else
    {
      result = LocalizationModel.GetLocalizedString("HIGH").ToUpper();
    }

    return result;
  }

  private void NotificationButtonClicked()
  {
    // Flips the stored flag, then reads it back to pick the label. Only the switch to on registers
    // local notifications; switching off just changes the text.
    Singleton<GameModel>.instance.SetLocalNotification(!Singleton<GameModel>.instance.optionNotification);

    if (Singleton<GameModel>.instance.optionNotification == true)
    {
      // Turning notification on
      notificationOnOffText.text = LocalizationModel.GetLocalizedString("ON");
      Singleton<LocalNotificationController>.instance.RegisterLocalNotification();
    }
    else
    {
      // Turning notification off
      notificationOnOffText.text = LocalizationModel.GetLocalizedString("OFF");
    }
  }

  private void RateGameButtonClicked()
  {
    Singleton<PanelModel>.instance.CreateRateGamePanel();
  }

  private void FairyButtonClicked()
  {
    // Flips fairy video ads and labels the button from the value read back after the setter.
    // FatCatButtonClicked also calls this method to force the option on.
    Singleton<GameModel>.instance.SetFairyVideo(!Singleton<GameModel>.instance.optionFairyVideoOn);

    if (Singleton<GameModel>.instance.optionFairyVideoOn == true)
    {
      // Turning Fairy Bonus Video Ads on
      fairyOnOffText.text = LocalizationModel.GetLocalizedString("ON");
    }
    else
    {
      // Turning Fairy Bonus Video Ads off
      fairyOnOffText.text = LocalizationModel.GetLocalizedString("OFF");
    }
  }

	private void FatCatButtonClicked()
	{         
		// In review mode, Fat Cat is undismissed without any net worth, availability or fairy
		// video check.
		if ( Singleton<GameController>.instance.IsInReview() )
		{	// For apple video ads review purpose
			Singleton<FairyModel>.instance.UndismissFatCatNow();
			return;
		}

		// Otherwise Fat Cat is undismissed only when best net worth reaches the server threshold
		// and either the bonus is available or fairy video is off. For example, net worth at the
		// threshold with the bonus unavailable and fairy video off still passes.
		if (Singleton<AchievementModel>.instance.statsMaxNetworth >= ServerVarsModel.networthToShowFatCat &&
		    (Singleton<FairyModel>.instance.IsFatCatBonusAvailable() ||
		  !Singleton<GameModel>.instance.optionFairyVideoOn) ) // High enough net worth	
		{	
			Singleton<FairyModel>.instance.UndismissFatCatNow();	
			
			if (!Singleton<GameModel>.instance.optionFairyVideoOn)
			{  // Force to turn Fairy Bonus Ads to true
				// Going through the click handler rather than the setter also updates the fairy
				// on/off label.
				FairyButtonClicked();
			}
		}
	}

  private void SetVersionText()
  {
    // Builds v<appVersion>.<bundleVersion>, then appends a marker when not connected to the
    // server, another when cheaterState is nonzero, and a colon plus the support code when that
    // code is not empty. For example, app version 1.2 with bundle 3, disconnected, gives v1.2.3
    // (Disc).
    string appVersion = "v" + GameModel.appVersion + "." + GameModel.bundleVersion;
    if (!Singleton<AccountModel>.instance.IsConnectedToServer())
    {
      appVersion += " (Disc)";
    }

    if (Singleton<AccountModel>.instance.cheaterState != 0)
    {
      appVersion += "(C)";
    }
    
    if (Singleton<AccountModel>.instance.supportCode != string.Empty)
    {
      appVersion = appVersion + ":" + Singleton<AccountModel>.instance.supportCode;
    }

    versionText.text = appVersion;
  }
}
