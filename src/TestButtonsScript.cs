/*
 * A debug panel. Start labels 23 buttons and attaches a close handler plus one handler per button.
 * Each handler calls straight into a game singleton to grant money, diamonds or tech cards, reset
 * or prestige, run server calls, or show state. Handlers that reset, prestige, print bonuses or
 * toggle the debug text destroy the panel afterwards; the others leave it open.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestButtonsScript : MonoBehaviour {

    /// <summary>
    /// Every Button and Text field must be assigned in the Inspector, because Start dereferences
    /// all of them.
    /// </summary>
    public Button closeButton;
    public Button button1;
    public Button button2;
    public Button button3;
    public Button button4;
    public Button button5;
    public Button button6;
    public Button button7;
    public Button button8;
    public Button button9;
    public Button button10;
    public Button button11;
    public Button button12;
    public Button button13;
    public Button button14;
    public Button button15;
    public Button button16;
    public Button button17;
    public Button button18;
    public Button button19;
    public Button button20;
    public Button button21;
    public Button button22;
    public Button button23;
    public Text text1;
    public Text text2;
    public Text text3;
    public Text text4;
    public Text text5;
    public Text text6;
    public Text text7;
    public Text text8;
    public Text text9;
    public Text text10;
    public Text text11;
    public Text text12;
    public Text text13;
    public Text text14;
    public Text text15;
    public Text text16;
    public Text text17;
    public Text text18;
    public Text text19;
    public Text text20;
    public Text text21;
    public Text text22;
    public Text text23;

	// Use this for initialization
	void Start () {
        // Labels and listeners are set in pairs: buttonN always goes with textN and
        // ButtonNHandler.
        closeButton.onClick.AddListener(CloseButtonHandler);
        text1.text = "+money";
        button1.onClick.AddListener(Button1Handler);
        text2.text = "+diamond";
        button2.onClick.AddListener(Button2Handler);
        text3.text = "random Tech";
        button3.onClick.AddListener(Button3Handler);
        text4.text = "Reset Game(global stuff as well)";
        button4.onClick.AddListener(Button4Handler);
        text5.text = "Prestige";
        button5.onClick.AddListener(Button5Handler);
        text6.text = "Prestige no reset";
        button6.onClick.AddListener(Button6Handler);
        text7.text = "Show/Hide Debug Text";
        button7.onClick.AddListener(Button7Handler);
        text8.text = "clear money";
        button8.onClick.AddListener(Button8Handler);
        text9.text = "Crash";
        button9.onClick.AddListener(Button9Handler);
        text10.text = "+5min Tap&Buss";
        button10.onClick.AddListener(Button10Handler);
        text11.text = "+1HR money";
        button11.onClick.AddListener(Button11Handler);
        text12.text = "All Bonuses";
        button12.onClick.AddListener(Button12Handler);
        text13.text = "show diamonds";
        button13.onClick.AddListener(Button13Handler);
        text14.text = "Show tech anim";
        button14.onClick.AddListener(Button14Handler);
        text15.text = "change country";
        button15.onClick.AddListener(Button15Handler);
        text16.text = "BuyTechCardServer";
        button16.onClick.AddListener(Button16Handler);
        text17.text = "test vidoe bonus";
        button17.onClick.AddListener(Button17Handler);
        text18.text = "GlobalLeaderboard";
        button18.onClick.AddListener(Button18Handler);
        text19.text = "CountryLeaderboard";
        button19.onClick.AddListener(Button19Handler);
        text20.text = "Show Stats";
        button20.onClick.AddListener(Button20Handler);
        text21.text = "iap1";
        button21.onClick.AddListener(Button21Handler);
        text22.text = "fairy";
        button22.onClick.AddListener(Button22Handler);
        text23.text = "fat cat";
        button23.onClick.AddListener(Button23Handler);
	}

    private void CloseButtonHandler()
    {
        ClosePanel();
    }

    private void ClosePanel()
    {
        // Destroys the whole panel object, and its button listeners with it.
        Destroy(gameObject);
    }

    private void Button1Handler()
    {
        // Adds 100 plus 1000 times the current balance, so a balance of 10 becomes 10,110.
        Singleton<PlayerModel>.instance.AddMoney(100 + 1000 * Singleton<PlayerModel>.instance.money);
    }

    private void Button2Handler()
    {
        // Grants 200 diamonds tagged as an Achievement transaction, then shows the resulting
        // balance in a notification.
        Singleton<IAPModel>.instance.AddDiamond(200, DiamondTransactionType.Achievement);
        Singleton<NotificationModel>.instance.ShowNotification("Diamond:" + Singleton<IAPModel>.instance.diamonds, 5);
    }

    private void Button3Handler()
    {
        // Adds one random catalogue card and queues it for the new-card animation.
        Singleton<TechModel>.instance.TESTGetNewRandomTechCard();
    }

    private void Button4Handler()
    {
        Singleton<GameController>.instance.TestResetWholeGame();
        ClosePanel();
    }

    private void Button5Handler()
    {
        // Passes false to Prestige. Button6 differs only by passing true, and is the button
        // labelled "Prestige no reset".
        Singleton<CountryModel>.instance.Prestige(false);
        ClosePanel();
    }

    private void Button6Handler()
    {
        Singleton<CountryModel>.instance.Prestige(true);
        ClosePanel();
    }

    private void Button7Handler()
    {
        // Toggles on activeInHierarchy, so a debug text hidden only by an inactive parent is set
        // active rather than hidden.
        if (Singleton<HUD>.instance.debugText.gameObject.activeInHierarchy)
        {
            Singleton<HUD>.instance.debugText.gameObject.SetActive(false);
        }
        else
        {
            Singleton<HUD>.instance.debugText.gameObject.SetActive(true);
        }
        ClosePanel();
    }

    private void Button8Handler()
    {
        // Spends the entire current balance.
        Singleton<PlayerModel>.instance.SpendMoney(Singleton<PlayerModel>.instance.money);
    }

    private void Button9Handler()
    {
        // Dereferences a null GameObject, so a NullReferenceException is thrown, as the Crash
        // label says.
        GameObject testNull = null;
        testNull.SetActive(true);
    }

    private void Button10Handler()
    {
        float minutes = 5;
        int hourMultiplier = 5;
        // Tap income covers minutes × SECOND_IN_MINUTE × 5, and business income covers only
        // minutes × SECOND_IN_MINUTE. With 60 seconds per minute, that is 1500 s of currentProfit
        // and 300 s of currentTotalBusinessPPS.
        float seconds = minutes * Constant.SECOND_IN_MINUTE * hourMultiplier;
        double profitFromTap = Singleton<PlayerModel>.instance.currentProfit * seconds;
        Singleton<PlayerModel>.instance.AddMoney(profitFromTap);
        double moneySinceLastActive = Singleton<BusinessModel>.instance.currentTotalBusinessPPS * minutes * Constant.SECOND_IN_MINUTE;
        Singleton<PlayerModel>.instance.AddMoney(moneySinceLastActive);
    }

    private void Button11Handler()
    {
        // Asks BusinessModel for one hour of inactive earnings.
        float seconds = Constant.SECOND_IN_HOUR;
        Singleton<BusinessModel>.instance.TestGainInactiveElapsedMoney(seconds);
    }

    private void Button12Handler()
    {
        Singleton<BonusModel>.instance.TestPrintAllBonuses();
        ClosePanel();
    }

    private void Button13Handler()
    {
        string finalString = string.Empty;

        // Each line starts with a newline, so the alert text begins with an empty line.
        finalString += "\ndiamonds:" + Singleton<IAPModel>.instance.diamonds;
        finalString += "\ndiamondSpentLocal:" + Singleton<IAPModel>.instance.diamondSpentLocal;
        finalString += "\ndiamondSpentServer:" + Singleton<IAPModel>.instance.diamondSpentServer;
        finalString += "\ndiamondReceivedLocal:" + Singleton<IAPModel>.instance.diamondReceivedLocal;
        finalString += "\ndiamondReceivedAchievement:" + Singleton<IAPModel>.instance.diamondReceivedAchievement;
        finalString += "\ndiamondReceivedNetworth:" + Singleton<IAPModel>.instance.diamondReceivedNetworth;
        finalString += "\ndiamondReceivedServer:" + Singleton<IAPModel>.instance.diamondReceivedServer;

        Singleton<PanelModel>.instance.CreateAlertPanel(finalString);

    }

    private void Button14Handler()
    {
        // Plays only cards already queued; with none queued, nothing happens.
        Singleton<TechModel>.instance.ShowNewCardsAnimation();
    }

    private void Button15Handler()
    {
        Singleton<AccountModel>.instance.TEST_RandomCountry();
    }

    private void Button16Handler()
    {
        // Runs the real purchase path, spending techPackDiamondCost diamonds if the balance
        // allows.
        Singleton<TechModel>.instance.BuyTechCardPack();
    }

    private void Button17Handler()
    {
        Singleton<SkillModel>.instance.ActivateSkill(SkillID.DoubleProfitVideo);
    }

    private void Button18Handler()
    {
        Singleton<CountryModel>.instance.GetGlobalLeaderboard();
    }

    private void Button19Handler()
    {
        Singleton<CountryModel>.instance.GetCountryLeaderboard();
    }

    private void Button20Handler()
    {
        Singleton<PanelModel>.instance.CreateAlertPanel(Singleton<AchievementModel>.instance.GetStatsString());
    }

    private void Button21Handler()
    {
        // Starts a real diamonds1 purchase through the Bank purchase type.
        Singleton<IAPModel>.instance.PurchaseIAP(IAPItem.diamonds1, PurchaseType.Bank, "Test");
    }

    private void Button22Handler()
    {
        Singleton<FairyController>.instance.TEST_DONT_USE_CreateAndMoveFairy();
    }

    private void Button23Handler()
    {
        Singleton<FatCatController>.instance.FatCatClicked();
    }

}
