/*
 * Drives the game through text commands (clicks, taps, key presses, waits, quits) and checks the
 * result in the screen dump, the logs and the model singletons: tutorial fingers and the alerts
 * that show once, the player's registration and sync with the game server, menu tabs and their
 * badges, and the test-mode tools. Every test keeps its running game in the field g, and the small
 * helpers send their commands to it. A restart is a quit followed by TestGame.Start on the same
 * data folder, so the asserts after it see only what was saved.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Jobs 27-30 (tutorials, account, menu bar, test mode) and issue 7's start against the server stand-in.</summary>
[Collection("game")]
public class Jobs27to30Tests
{
	/// <summary>
	/// The hand's path under whatever it points at. Asserts prefix it with a control's path, so
	/// "MenuBar/TapTab/" + Finger passes only while the finger sits on that tab.
	/// </summary>
	const string Finger = "TutorialFinger(Clone)/hand";
	/// <summary>
	/// Reassigned on each start or restart. The helpers use whichever game it holds, so after a
	/// quit it must be set again before any Run.
	/// </summary>
	Commands g;

	/// <summary>
	/// Runs the lines in order and ignores their output.
	/// </summary>
	void Run(params string[] lines) { foreach (string l in lines) g.Run(l); }
	string Screen() { return g.Run("screen"); }
	void Taps(int n) { for (int i = 0; i < n; i++) Run("tap", "wait 0.1"); }
	/// <summary>
	/// Opens the test panel, presses the numbered buttons in the order given (TestButton(1, 1, 1,
	/// 1) presses button1 four times), then closes the panel. It needs a game started in test mode,
	/// because testButton is missing outside it.
	/// </summary>
	void TestButton(params int[] buttons)
	{
		Run("click testButton");
		foreach (int b in buttons) Run("click TestButtons(Clone)/button" + b);
		Run("click TestButtons(Clone)/closeButton");
	}
	/// <summary>
	/// Regex.Escape keeps the parentheses and dots in names like "AlertPanel(Clone)" literal.
	/// Matches do not overlap, so Count("a(b a(b", "a(b") is 2.
	/// </summary>
	static int Count(string s, string part) { return Regex.Matches(s, Regex.Escape(part)).Count; }

	[Fact]
	public void Job27_TutorialFingersAndTheSkillAlertShowOnce()
	{
		string data = TestGame.NewDataFolder();
		g = TestGame.Start(data, true);
		Run("wait 1", "click NameInputPanel(Clone)/yesButton");
		Taps(21);
		Run("wait 1");
		Assert.Contains("MenuBar/TapTab/" + Finger, Screen());
		Run("click TapTab");
		Assert.Contains("PlayerListItem/upgradeButton/" + Finger, Screen());
		// The second TapTab click closes the panel again, and the finger must be gone from the
		// whole screen, not only from the button.
		Run("click PlayerListItem/upgradeButton", "click TapTab");
		Assert.DoesNotContain(Finger, Screen());
		Taps(50);
		Run("wait 1");
		Assert.Contains("MenuBar/BusinessTab/" + Finger, Screen());
		Run("click BusinessTab");
		Assert.Contains("BusinessRow(Clone)/upgradeButton/" + Finger, Screen());
		Run("click BusinessRow(Clone)/upgradeButton", "click BusinessTab");
		Assert.DoesNotContain(Finger, Screen());

		// The first skill: unlocking Burst Cash points at its button, whose first click explains it.
		TestButton(1);
		// "#2" picks the second of the rows that share the name UnlockableRow(Clone).
		Run("click TapTab", "click UnlockableRow(Clone)#2/buyButton", "wait 0.5");
		Assert.Contains("HUD/SkillBurstCash/" + Finger, Screen());
		Run("click SkillBurstCash/skillButton");
		string s = Screen();
		Assert.DoesNotContain(Finger, s);
		Assert.Contains("AlertPanel(Clone)/description: New skill unlocked!", s);
		Run("click AlertPanel(Clone)/yesButton");
		// The OK on the explaining alert is what uses the skill, so its status has moved on to
		// OnCooldown.
		Assert.Equal(SkillStatus.OnCooldown, SkillModel.instance.GetSkillInfo(SkillID.BurstCash).status);

		// The first prestige chance (net worth past moneyForPrestigeTutorial).
		TestButton(1, 1, 1, 1);
		Run("wait 2");
		Assert.Contains("MenuBar/TapTab/" + Finger, Screen());
		Run("click TapTab");
		Assert.Contains("PlayerListItem/prestigeButton/" + Finger, Screen());
		Run("click prestigeButton");
		Assert.DoesNotContain(Finger, Screen());

		// Each once: after a restart no finger comes back and the skill is used without the alert.
		Run("quit");
		g = TestGame.Start(data, true);
		// The wait lets the loaded game finish starting before the keys and the click.
		Run("wait 3", "key LeftAlt+LeftShift+R", "click SkillBurstCash/skillButton");
		s = Screen();
		Assert.DoesNotContain(Finger, s);
		Assert.DoesNotContain("New skill unlocked!", s);
		Assert.Equal(SkillStatus.OnCooldown, SkillModel.instance.GetSkillInfo(SkillID.BurstCash).status);
	}

	[Fact]
	public void CountryLeaderboardTutorialShowsOnceAlsoAcrossARestart()
	{
		string data = TestGame.NewDataFolder();
		g = TestGame.Start(data);
		Run("wait 1", "click NameInputPanel(Clone)/yesButton", "click countryButton", "wait 1", "click countryButton", "wait 1");
		// Exactly one match, although the panel was opened twice: the second opening shows no
		// tutorial text.
		Assert.Equal(1, Count(Screen(), "The war ends in"));
		Run("quit");
		g = TestGame.Start(data);
		Run("wait 1", "click countryButton", "wait 1");
		Assert.DoesNotContain("The war ends in", Screen());
	}

	/// <summary>Issue 7: the start registers the player, syncs the time and fetches the documents' hashes (logged in test mode).</summary>
	[Fact]
	public void StartAgainstTheServerStandInRegistersSyncsTimeAndFetchesDocumentHashes()
	{
		string data = TestGame.NewDataFolder();
		g = TestGame.Start(data, true);
		Run("wait 2");
		AccountModel a = AccountModel.instance;
		// All log values are joined into one string so that the substring and pattern checks can
		// look across every entry.
		string logs = string.Join("\n", Engine.Logs.Select(l => l.Value));
		Assert.Contains("Registered player " + a.playerID + " (US)", logs);
		Assert.True(GHTime.instance.IsTimeSyncedToServer());
		// The server_time response has to be logged with success=True, not just requested.
		Assert.Matches("ServerResponse: url=\\S*/server_time.*success=True", logs);
		// Every name in SERVER_INFO_FILES needs its own entry in the info_files response, with a
		// 32-digit lowercase hex hash.
		foreach (string doc in GHConst.SERVER_INFO_FILES)
			Assert.Matches("ServerResponse: url=\\S*/info_files.*\"" + doc + "\":\\{\"hash\":\"[0-9a-f]{32}\"", logs);
		// The server takes the id and token it handed out: the sync with them succeeds.
		Assert.True(a.IsSyncedToServer());
	}

	[Fact]
	public void Job28_AccountIsRegisteredAndSyncedChangesCountryAndDownloadsProgress()
	{
		string data = TestGame.NewDataFolder();
		g = TestGame.Start(data, true);
		Run("wait 2", "click NameInputPanel(Clone)/yesButton");
		AccountModel a = AccountModel.instance;
		Assert.True(a.IsSyncedToServer());
		Assert.Contains("ID:" + a.GetShortPlayerID() + "(R)", Screen());
		Run("click optionsButton");
		// The version text ends in a colon followed by the account's support code.
		Assert.Matches("OptionPanel\\(Clone\\)/versionText: v\\S*:" + a.supportCode, Screen());
		Run("click OptionPanel(Clone)/bigCloseButton");

		// Test button 15 changes the country, and the log then names the account's new
		// countryCode.
		TestButton(15);
		Run("wait 1");
		Assert.Contains("Country changed to " + a.countryCode, string.Join("\n", Engine.Logs.Select(l => l.Value)));

		// Download progress (test key): the server's figures replace this device's worlds.
		TestButton(1);
		Run("wait 0.2");
		// Test button 1 has just given $100. The test key then downloads the server's progress,
		// which replaces it and brings the money back to $0.
		Assert.Contains("moneyText: $100", Screen());
		Run("key LeftAlt+LeftShift+Alpha1", "wait 1");
		Assert.Contains("moneyText: $0", Screen());

		// A restart keeps the player: it syncs, and registers no one new.
		string id = a.playerID;
		Run("quit");
		g = TestGame.Start(data, true);
		Run("wait 2");
		Assert.Equal(id, AccountModel.instance.playerID);
		Assert.True(AccountModel.instance.IsSyncedToServer());
		// No request to /player/register was logged after the restart, so the stored player ID was
		// reused.
		Assert.DoesNotContain(Engine.Logs, l => l.Value.Contains("/player/register"));
	}

	[Fact]
	public void Job29_TabsOpenAndCloseTheirPanelsAndTheBusinessBadgeCounts()
	{
		// With no arguments the game starts outside test mode, in a fresh data folder.
		g = TestGame.Start();
		Run("wait 1", "click NameInputPanel(Clone)/yesButton");
		Assert.DoesNotContain("BusinessRow", Screen());
		Run("click BusinessTab");
		// A "#10" row means that at least ten business rows are listed.
		Assert.Contains("BusinessScrollList/BusinessRow(Clone)#10/upgradeButton", Screen());
		Run("click TapTab", "wait 1");
		string s = Screen();
		Assert.DoesNotContain("BusinessRow", s);
		Assert.Contains("TapScrollList/PlayerListItem/upgradeButton", s);
		Run("click TapPanel/CloseButton", "wait 1");
		// No "ScrollView/" anywhere means that no tab panel is left open.
		Assert.DoesNotContain("ScrollView/", Screen());
		Run("click PerksTab");
		Assert.Contains("PerksScrollList/MakeItRainPerk/buyButton", Screen());
		// Clicking the open tab a second time closes it.
		Run("click PerksTab", "wait 1");
		Assert.DoesNotContain("ScrollView/", Screen());
		Run("click TechTab");
		Assert.Equal(Tab.Techs, HUD.instance.menuBar.GetActiveTab());

		Taps(10);
		Run("wait 1");
		// The ten taps leave enough money for exactly one business not yet bought, so the badge
		// counts 1.
		Assert.Contains("MenuBar/BusinessTab/Badge/Count: 1", Screen());
	}

	[Fact]
	public void BadgesCountAffordableNewBusinessesTheLeadingUnlockablesAndNewTechCards()
	{
		g = TestGame.Start(null, true);
		// The unlockable rows follow the money once the Tap tab has shown them.
		Run("wait 1", "click NameInputPanel(Clone)/yesButton", "click TapTab", "click TapTab");
		TestButton(1, 1, 3);
		Run("wait 1.1");
		string s = Screen();
		Assert.Contains("BusinessTab/Badge/Count: 4", s);
		Assert.Contains("TapTab/Badge/Count: 3", s);
		Assert.Contains("TechTab/Badge/Count: 1", s);
		// Buying one business drops its badge from 4 to 3. Opening the Tech tab clears its badge
		// and shows the new tech cards.
		Run("click BusinessTab", "click BusinessRow(Clone)/upgradeButton", "click TechTab", "wait 1.1");
		s = Screen();
		Assert.Contains("BusinessTab/Badge/Count: 3", s);
		Assert.DoesNotContain("TechTab/Badge", s);
		Assert.Contains("NewTechsPanel(Clone)", s);
		TestButton(8);
		Run("wait 1.1");
		// After test button 8 and the wait, no tab shows a badge at all.
		Assert.DoesNotContain("Badge", Screen());
	}

	[Fact]
	public void Job30_TestModeButtonKeysExceptionAlertDebugTextAndFps()
	{
		g = TestGame.Start(null, true);
		Run("wait 1", "click NameInputPanel(Clone)/yesButton");
		string s = Screen();
		Assert.Contains("HUD/debugText: serverVars:", s);
		Assert.Contains("HUDFPS(Clone)/FPSText: 60.00 FPS", s);
		Run("click testButton");
		Assert.Contains("TestButtons(Clone)/text9: Crash", Screen());
		// The same exception twice shows one alert.
		Run("click TestButtons(Clone)/button1", "click TestButtons(Clone)/button9", "click TestButtons(Clone)/button9", "key LeftAlt+Alpha8", "key LeftAlt+Alpha3", "wait 3");
		s = Screen();
		Assert.Contains("moneyText: $100", s);
		Assert.Equal(1, Count(s, "/title: Exception"));
		Assert.Contains("description: NullReferenceException", s);
		Assert.Contains("description: Would you like to buy 180 diamonds?", s);
		Assert.True(IAPModel.instance.diamonds >= 100);
		Run("click TestButtons(Clone)/button7");
		// Button 7 hides the debug text.
		Assert.DoesNotContain("debugText", Screen());
	}

	[Fact]
	public void OutsideTestModeThereIsNoTestButtonDebugTextFpsOrTestKey()
	{
		g = TestGame.Start();
		// These are the same keys that act in test mode, but here they must change nothing: no
		// alert appears and the diamonds stay at 0.
		Run("wait 1", "key LeftAlt+Alpha8", "key LeftAlt+Alpha3", "wait 3");
		string s = Screen();
		foreach (string part in new[] { "testButton", "debugText", "FPS", "AlertPanel" })
			Assert.DoesNotContain(part, s);
		Assert.Equal(0, (int)IAPModel.instance.diamonds);
	}
}
