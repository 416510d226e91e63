/*
 * Popup that reports money earned while the game was inactive. The business model raises an event
 * with the collected amount. If that amount is more than 120 seconds of current income, the text
 * is set and the panel appears one second later. Until the player has prestiged, the first showing
 * has no auto-hide, and closing it clears the first-time flag and opens a tutorial panel. Later
 * showings hide themselves after five seconds. The flag is saved and loaded through the global
 * save methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class InactiveMoneyDisplay : Singleton<InactiveMoneyDisplay>, ISavableGlobal
{
	public Image icon, iconBG;
	public Text label;
	public Text text;
	public Button closeButton;

	/// <summary>
	/// Static so the static Show and Hide can read it. It defaults to true when the save has no
	/// entry.
	/// </summary>
	static bool isFirstTime = true;
	#region SaveManager
	public SaveDict GetSaveDictGlobal()
	{
		SaveDict saveDict = new SaveDict();
		saveDict.Add("isFirstTime", isFirstTime);
		return saveDict;
	}

	public void LoadSaveDictGlobal(SaveDict saveDict)
	{
		isFirstTime = saveDict.GetValueOrDefault<bool>("isFirstTime", true);
	}
	#endregion

	public static void Show(float duration)
	{
		GHTool.MoveIn(instance.gameObject, true);
		// Auto-hide is scheduled only when this is not the first-time case. Otherwise the panel
		// stays until the close button calls Hide.
		if (!isFirstTime || CountryModel.instance.HasPrestigedAtLeastOnce())
		{
			// CancelInvoke with no arguments drops every pending Invoke on this component, so a
			// repeated Show restarts the hide timer instead of stacking timers.
			instance.CancelInvoke();
			instance.Invoke("DelayHide", duration);
		}
	}

	public static void Hide()
	{
		// Also cancels a pending DelayHide or ShowSoon, so a closed panel does not reappear or
		// hide twice.
		instance.CancelInvoke();
		GHTool.MoveOut(instance.gameObject, true);
		if (isFirstTime && !CountryModel.instance.HasPrestigedAtLeastOnce())
		{
			isFirstTime = false;
			TutorialController.instance.ShowInactiveProfitTutorialPanel();
		}
	}

	void Awake()
	{
		InstanceController.RegisterInstance(this);
		BusinessModel.instance.InactiveMoneyCollectedDelegate += InactiveMoneyCollectedHandler;
		LocalizationModel.instance.LanguageChangedDelegate += LanguageChangedHandler;
		GameController.instance.GameLoadedDelegate += GameLoadedHandler;

		closeButton.onClick.AddListener(()=> Hide());
	}

	void OnDestroy()
	{
		BusinessModel.instance.InactiveMoneyCollectedDelegate -= InactiveMoneyCollectedHandler;
		LocalizationModel.instance.LanguageChangedDelegate -= LanguageChangedHandler;
		GameController.instance.GameLoadedDelegate -= GameLoadedHandler;
	}

	void Start()
	{
		GHTool.MoveOut(gameObject);
	}

	void Update()
	{
		// Scaled by deltaTime, so the background turns one full revolution per second whatever the
		// frame rate.
		iconBG.transform.Rotate(Vector3.back * 360 * Time.deltaTime);
	}

	void DelayHide()
	{
		Hide();
	}

	void InactiveMoneyCollectedHandler(double amount)
	{
		BusinessModel.instance.RunCurrentTotalBusinessPPSTimer();
		// The threshold is 120 seconds of income. For example, at 10 per second the maximum is
		// 1200, so 1500 is shown and 1000 is not.
		double max = BusinessModel.instance.currentTotalBusinessPPS * 120;
		if(amount > max)
		{
			text.text = "$" + amount.ShowDoubleInShortString();
			// ShowSoon then calls Show(5), giving a five-second display when auto-hide applies.
			Invoke("ShowSoon", 1);
		}
	}

	void ShowSoon()
	{
		Show(5);
	}

	void GameLoadedHandler(bool isNewGame, bool isNewWorld)
	{
		RefreshUI();
	}

	void LanguageChangedHandler(Language newLanguage)
	{
		RefreshUI();
	}

	void RefreshUI()
	{
		label.text = LocalizationModel.GetLocalizedString("MONEY_GENERATED");
	}
}
