/*
 * Runs one-time guided tutorials that point a shared animated finger object at UI controls and
 * wait for the player to act, plus alert panels that explain skills and other features. Money
 * changes and a once-per-second net-worth poll start the unlockable, business and prestige
 * tutorials, while other scripts call in for the skill and country-leaderboard ones. The
 * runningTutorial flag lets only one finger-guided coroutine run at a time, and a blocked request
 * is dropped rather than queued. Completion flags persist through GetSaveDictGlobal and
 * LoadSaveDictGlobal, and LoadSaveDictGlobal must run before any skill tutorial because it creates
 * the per-skill dictionary.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class TutorialController : Singleton<TutorialController>, ISavableGlobal
{
	/// <summary>
	/// Scene skill buttons, searched by skillID when a skill tutorial starts; a skill with no
	/// matching entry ends its tutorial without marking it done.
	/// </summary>
	public List<SkillButton> skillButtons;
	/// <summary>
	/// Per-skill completion flags; null until LoadSaveDictGlobal fills it with five skills, and a
	/// skill missing from it never gets a finger tutorial.
	/// </summary>
	private Dictionary<SkillID, bool> completedSkillTutorials;
	public GameObject tutorialFingerPrefab;
	/// <summary>
	/// One finger instance shared by every tutorial; each helper re-parents it onto its current
	/// target and destroys it when that tutorial ends, so the next one instantiates a new copy.
	/// </summary>
	private GameObject tutorialFinger;
	private bool hasDoneUnlockableTutorial = false;
	private bool hasDoneBusinessTutorial = false;
	private bool hasDonePrestigeTutorial = false;
	private bool hasDoneCountryLeaderboardTutorial = false;
	/// <summary>
	/// Set while a finger tutorial coroutine is active and cleared on every exit path of the
	/// helpers, including the early error exits.
	/// </summary>
	private bool runningTutorial = false;
	
	/// <summary>
	/// Starts true; the prestige helper sets it false just before its wait, and the click listener
	/// sets it back to true to end that wait.
	/// </summary>
	private bool prestigeTutorialCountryButtonPressed = true;
	private bool prestigeTutorialPrestigeButtonPressed = true;
	/// <summary>
	/// Same pattern as the prestige flag, used by the skill tutorial's click wait.
	/// </summary>
	private bool skillButtonPressed = true;
	
	/// <summary>
	/// Which watchers start depends on the completion flags at this moment, so saved progress has
	/// to be loaded before Start for finished tutorials to stay unwatched.
	/// </summary>
	private void Start()
	{
		// register money check to show tutorial
		if (!this.hasDoneBusinessTutorial || !this.hasDoneUnlockableTutorial)
		{
			PlayerModel.instance.SlowMoneyChangedDelegate += MoneyChangedHandler;
		}
		if (!this.hasDonePrestigeTutorial)
		{
			StartCoroutine(this.MonitorNetworthForPrestige());
		}
	}
	
	private void MoneyChangedHandler(double newMoney)
	{
		// in the case that we jump form zero to loads of money in 1 update
		if (!this.hasDoneUnlockableTutorial && newMoney >= ServerVarsModel.moneyForUnlockableTutorial)
		{
			DoUnlockableTutorial();
		}
		// If one money change passes both thresholds, the unlockable tutorial claims
		// runningTutorial and this call returns early; hasDoneBusinessTutorial stays false, so the
		// business tutorial starts on a later money change once the first has finished, unless the
		// unlockable one was skipped because the level is already above 1.
		if (!this.hasDoneBusinessTutorial && newMoney >= ServerVarsModel.moneyForBusinessTutorial)
		{
			DoBusinessTutorial();
		}
	}
	
	/// <summary>
	/// Polls the highest recorded net worth once per second; the comparison is strict, so net worth
	/// exactly equal to the threshold does not trigger it.
	/// </summary>
	private IEnumerator MonitorNetworthForPrestige()
	{
		while(true)
		{
			yield return new WaitForSeconds(1f);
			if (AchievementModel.instance.statsMaxNetworth > ServerVarsModel.moneyForPrestigeTutorial)
			{
				DoPrestigeTutorial();
				// The loop ends after the first call to DoPrestigeTutorial, whatever that call
				// decided.
				break;
			}
		}
	}
	
	#region UnlockableTutorial
	
	/// <summary>
	/// Guard order matters: a running tutorial blocks without touching the flag, so the next money
	/// change retries, while a player already above level 1 gets the tutorial marked done and never
	/// sees it.
	/// </summary>
	private void DoUnlockableTutorial()
	{
		if (this.runningTutorial)
		{
			return;
		}
		
		// check if user already have unlockable to bypass tutorial
		if ((int)PlayerModel.instance.level > 1)
		{
			this.hasDoneUnlockableTutorial = true;
			return;
		}
		
		this.runningTutorial = true;
		StartCoroutine(this.UnlockableTutorialHelper());
	}
	
	/// <summary>
	/// Two steps: the finger sits on the Tap menu button until that tab is active, then on the
	/// first player row's upgrade button until the level is no longer 1.
	/// </summary>
	private IEnumerator UnlockableTutorialHelper()
	{
		Debug.Log("wait for tab select");
		if (this.tutorialFinger == null)
		{
			tutorialFinger = (GameObject)GameObject.Instantiate(tutorialFingerPrefab);
		}
		// Parenting to the button makes the finger follow it; an x scale of -1 mirrors it, and the
		// offset 25*up + -170*left works out to local position (170, 25, 0), with an 85-degree z
		// rotation.
		tutorialFinger.transform.parent = HUD.instance.menuBar.tapMenuButton.gameObject.transform;
		tutorialFinger.transform.localScale = new Vector3(-1, 1, 1);
		tutorialFinger.transform.localPosition = 25f*Vector3.up + -170f*Vector3.left;
		tutorialFinger.transform.localRotation = Quaternion.Euler(85f * Vector3.forward);
		
		while(HUD.instance.menuBar.GetActiveTab() != Tab.Tap)
		{
			yield return null;
		}
		
		// A vertical normalized position of 1 scrolls the list to its top so the target row is in
		// view before the finger is placed.
		HUD.instance.menuBar.tapScrollList.transform.parent.gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
		// GameObject.Find matches an active object by this exact name and returns the first one it
		// finds.
		GameObject playerListItemGO = GameObject.Find("PlayerListItem");
		PlayerListItem playerListItem = playerListItemGO.GetComponent<PlayerListItem>();

		// Recreates the finger if it was destroyed while waiting for the tab.
		if (this.tutorialFinger == null)
		{
			tutorialFinger = (GameObject)GameObject.Instantiate(tutorialFingerPrefab);
		}
		tutorialFinger.transform.parent = playerListItem.upgradeButton.gameObject.transform;
		tutorialFinger.transform.localScale = new Vector3(1, 1, 1);
		// The offset -35*up + 170*left works out to local position (-170, -35, 0), with no
		// mirroring and a -45-degree tilt.
		tutorialFinger.transform.localPosition = -35f*Vector3.up + 170f*Vector3.left;
		tutorialFinger.transform.localRotation = Quaternion.Euler(-45f * Vector3.forward);
		
		// watch for change to second level
		while((int)PlayerModel.instance.level == 1)
		{
			yield return null;
		}
		
		this.runningTutorial = false;
		Destroy(this.tutorialFinger);
		this.hasDoneUnlockableTutorial = true;
		Debug.Log("tutorial complete!");
	}
	#endregion
	
	#region BusinessTutorial
	/// <summary>
	/// Same guards as DoUnlockableTutorial: a player who already owns Business1 at a level above 0
	/// gets the flag set without seeing the tutorial.
	/// </summary>
	private void DoBusinessTutorial()
	{
		if (this.runningTutorial)
		{
			return;
		}
		
		// check if user already owns this business
		if (BusinessModel.instance.GetBusinessInfo(BusinessID.Business1).level > 0)
		{
			this.hasDoneBusinessTutorial = true;
			return;
		}
		
		this.runningTutorial = true;
		StartCoroutine(this.BusinessTutorialHelper());
	}
	
	/// <summary>
	/// Same two-step pattern as the unlockable tutorial, pointing at the Businesses menu button and
	/// then at the upgrade button of the Business1 row.
	/// </summary>
	private IEnumerator BusinessTutorialHelper()
	{
		Debug.Log("wait for tab select");
		if (this.tutorialFinger == null)
		{
			tutorialFinger = (GameObject)GameObject.Instantiate(tutorialFingerPrefab);
		}
		tutorialFinger.transform.parent = HUD.instance.menuBar.businessMenuButton.gameObject.transform;
		tutorialFinger.transform.localScale = new Vector3(-1, 1, 1);
		tutorialFinger.transform.localPosition = 25f*Vector3.up + -170f*Vector3.left;
		tutorialFinger.transform.localRotation = Quaternion.Euler(85f * Vector3.forward);
		
		while(HUD.instance.menuBar.GetActiveTab() != Tab.Businesses)
		{
			yield return null;
		}
		Debug.Log("tab selected");
		
		HUD.instance.menuBar.businessScrollList.transform.parent.gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
		BusinessListItem selectedListItem = null;
		// Only the first row whose businessInfo ID is Business1 is used.
		foreach (BusinessListItem businessListItem in HUD.instance.menuBar.businessScrollList.transform.GetComponentsInChildren<BusinessListItem>())
		{
			// find first business
			if (businessListItem.businessInfo.ID == BusinessID.Business1)
			{
				selectedListItem = businessListItem;
				break;
			}
		}
		// Without a match the finger is removed, the lock released and hasDoneBusinessTutorial
		// stays false.
		if (selectedListItem == null)
		{
			Debug.LogError("Couldn't find correct busienss list item!");
			this.runningTutorial = false;
			Destroy(this.tutorialFinger);
			yield break;
		}
		
		if (this.tutorialFinger == null)
		{
			tutorialFinger = (GameObject)GameObject.Instantiate(tutorialFingerPrefab);
		}
		tutorialFinger.transform.parent = selectedListItem.upgradeButton.gameObject.transform;
		tutorialFinger.transform.localScale = new Vector3(1, 1, 1);
		tutorialFinger.transform.localPosition = -35f*Vector3.up + 170f*Vector3.left;
		tutorialFinger.transform.localRotation = Quaternion.Euler(-45f * Vector3.forward);
		
		BusinessInfo businessInfo = BusinessModel.instance.GetBusinessInfo(BusinessID.Business1);
		
		// Polls, each frame, the info fetched once above, until its level is no longer 0.
		while(businessInfo.level == 0)
		{
			yield return null;
		}
		
		this.runningTutorial = false;
		Destroy(this.tutorialFinger);
		this.hasDoneBusinessTutorial = true;
		Debug.Log("tutorial complete!");
	}
	#endregion
	
	#region PrestigeTutorial
	/// <summary>
	/// Same guard pattern: a player who has prestiged before gets the flag set without seeing the
	/// tutorial.
	/// </summary>
	private void DoPrestigeTutorial()
	{
		if (this.runningTutorial)
		{
			return;
		}
		
		// check if user have already prestigeses
		if (CountryModel.instance.HasPrestigedAtLeastOnce())
		{
			this.hasDonePrestigeTutorial = true;
			return;
		}
		
		this.runningTutorial = true;
		StartCoroutine(this.PrestigeTutorialHelper());
	}
	
	/// <summary>
	/// Listener target during the prestige tutorial; it flips the flag that the helper's wait loop
	/// polls.
	/// </summary>
	public void CountryButtonPressed()
	{
		this.prestigeTutorialCountryButtonPressed = true;
	}
	
	public void PrestigeButtonPressed()
	{
		this.prestigeTutorialPrestigeButtonPressed = true;
	}
	
	/// <summary>
	/// Points at the Tap menu button, then at the player row's prestige button, and finishes on
	/// that button's next click.
	/// </summary>
	private IEnumerator PrestigeTutorialHelper()
	{
		Debug.Log("wait for tab select");
		if (this.tutorialFinger == null)
		{
			tutorialFinger = (GameObject)GameObject.Instantiate(tutorialFingerPrefab);
		}
		
		tutorialFinger.transform.parent = HUD.instance.menuBar.tapMenuButton.gameObject.transform;
		tutorialFinger.transform.localScale = new Vector3(-1, 1, 1);
		tutorialFinger.transform.localPosition = 25f*Vector3.up + -170f*Vector3.left;
		tutorialFinger.transform.localRotation = Quaternion.Euler(85f * Vector3.forward);
		
		while(HUD.instance.menuBar.GetActiveTab() != Tab.Tap)
		{
			yield return null;
		}
		
		if (this.tutorialFinger == null)
		{
			tutorialFinger = (GameObject)GameObject.Instantiate(tutorialFingerPrefab);
		}
		tutorialFinger.transform.parent = HUD.instance.playerListItem.prestigeButton.gameObject.transform;
		tutorialFinger.transform.localScale = new Vector3(-1, 1, 1);
		// The offset -90*up + 105*right works out to local position (105, -90, 0), mirrored, with
		// a 5-degree tilt.
		tutorialFinger.transform.localPosition = -90f*Vector3.up + 105f*Vector3.right;
		tutorialFinger.transform.localRotation = Quaternion.Euler(5f * Vector3.forward);
		
		// Reset first because the flag starts true and would otherwise end the wait at once.
		this.prestigeTutorialCountryButtonPressed = false;
		// The listener exists only for the wait and is removed right after it, so later clicks no
		// longer reach this controller.
		HUD.instance.playerListItem.prestigeButton.onClick.AddListener(CountryButtonPressed);
		
		// wait for user to clikck country button
		while (!this.prestigeTutorialCountryButtonPressed)
		{
			yield return null;
		}
		
		HUD.instance.playerListItem.prestigeButton.onClick.RemoveListener(CountryButtonPressed);
		
		this.runningTutorial = false;
		Destroy(this.tutorialFinger);
		this.hasDonePrestigeTutorial = true;
	}
	#endregion
	
	#region CountryLeaderboardTutorial
	/// <summary>
	/// Shows a plain alert at most once; the flag is set before the panel is built, and players who
	/// have already prestiged are skipped without setting it.
	/// </summary>
	public void DoCountryLeaderboardTutorial()
	{
		// check if user have already prestiges or tutorial was already shown
		if (this.hasDoneCountryLeaderboardTutorial ||
			CountryModel.instance.HasPrestigedAtLeastOnce())
		{
			return;
		}
		
		this.hasDoneCountryLeaderboardTutorial = true;
		
		// TotalHours is truncated by the int cast, so 47.9 hours remaining shows as 47; slot 0 of
		// the localized text takes the hours and slot 1 takes the country name.
		string message = string.Format(
							LocalizationModel.GetLocalizedString("COUNTRY_LEADERBOARD_TUT_MSG"),
							(int)CountryModel.instance.GetWarTimeRemaining().TotalHours,
							CountryModel.instance.GetMyCountryName());
		// An empty title makes ShowTutorialPanel fall back to TUTORIAL_TITLE.
		this.ShowTutorialPanel(string.Empty, message);
	}
	#endregion
	
	#region SKillButtonTutorials
	
	/// <summary>
	/// Entry point for the finger version; only skills with a use count of zero reach
	/// DoSkillTutorial.
	/// </summary>
	public void CheckToShowSkillTutorialMenu(SkillID skillID)
	{
		// Only if you have not used this skill before
		if (AchievementModel.instance.GetSkillCount(skillID) == 0)
		{
			DoSkillTutorial(skillID);
		}
	}
	
	/// <summary>
	/// Returns without starting anything while another tutorial runs, for a skill absent from the
	/// dictionary, or for one already completed.
	/// </summary>
	private void DoSkillTutorial(SkillID skill)
	{
		if (this.runningTutorial)
		{
			return;
		}
		if (!this.completedSkillTutorials.ContainsKey(skill))
		{
			return;
		}
		if (this.completedSkillTutorials[skill])
		{
			return;
		}
		
		this.runningTutorial = true;
		StartCoroutine(this.SkillTutorialHelper(skill));
	}
	
	private void SkillButtonPressed()
	{
		this.skillButtonPressed = true;
	}
	
	/// <summary>
	/// Closes the menu so the skill button is reachable, finds the matching SkillButton, points at
	/// it and waits for one click before marking the skill done.
	/// </summary>
	private IEnumerator SkillTutorialHelper(SkillID skill)
	{
		HUD.instance.menuBar.SwitchTab(Tab.Closed, false);
		Debug.Log("wait for tab select");
		
		SkillButton skillButton = null;
		foreach (SkillButton sb in this.skillButtons)
		{
			if (sb.skillID == skill)
			{
				skillButton = sb;
				break;
			}
		}
		
		// error catch
		if (skillButton == null)
		{
			// With no match the lock is released but the skill stays incomplete, so a later call
			// tries again; the error log appears only in test mode.
			if (GameModel.isTestMode)
			{
				Debug.LogError("GO DRAG IN CORRECT SKILL BUTTON");
			}
			this.runningTutorial = false;
			yield break;
		}
		
		if (this.tutorialFinger == null)
		{
			tutorialFinger = (GameObject)GameObject.Instantiate(tutorialFingerPrefab);
		}
		
		tutorialFinger.transform.parent = skillButton.gameObject.transform;
		tutorialFinger.transform.localScale = new Vector3(-1, 1, 1);
		// The offset -25*up + -170*left works out to local position (170, -25, 0), mirrored, with
		// a 5-degree tilt.
		tutorialFinger.transform.localPosition = -25f*Vector3.up + -170f*Vector3.left;
		tutorialFinger.transform.localRotation = Quaternion.Euler(5f * Vector3.forward);
		
		// Reset first for the same reason as in the prestige tutorial, and the listener is
		// likewise removed once the click arrives.
		this.skillButtonPressed = false;
		skillButton.skillButton.onClick.AddListener(SkillButtonPressed);
		
		// wait for user to click the Skill button
		while (!this.skillButtonPressed)
		{
			yield return null;
		}
		
		skillButton.skillButton.onClick.RemoveListener(SkillButtonPressed);
		
		this.runningTutorial = false;
		this.completedSkillTutorials[skill] = true;
		Destroy(this.tutorialFinger);
	}
	
	/// <summary>
	/// Panel version of the skill tutorial; returns true exactly when the skill has never been used
	/// and the panel was shown.
	/// </summary>
	public bool CheckToShowSkillTutorial(SkillID skillID)
	{
		bool showed = false;
		if (AchievementModel.instance.GetSkillCount(skillID) == 0)
		{
			showed = true;
			this.ShowTutorialForSkill(skillID);
		}
		
		return showed;
	}
	
	public void ShowTutorialForSkill(SkillID skillID)
	{
		string message = LocalizationModel.GetLocalizedString("TUTORIAL_NEW_SKILL");
		SkillInfo skillInfo = SkillModel.instance.GetSkillInfo(skillID);
		// The skill key is built from the enum name, e.g. TUTORIAL_SKILL_AutoTap, with slots 0 and
		// 1 taking the skill's amount and duration; that text is appended to the generic new-skill
		// text after a space.
		message = message + " " + string.Format(LocalizationModel.GetLocalizedString("TUTORIAL_SKILL_" + skillID), skillInfo.amount, skillInfo.duration);
		// Passing false skips the close delay, so this panel can be dismissed at once.
		AlertPanelScript panel = this.ShowTutorialPanel("TUTORIAL", message, false);
		// The yes button and the close button both activate the skill, so either way of dismissing
		// the panel starts it.
		panel.yesButtonDelegate += delegate(PanelScript _panelScript) {
			SkillModel.instance.ActivateSkill(skillID);
		};
		// if callback to close
		panel.closeButtonDelegate += delegate(PanelScript _panelScript) {
			SkillModel.instance.ActivateSkill(skillID);
		};
	}
	#endregion
	
	/// <summary>
	/// Builds an alert with an OKAY button; by default it can't be closed for tutorialCloseTime
	/// seconds, and an empty title falls back to TUTORIAL_TITLE.
	/// </summary>
	public AlertPanelScript ShowTutorialPanel(string title, string desc, bool needToDelayClose = true)
	{
		AlertPanelScript panel = PanelModel.instance.CreateAlertPanel(desc);
		if (needToDelayClose)
		{
			panel.SetNotClosableForDuration(ServerVarsModel.tutorialCloseTime);
		}
		if (title.Length < 1)
		{
			panel.SetTitle("TUTORIAL_TITLE");
		}
		else
		{
			panel.SetTitle(title);
		}
		panel.SetYesButtonText("OKAY");
		return panel;
	}
	
	/// <summary>
	/// Same setup as ShowTutorialPanel with the default title and the close delay, but the message
	/// comes from a fixed localized key.
	/// </summary>
	public void ShowInactiveProfitTutorialPanel()
	{
		string message = LocalizationModel.GetLocalizedString("TUTORIAL_INACTIVE_GOLD_ANDROID");
		AlertPanelScript panel = PanelModel.instance.CreateAlertPanel(message);
		panel.SetNotClosableForDuration(ServerVarsModel.tutorialCloseTime);
		panel.SetTitle("TUTORIAL_TITLE");
		panel.SetYesButtonText("OKAY");
	}
	
	/// <summary>
	/// Skill flags are stored under "skill" plus the enum name, e.g. skillAutoTap, matching the
	/// keys LoadSaveDictGlobal reads.
	/// </summary>
	public SaveDict GetSaveDictGlobal()
	{
		SaveDict saveDict = new SaveDict();
		saveDict.Add("hasDoneUnlockableTutorial", this.hasDoneUnlockableTutorial);
		saveDict.Add("hasDoneBusinessTutorial", this.hasDoneBusinessTutorial);
		saveDict.Add("hasDonePrestigeTutorial", this.hasDonePrestigeTutorial);
		saveDict.Add("hasDoneCountryLeaderboardTutorial", this.hasDoneCountryLeaderboardTutorial);
		
		foreach (KeyValuePair<SkillID, bool> skillTutorial in this.completedSkillTutorials)
		{
			saveDict.Add("skill" + skillTutorial.Key, skillTutorial.Value);
		}
		
		return saveDict;
	}
	
	public void LoadSaveDictGlobal (SaveDict saveDict)
	{
		// Each flag falls back to its current value when its key is missing, so a save without
		// that key leaves the flag as it was.
		this.hasDoneUnlockableTutorial	= saveDict.GetValueOrDefault<bool>("hasDoneUnlockableTutorial", this.hasDoneUnlockableTutorial);
		this.hasDoneBusinessTutorial = saveDict.GetValueOrDefault<bool>("hasDoneBusinessTutorial", this.hasDoneBusinessTutorial);
		this.hasDonePrestigeTutorial = saveDict.GetValueOrDefault<bool>("hasDonePrestigeTutorial", this.hasDonePrestigeTutorial);
		this.hasDoneCountryLeaderboardTutorial = saveDict.GetValueOrDefault<bool>("hasDoneCountryLeaderboardTutorial", this.hasDoneCountryLeaderboardTutorial);
		
		// Rebuilt with exactly these five skills, each false unless saved as true; a skill not
		// listed here gets no finger tutorial and is not saved.
		this.completedSkillTutorials = new Dictionary<SkillID, bool>();
		this.completedSkillTutorials.Add(SkillID.AutoTap, saveDict.GetValueOrDefault<bool>("skill" + SkillID.AutoTap, false));
		this.completedSkillTutorials.Add(SkillID.BurstCash, saveDict.GetValueOrDefault<bool>("skill" + SkillID.BurstCash, false));
		this.completedSkillTutorials.Add(SkillID.BusinessDuration, saveDict.GetValueOrDefault<bool>("skill" + SkillID.BusinessDuration, false));
		this.completedSkillTutorials.Add(SkillID.CritChance, saveDict.GetValueOrDefault<bool>("skill" + SkillID.CritChance, false));
		this.completedSkillTutorials.Add(SkillID.SuperTap, saveDict.GetValueOrDefault<bool>("skill" + SkillID.SuperTap, false));
	}
}
