/*
 * Drives one row of the business list for the business whose ID it stores. Initialize hooks the
 * row to model, game and player events, and OnDestroy removes each of those hooks. Level, profit
 * and speed events refresh the stats and timer, while cost, money and upgrade-amount events
 * refresh the upgrade button. The timer bar is redrawn each frame while updateBar is set, and the
 * countdown text reschedules itself every 0.2 seconds. The upgrade button buys the selected number
 * of levels, and the info button either collects a full manual business or opens its info panel.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BusinessListItem : MonoBehaviour
{
	public Image icon;

	public Text businessIDText;

	public Text levelText;

	public Text profitText;

	public Text timerBarText;

	public RectTransform timerBarFillRect;

	public Button upgradeButton;

	public Text costText;

	public LocalizedText upgradeLocalizedText;

	public Image upgradeButtonImage;

	public Sprite buttonSpriteEnabled;

	public Sprite buttonSpriteDisabled;

	public Sprite buttonSpriteGolden;

	public Button infoButton;

	public GameObject notificationGO;

	public Text notificationText;

	/// <summary>
	/// Set by RefreshUpgradeButton when money covers the shown cost and at least one level is
	/// selected; it gates purchases and IsUnlockable.
	/// </summary>
	public bool isEnabled;

	private bool updateBar;

	public BusinessID businessID { get; private set; }

	/// <summary>
	/// Looked up by ID on every access, so the row follows whichever BusinessInfo the model holds
	/// now; the setter does nothing.
	/// </summary>
	public BusinessInfo businessInfo
	{
		get
		{
			return Singleton<BusinessModel>.instance.GetBusinessInfo(businessID);
		}
		private set
		{
		}
	}

	private void Awake()
	{
		upgradeButton.onClick.AddListener(OnUpgradeButtonClicked);
		infoButton.onClick.AddListener(InfoButtonClicked);
		notificationGO.SetActive(value: false);
	}

	private void Update()
	{
		if (updateBar)
		{
			UpdateBar();
		}
	}

	/// <summary>
	/// Removes the collect handler from the business the model holds now, which is the one
	/// GameLoadedHandler last hooked.
	/// </summary>
	private void OnDestroy()
	{
		Singleton<BusinessModel>.instance.businessProfitChangedDelegate -= BusinessProfitChangedHandler;
		Singleton<BusinessModel>.instance.businessSpeedChangedDelegate -= BusinessSpeedChangedHandler;
		Singleton<BusinessModel>.instance.businessLevelChangedDelegate -= BusinessLevelChangedHandler;
		Singleton<BusinessModel>.instance.businessCostChangedDelegate -= BusinessCostChangedHandler;
		Singleton<GameModel>.instance.UpgradeAmountChangedDelegate -= UpgradeAmountChangedHandler;
		Singleton<PlayerModel>.instance.SlowMoneyChangedDelegate -= MoneyChangedHandler;
		Singleton<GameController>.instance.GameLoadedDelegate -= GameLoadedHandler;
		businessInfo.businessCollectedMoneyDelegate -= BusinessCollectedMoneyHandler;
	}

	private void OnUpgradeButtonClicked()
	{
		if (isEnabled)
		{
			int level = businessInfo.level;
			// An unbought business always buys exactly one level, whatever upgrade amount is
			// selected.
			if (businessInfo.level == 0)
			{
				int upgradeAmount = 1;
				Singleton<BusinessModel>.instance.UpgradeBusiness(businessInfo.ID, upgradeAmount);
			}
			else
			{
				int upgradeAmount2 = GetUpgradeAmount();
				Singleton<BusinessModel>.instance.UpgradeBusiness(businessInfo.ID, upgradeAmount2);
			}
			// An unchanged level means the purchase did not happen; on success the icon fades out
			// over 0.2 seconds and back in.
			if (level != businessInfo.level)
			{
				AudioController.instance.PlayUISound(SoundEnum.soundPurchase);
				LTDescr lTDescr = LeanTween.alpha(icon.rectTransform, 0f, 0.2f);
				lTDescr.onComplete = (Action)Delegate.Combine(lTDescr.onComplete, (Action)delegate
				{
					LeanTween.alpha(icon.rectTransform, 1f, 0.2f);
				});
			}
			else
			{
				AudioController.instance.PlayUISound(SoundEnum.ButtonClick);
			}
		}
		else
		{
			AudioController.instance.PlayUISound(SoundEnum.ButtonClick);
		}
	}

	private void InfoButtonClicked()
	{
		// A full manual business is collected here instead of opening the panel.
		if (!businessInfo.autoCollect && businessInfo.collectPercentage >= 1f)
		{
			businessInfo.CollectMoneyManually();
			AudioController.instance.PlayUISound(SoundEnum.soundPurchase);
		}
		else
		{
			Singleton<PanelModel>.instance.CreateBusinessInfoPanel(businessInfo);
			AudioController.instance.PlayUISound(SoundEnum.ButtonClick);
		}
	}

	private void BusinessProfitChangedHandler(BusinessID businessID, double newValue)
	{
		// Every row receives every business's events, so each handler acts only for its own ID.
		if (businessID == businessInfo.ID)
		{
			RefreshCurrentStats();
		}
	}

	private void BusinessSpeedChangedHandler(BusinessID businessID, float newValue)
	{
		if (businessID == businessInfo.ID)
		{
			RefreshCurrentStats();
		}
	}

	private void BusinessCostChangedHandler(BusinessID businessID, double newValue)
	{
		if (businessID == businessInfo.ID)
		{
			RefreshUpgradeButton();
		}
	}

	private void BusinessLevelChangedHandler(BusinessID businessID, int newValue)
	{
		if (businessID == businessInfo.ID)
		{
			RefreshCurrentStats();
			RefreshUpgradeButton();
		}
	}

	public void Initialize(BusinessInfo businessInfo)
	{
		Singleton<BusinessModel>.instance.businessProfitChangedDelegate += BusinessProfitChangedHandler;
		Singleton<BusinessModel>.instance.businessSpeedChangedDelegate += BusinessSpeedChangedHandler;
		Singleton<BusinessModel>.instance.businessLevelChangedDelegate += BusinessLevelChangedHandler;
		Singleton<BusinessModel>.instance.businessCostChangedDelegate += BusinessCostChangedHandler;
		Singleton<GameModel>.instance.UpgradeAmountChangedDelegate += UpgradeAmountChangedHandler;
		Singleton<PlayerModel>.instance.SlowMoneyChangedDelegate += MoneyChangedHandler;
		Singleton<GameController>.instance.GameLoadedDelegate += GameLoadedHandler;
		// businessID must be set before the refresh calls, because the businessInfo property looks
		// the business up by it.
		businessID = businessInfo.ID;
		icon.sprite = Resources.Load<Sprite>("Images/BusinessIcons/" + businessInfo.ID);
		RefreshCurrentStats();
		RefreshUpgradeButton();
		businessInfo.businessCollectedMoneyDelegate += BusinessCollectedMoneyHandler;
	}

	private void BusinessCollectedMoneyHandler(double amount)
	{
		// CollectMoneyManually resets progress to 0 before this runs, so UpdateTimeLeftText sees
		// an unfinished cycle and restarts its countdown loop.
		UpdateTimeLeftText();
	}

	/// <summary>
	/// A prestige or world switch rebuilds the businesses, so the collect handler moves to the new one.
	/// </summary>
	private void GameLoadedHandler(bool isNewGame, bool isNewWorld)
	{
		businessInfo.businessCollectedMoneyDelegate -= BusinessCollectedMoneyHandler;
		businessInfo.businessCollectedMoneyDelegate += BusinessCollectedMoneyHandler;
	}

	private void UpgradeAmountChangedHandler(UpgradeAmount upgradeAmount)
	{
		RefreshUpgradeButton();
	}

	private void MoneyChangedHandler(double amount)
	{
		RefreshUpgradeButton();
	}

	private void RefreshCurrentStats()
	{
		businessIDText.text = BusinessModel.GetBusinessName(businessInfo.ID);
		levelText.text = "Lv." + businessInfo.level;
		// Cancelling first keeps at most one countdown loop alive when stats refresh repeatedly.
		CancelInvoke("UpdateTimeLeftText");
		profitText.text = businessInfo.GetProfitString();
		// An auto-collecting business that finishes at least a cycle per second shows a full bar
		// and a fixed label, with no per-frame updates.
		if (businessInfo.fastCollect && businessInfo.autoCollect)
		{
			updateBar = false;
			timerBarFillRect.anchorMax = Vector2.one;
			timerBarText.text = LocalizationModel.GetLocalizedString("AUTO_COLLECT_ON");
		}
		else
		{
			updateBar = true;
			UpdateTimeLeftText();
		}
	}

	private void UpdateTimeLeftText()
	{
		float collectPercentage = businessInfo.collectPercentage;
		if (collectPercentage < 1f)
		{
			TimeSpan timeLeftToCollect = businessInfo.GetTimeLeftToCollect();
			timerBarText.text = GHTool.ShowTimeSpanHoursMinutesSeconds(timeLeftToCollect);
			updateBar = true;
		}
		// The loop continues while collecting is automatic or the cycle is unfinished; a full
		// manual bar ends it until the next collection restarts it.
		if (businessInfo.autoCollect || collectPercentage < 1f)
		{
			Invoke("UpdateTimeLeftText", 0.2f);
		}
	}

	private void UpdateBar()
	{
		float collectPercentage = businessInfo.collectPercentage;
		// A full manual bar shows the ready label and stops per-frame redraws.
		if (!businessInfo.autoCollect && collectPercentage >= 1f)
		{
			timerBarText.text = LocalizationModel.GetLocalizedString("READY_TO_COLLECT");
			updateBar = false;
		}
		timerBarFillRect.anchorMax = new Vector2(collectPercentage, 1f);
	}

	private void RefreshUpgradeButton()
	{
		// Under UpgradeMax the amount may be 0; the cost is then shown for one level, but the
		// button stays disabled because purchases need num above 0.
		int num = GetUpgradeAmount();
		if (businessInfo.level == 0)
		{
			num = 1;
		}
		int numOfLevels = num;
		if (numOfLevels == 0)
		{
			numOfLevels = 1;
		}
		double upgradeCost = businessInfo.GetUpgradeCost(numOfLevels);
		costText.text = "$" + GHTool.ShowDoubleInShortString(upgradeCost);
		if (businessInfo.level == 0)
		{
			upgradeLocalizedText.SetStringID("BUY", needToUpdateLanguage: false);
			upgradeLocalizedText.SetPostfix(string.Empty);
		}
		else if (num <= 1)
		{
			upgradeLocalizedText.SetStringID("UPGRADE", needToUpdateLanguage: false);
			upgradeLocalizedText.SetPostfix(string.Empty);
		}
		else
		{
			upgradeLocalizedText.SetStringID("UPGRADE", needToUpdateLanguage: false);
			upgradeLocalizedText.SetPostfix(" x" + num);
		}
		// Unbought businesses get the golden sprite when affordable.
		if (Singleton<PlayerModel>.instance.money >= upgradeCost && num > 0)
		{
			if (businessInfo.level == 0)
			{
				upgradeButtonImage.sprite = buttonSpriteGolden;
			}
			else
			{
				upgradeButtonImage.sprite = buttonSpriteEnabled;
			}
			isEnabled = true;
		}
		else
		{
			upgradeButtonImage.sprite = buttonSpriteDisabled;
			isEnabled = false;
		}
	}

	public bool IsUnlockable()
	{
		if (businessInfo.level == 0)
		{
			return isEnabled;
		}
		return false;
	}

	private int GetUpgradeAmount()
	{
		UpgradeAmount upgradeAmount = Singleton<GameModel>.instance.upgradeAmount;
		// The enum's numeric value is used as the level count, except for UpgradeMax, which asks
		// BusinessModel for a count.
		int num = (int)upgradeAmount;
		if (upgradeAmount == UpgradeAmount.UpgradeMax)
		{
			num = Singleton<BusinessModel>.instance.GetMaxNumUpgrades(businessInfo.ID);
		}
		return num;
	}

	public void ShowNotificationText(string text)
	{
		notificationGO.SetActive(value: true);
		notificationText.text = text;
		// A pending hide is replaced, so each message shows for the full 3 seconds.
		CancelInvoke("HideNotificationGOSoon");
		Invoke("HideNotificationGOSoon", 3f);
	}

	private void HideNotificationGOSoon()
	{
		notificationGO.SetActive(value: false);
	}
}
