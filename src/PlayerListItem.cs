/*
 * Shows the player's level, tap profit and name, plus an upgrade button that becomes a transform
 * button and is hidden once the player has transformed. Awake wires the buttons and subscribes to
 * model change events, and each event calls one of the refresh methods. OnEnable fills everything
 * in once. RefreshUpgradeButton uses the component's own enabled flag to record whether the
 * upgrade is affordable. OnUpgradeButtonClicked reads that flag to choose between buying and
 * playing a plain click sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PlayerListItem : MonoBehaviour
{
    public Image iconImage;
    public Text nameText;
    public Text levelText;
    public Text profitText;
    public Button upgradeButton;
    public Text costText;
    public LocalizedText upgradeLocalizedText;
    public Button editButton;
    public Image upgradeButtonImage;

    public Sprite buttonSpriteEnabled;
    public Sprite buttonSpriteDisabled;
    public Sprite buttonSpriteGolden;

    public Image IconGlow;

    public Button accountButton;
    public Button skillsButton;
    public Button statsButton;
    public Button prestigeButton;

    /// <summary>
    /// Guards OnEnable so that only the first enable refreshes the UI; OnEnable runs again each
    /// time RefreshUpgradeButton turns enabled back on.
    /// </summary>
    bool initialized;
    float fadeTimer;
    /// <summary>
    /// Last transformed state applied to the UI, so the button and icon are only swapped when the
    /// model's state changes.
    /// </summary>
    bool isTransformed;

    void Awake()
    {
        // Button listeners still fire while this component is disabled, which is what lets the
        // click handler see enabled as false.
        upgradeButton.onClick.AddListener(OnUpgradeButtonClicked);
        editButton.onClick.AddListener(OnEditButtonClicked);
        accountButton.onClick.AddListener(OnAccountButtonClicked);
        skillsButton.onClick.AddListener(OnSkillsButtonClicked);
        statsButton.onClick.AddListener(OnStatsButtonClicked);
        prestigeButton.onClick.AddListener(OnPrestigeButtonClicked);
        PlayerModel.instance.levelChangedDelegate += levelChangedHandler;
        PlayerModel.instance.TapProfitChangedDelegate += TapProfitChangedHandler;
        PlayerModel.instance.SlowMoneyChangedDelegate += MoneyChangedHandler;
        GameModel.instance.UpgradeAmountChangedDelegate += UpgradeAmountChangedHandler;
        AccountModel.instance.DisplayNameChangedDelegate += DisplayNameChangedHandler;
    }

    void OnEnable()
    {       
        if (!initialized)
        {
            initialized = true;
            RefreshCurrentStats();
            RefreshUpgradeButton();
            RefreshName();            
        }        
    }

    void OnDestroy()
    {
        PlayerModel.instance.levelChangedDelegate -= levelChangedHandler;
        PlayerModel.instance.TapProfitChangedDelegate -= TapProfitChangedHandler;
        PlayerModel.instance.SlowMoneyChangedDelegate -= MoneyChangedHandler;
        GameModel.instance.UpgradeAmountChangedDelegate -= UpgradeAmountChangedHandler;
        AccountModel.instance.DisplayNameChangedDelegate -= DisplayNameChangedHandler;
    }

    void OnUpgradeButtonClicked()
    {
        // Once transformed, the button is already hidden, so a click is ignored.
        if(PlayerModel.instance.IsTransformed())
        {
            return;
        }
        if(PlayerModel.instance.IsReadyToTransform())
        {
            if (enabled)
            {
                AudioController.instance.PlayUISound(SoundEnum.soundPurchase);
                PlayerModel.instance.TransformPlayer();
            
                RefreshUpgradeButton();
                // Stopping by name first restarts the glow from full, instead of running two fades
                // at once.
                StopCoroutine("PlayerIconGlow");
                StartCoroutine("PlayerIconGlow");
            
            }
            else
            {
                AudioController.instance.PlayUISound(SoundEnum.ButtonClick);
            }
        }
        else if (enabled)
        {
            AudioController.instance.PlayUISound(SoundEnum.soundPurchase);
            // Buys the currently selected upgrade amount.
            PlayerModel.instance.Upgrade(GameModel.instance.upgradeAmount);
            StopCoroutine("PlayerIconGlow");
            StartCoroutine("PlayerIconGlow");
        }
        else
        {
            AudioController.instance.PlayUISound(SoundEnum.ButtonClick);
        }
    }

    /// <summary>
    /// Each step adds 0.1 to fadeTimer about every 0.033 seconds, fading the glow's alpha from 1 to
    /// 0 and stretching its z scale from 1 to 2. The loop ends once fadeTimer passes 1, after
    /// roughly eleven steps, about a third of a second.
    /// </summary>
    IEnumerator PlayerIconGlow()
    {
        fadeTimer = 0;
        while (true)
        {
            if (fadeTimer > 1)
            {
                break;
            }
            fadeTimer += 0.1f;
            Color currColor = IconGlow.color;
            IconGlow.color = new Color(currColor.r, currColor.g, currColor.b, Mathf.Lerp(1, 0, fadeTimer));
            IconGlow.transform.localScale = new Vector3(1f, 1f, Mathf.Lerp(1, 2, fadeTimer));
            yield return new WaitForSeconds(0.033f);
        }
    }

    void OnPrestigeButtonClicked()
    {
        AudioController.instance.PlaySound(SoundEnum.ButtonClick);
        // Opens the war results when some are pending, and the country leaderboard otherwise.
        if (CountryModel.instance.needToShowWarResults)
            CountryModel.instance.GetWarResult();
        else
            CountryModel.instance.GetCountryLeaderboard();
    }

    void OnEditButtonClicked()
    {
        Debug.LogError("Someone implement edit button!!");
    }

    void OnAccountButtonClicked()
    {
        PanelModel.instance.CreateNameInputPanel(false);
    }

    void OnSkillsButtonClicked()
    {
        PanelModel.instance.CreateSkillsInfoPanel();
    }

    void OnStatsButtonClicked()
    {
        PanelModel.instance.CreatStatsPanel();
    }

    void RefreshCurrentStats()
    {
        levelText.text = "Lv. " + PlayerModel.instance.level.ToString();

        double CurrentProfitAmount = PlayerModel.instance.currentProfit;

        profitText.text = "$" + GHTool.ShowDoubleInShortString(CurrentProfitAmount) + " / Tap";
    }
  
    void RefreshUpgradeButton()
    {
        if (PlayerModel.instance.IsTransformed())
        {
            // The button is hidden and the icon swapped only on the first refresh after the
            // transform.
            if (!isTransformed)
            {
                upgradeButton.gameObject.SetActive(false);
                isTransformed = true;
                GHTool.ChangeSprite(iconImage, "Images/UnlockableIcons/PlayerTransformed");
            }
            return;
        }
        else
        {
            if (isTransformed)
            {
                upgradeButton.gameObject.SetActive(true);
                isTransformed = false;
                GHTool.ChangeSprite(iconImage, "Images/UnlockableIcons/Player");
            }
        }

        if(PlayerModel.instance.IsReadyToTransform())
        {
            // The transform label needs no cost postfix, so any earlier " xN" is cleared.
            upgradeLocalizedText.SetStringID("TRANSFORM");
            upgradeLocalizedText.SetPostfix(string.Empty);
            upgradeButtonImage.sprite = buttonSpriteGolden;
            // The transform costs nothing, so a disabled state left by the last cost check is lifted.
            enabled = true;
        }
        else
        {
            int amount = GetUpgradeAmount();
            // An amount of 0 still shows the price of a single level, but the check below keeps
            // the button disabled.
            int costAmount = amount == 0 ? 1 : amount;
            double cost = PlayerModel.instance.GetUpgradeCost(costAmount);
            costText.text = "$" + GHTool.ShowDoubleInShortString(cost);

            // Amounts above 1 get a multiplier postfix; for example, 10 shows " x10".
            if (amount <= 1)
            {
                upgradeLocalizedText.SetStringID("UPGRADE");
                upgradeLocalizedText.SetPostfix(string.Empty);
            }
            else
            {
                upgradeLocalizedText.SetStringID("UPGRADE");
                upgradeLocalizedText.SetPostfix(" x"+amount);
            }

            // Affordability is decided here and stored in enabled, which OnUpgradeButtonClicked
            // checks.
            if (PlayerModel.instance.money >= cost && amount > 0)
            {
                enabled = true;
                upgradeButtonImage.sprite = buttonSpriteEnabled;
            }
            else
            {
                enabled = false;
                upgradeButtonImage.sprite = buttonSpriteDisabled;
            }
        }
    }

    void levelChangedHandler()
    {
        RefreshUpgradeButton();
    }

    void TapProfitChangedHandler(double newAmount)
    {
        RefreshCurrentStats();
    }

    void MoneyChangedHandler(double iMoney)
    {     
        RefreshUpgradeButton();
    }

    void RefreshName()
    {
        nameText.text = AccountModel.instance.displayName;
    }

    void UpgradeAmountChangedHandler(UpgradeAmount iUpgradeAmount)
    {
        RefreshUpgradeButton();
    }

    void DisplayNameChangedHandler()
    {
        RefreshName();
    }

    int GetUpgradeAmount()
    {
        UpgradeAmount upgradeAmount = GameModel.instance.upgradeAmount;

        int amount = (int)upgradeAmount;
        // Other enum values are read directly as a level count through the int cast; UpgradeMax
        // instead takes the model's computed maximum.
        if (upgradeAmount == UpgradeAmount.UpgradeMax)
        {
            //  Get upgrade max amount
            amount = PlayerModel.instance.upgradeMaxLevel;                    
        }
        
        return amount;
    }

}
