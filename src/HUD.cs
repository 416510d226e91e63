/*
 * Drives the main on-screen overlay as a single shared instance. Awake wires each button to its
 * handler and refreshes the money label every 0.1 seconds. Each game-loaded event from
 * GameController refreshes the money and flag; the first one also fills the menu bar and moves the
 * fairy list. Tab notifications and unlock refreshes are passed straight on to the menu bar. In
 * test mode a debug text loop and an FPS counter are shown, and static helpers turn the main
 * camera's orthographic size into vertical pixel offsets.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class HUD :  Singleton<HUD> {

	public Camera camera;

	public MenuBar menuBar;

	public Image moneyIcon;
	public Text moneyText;
	public Text debugText;

	public Image countryFlagSprite;

	public Button testButton;
	public Button worldSwitchButton;
	public Button optionsButton;
	public Button achievementButton;
	public Button countryButton;

	private RectTransform moneyIconRectTransform;

	public RectTransform notificationScrollList;
	public RectTransform fairyNotificationScrollList;

	[HideInInspector]
	public WorldSwitchMaskScript worldSwitchMask;

	public GameObject testButtonsPrefab;
	public GameObject fpsPrefab;

	public PlayerListItem playerListItem;

	private bool hasPopulated;
	private bool fpsShown;

	// Use this for initialization
	void Awake () {
		// Paired with the removal in OnDestroy, so a destroyed HUD is not called on later loads.
		GameController.instance.GameLoadedDelegate += GameLoadedHandler;
		testButton.onClick.AddListener(OnTestButtonClicked);
		worldSwitchButton.onClick.AddListener(OnWorldSwitchButtonClicked);
		optionsButton.onClick.AddListener(OnOptionButtonClicked);
		achievementButton.onClick.AddListener(OnAchievementButtonClicked);
		countryButton.onClick.AddListener(OnCountryButtonClicked);

		// Test mode also starts the debug loop, which sets fpsShown so ShowFPS cannot add a second
		// counter.
		if(GameModel.isTestMode) {
			testButton.gameObject.SetActive(true);
			InitDebugLoop();
		}
		else {
			testButton.gameObject.SetActive(false);
		}
		// Cached before the repeating refresh below is scheduled, because RefreshMoneyText moves
		// the icon through this field.
		moneyIconRectTransform = moneyIcon.rectTransform;
		// Called by method name with no initial delay, then every 0.1 seconds; renaming
		// RefreshMoneyText would stop the money label updating without a compile error.
		InvokeRepeating("RefreshMoneyText", 0, 0.1f);
	}
	
	void Start () {
	}

	void OnDestroy() {
		GameController.instance.GameLoadedDelegate -= GameLoadedHandler;
	}

	/// <summary>
	/// Runs on every game load, but the menu scroll list is filled and the fairy list shifted only
	/// once; doing either again would repeat it for each later load.
	/// </summary>
	void GameLoadedHandler(bool isNewGame, bool isNewWorld) {
		if(!hasPopulated) {
			menuBar.PopulateScrollList();
			hasPopulated = true;
			// set fairy notification pos
			Vector2 anchoredPos = fairyNotificationScrollList.GetComponent<RectTransform>().anchoredPosition;
			// Shifts the fairy list down by the camera height difference.
			fairyNotificationScrollList.GetComponent<RectTransform>().anchoredPosition = new Vector2(anchoredPos.x, anchoredPos.y - GetYDifference());
		}
		RefreshMoneyText();
		RefreshCountryFlag();

		if(GameModel.isTestMode) {
			GHTool.CheckForRaycastOption(gameObject);
		}
	}

	public void RefreshCountryFlag() {
		if(!string.IsNullOrEmpty(AccountModel.instance.countryCode)) {
			GHTool.ChangeSprite(countryFlagSprite, "Images/Flag/CountryFlag_" + AccountModel.instance.countryCode);
		}
	}

	/// <summary>
	/// Below 1000 the whole-dollar amount is shown, the icon 12 further left for each digit; from
	/// 1000 up the short form is used and the icon moves further left to fit the wider text.
	/// </summary>
	private void RefreshMoneyText() {
		// Money is a fractional amount; the cast drops the fraction, so 57.8 shows "$57" and,
		// being under 100, puts the icon at -112.
		if(PlayerModel.instance.money < 1000) {
			moneyText.text = "$" + (int)PlayerModel.instance.money;
			if(PlayerModel.instance.money < 10) {
				moneyIconRectTransform.anchoredPosition = new Vector2(-100, moneyIconRectTransform.anchoredPosition.y);
			}
			else if(PlayerModel.instance.money < 100) {
				moneyIconRectTransform.anchoredPosition = new Vector2(-112, moneyIconRectTransform.anchoredPosition.y);
			}
			else {
				moneyIconRectTransform.anchoredPosition = new Vector2(-124, moneyIconRectTransform.anchoredPosition.y);
			}
		}
		else {
			// At 1000 or more the icon sits at a single fixed position, whatever the length of the
			// short string.
			moneyText.text = "$" + GHTool.ShowDoubleInShortString(PlayerModel.instance.money);
			moneyIconRectTransform.anchoredPosition = new Vector2(-204, moneyIconRectTransform.anchoredPosition.y);
		}
	}

	private void 	OnWorldSwitchButtonClicked() {
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
		worldSwitchMask.ToggleVisible();
	}

	private void OnTestButtonClicked() {
		GameObject go = PanelModel.instance.CreatePanel(testButtonsPrefab);
		// Keeps the panel's x and y and only sets its z to -10.
		go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y, -10.0f);
	}
	
	private void OnOptionButtonClicked() {
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
		PanelModel.instance.CreateOptionPanel();
	}

	private void OnAchievementButtonClicked() {
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
		PanelModel.instance.CreateAchievementPanel();
	}

	private void OnCountryButtonClicked() {
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
		CountryModel.instance.GetGlobalLeaderboard();
	}

	public void RefreshAllUnlockables() {
		menuBar.RefreshAllUnlockables();
	}

	public void IncreaseTabNotificationCount(Tab tab, int amount = 1) {
		menuBar.IncreaseNotificationCount(tab, amount);
	}

	/// <summary>
	/// Runs for as long as the HUD lives, rebuilding the whole debug text every half second from
	/// the current values of the models.
	/// </summary>
	IEnumerator UpdateDebugText() {
		while(true) {
			yield return new WaitForSeconds(0.5f);
			string s = string.Empty;
			s += "serverVars:"+ServerVarsModel.serverVarsVersion;
			s += "\nID:" + AccountModel.instance.GetShortPlayerID();
			if(AccountModel.instance.IsPlayerRegistered()) {
				s += "(R)";
			}
			s += "\ndiamond:" + IAPModel.instance.diamonds;
			s += "\nmax networth:" + GHTool.ShowDoubleInShortString(AchievementModel.instance.statsMaxNetworth) + "(" + AchievementModel.instance.GetMaxNetworthExponent()+")";
			s += "\nbusinessPPS:" + GHTool.ShowDoubleInShortString(BusinessModel.instance.currentTotalBusinessPPS);
			s += "\ntapPPS: " + GHTool.ShowDoubleInShortString(PlayerModel.instance.currentStatsPPS);
			s += "\nnetworth:" + GHTool.ShowDoubleInShortString(PlayerModel.instance.netWorth);
			s += "\nlast p. Networth:" + GHTool.ShowDoubleInShortString(CountryModel.instance.lastPrestigeNetworth);
			s += "\np. bonus:" + GHTool.ShowDoubleInShortString(CountryModel.instance.prestigeBonus);
			s += "\narmySent:" + GHTool.ShowDoubleInShortString(CountryModel.instance.armySent);
			s += "\ncountryBonus:" + GHTool.ShowDoubleInShortString(CountryModel.instance.countryBonus);
			s += "\nnumTechs:" + TechModel.instance.techCardReceivedCount;
			// Remaining war time, found as the war end time minus the current UTC time; it is
			// negative once the end has passed.
			s += "\nwar ends:" + (CountryModel.instance.warEndsAt - GHTime.GetCurrentTimeUTC());

			s += "\nbuild date: 11/27/2015 15:07:57";
			s += "\nbuild user: builduser";
			s += "\napp version:" + GameModel.appVersion + " (" + GameModel.bundleVersion + ")";
			debugText.text = s;
		}
	}
	/// <summary>
	/// The counter made here is parented next to the debug text, while ShowFPS parents its counter
	/// next to the money text.
	/// </summary>
	private void InitDebugLoop() {
		StartCoroutine(UpdateDebugText());
		fpsShown = true;
		GameObject fpsObject = (GameObject)Instantiate(fpsPrefab);
		fpsObject.transform.SetParent(debugText.transform.parent, false);
	}

	/// <summary>
	/// Starts from -22 and adds the camera offset, so a larger orthographic size gives a higher
	/// ground.
	/// </summary>
	public static float GetGroundY() {
		float groundY = -22.0f;
		groundY += GetYDifference();
		return groundY;
	}

	/// <summary>
	/// Returns 100 units per unit of orthographic size above the baseline; for example, a size of
	/// 10.594372 gives 100 and a size of 9.094372 gives -50.
	/// </summary>
	public static float GetYDifference() {
		//normal camera aspect = 9.594372f 
		return (Singleton<MainCamera>.instance.camera.orthographicSize - 9.594372f) * 100.0f;
	}

	/// <summary>
	/// fpsShown ensures at most one counter is created through this method and InitDebugLoop
	/// together.
	/// </summary>
	public void ShowFPS() {
		if(!fpsShown) {
			fpsShown = true;
			GameObject fpsObject = (GameObject)Instantiate(fpsPrefab);
			fpsObject.transform.SetParent(moneyText.transform.parent, false);
		}
	}
}
