/*
 * Plays the game through its command interface against a game server started in-process, checking
 * tech packs, prestige, war results, the country leaderboard and a second world by clicks and
 * on-screen text. Start starts the server on first use, then a client on a fresh or given data
 * folder; xUnit builds a new instance per test, so each test gets its own server, which Dispose
 * stops. Helpers chain commands with '|' and Run fails on the first non-empty reply.
 * AssertBonusTotals rebuilds every bonus from its sources, and OtherPlayer adds rivals through the
 * server's HTTP API.
 */
using static TestGame;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>Jobs 13-17 (tech cards, prestige, war results, global leaderboard, new worlds) from the start, against a
/// game server stand-in started here (war results ready at once, seeded card draws), and the rules they rest on.</summary>
[Collection("game")]
public class Jobs13to17Tests : IDisposable
{
	/// <summary>
	/// Null until the first Start; a reload in the same test reuses it, so the reloaded client sees
	/// the same server-side state.
	/// </summary>
	RunningGameServer server;
	static CountryModel C => CountryModel.instance;

	public void Dispose() { if (server != null) server.Stop(); }

	/// <summary>A new game in test mode (its test panel grants money and diamonds), named; again with data: a reload.</summary>
	Commands Start(string data = null)
	{
		// With no InfoDocs folder found, the Resources/InfoDocs folder under the test output is
		// used. The fixed seed keeps card draws the same from run to run, which the exact card
		// counts asserted below depend on.
		if (server == null) server = GameServer.Start(new GameServerOptions { InfoDocsFolder = GameServerProgram.FindInfoDocs() ?? System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "InfoDocs"), CalcSeconds = 0, Seed = 12345 });
		Engine.LogWriter = null;
		// A null data folder means a brand new save; a given folder is loaded as it stands.
		Commands g = HostGame.Start(new HostOptions { DataPath = data ?? TestGame.NewDataFolder(), Server = server.Url, TestMode = true });
		// A reload only waits because the name panel is already answered. A caller that passes a
		// fresh folder must click it itself, as BonusTotals_AfterTechCards_APrestige_AndAReload
		// does.
		Run(g, data == null ? "wait 2|click NameInputPanel(Clone)/yesButton" : "wait 2");
		return g;
	}

	static void Run(Commands g, string lines)
	{
		// Each command must answer with an empty string, so the first one that reports anything
		// fails the test at that command.
		foreach (string c in lines.Split('|')) Assert.Equal("", g.Run(c));
	}

	/// <summary>The test panel's "+money" (money x1000 + 100) or "+diamond" (200) n times.</summary>
	static void TestPanel(Commands g, string button, int n)
	{
		// For button1 and n = 2 this builds "click testButton|click
		// TestButtons(Clone)/button1|click TestButtons(Clone)/button1|click
		// TestButtons(Clone)/closeButton|wait 1".
		Run(g, "click testButton|" + string.Join("|", Enumerable.Repeat("click TestButtons(Clone)/" + button, n)) + "|click TestButtons(Clone)/closeButton|wait 1");
	}

	/// <summary>600 diamonds from the test panel, then the Techs tab's pack (500) bought.</summary>
	static void BuyPack(Commands g)
	{
		// Three presses give 3 × 200 = 600 diamonds, enough for the 500-diamond pack with 100
		// left.
		TestPanel(g, "button2", 3);
		Run(g, "click TechTab|click buyTechButton|click AlertPanel(Clone)/yesButton|wait 2");
	}


	static void OpenPrestigePanel(Commands g)
	{
		// When the player row's name is not shown, the Tap tab is opened first so its prestige
		// button exists to click.
		if (Shown(g, "PlayerListItem/nameText") == null) Run(g, "click TapTab");
		Run(g, "click PlayerListItem/prestigeButton|wait 1");
	}

	/// <summary>The prestige button, the panel's prestige button, then the confirmation's yes (reset) or no (paid, keep progress).</summary>
	static void Prestige(Commands g, string confirm)
	{
		OpenPrestigePanel(g);
		// The 12-second wait lets the prestige run through before callers read money, counts and
		// bonuses.
		Run(g, "click PrestigePanel(Clone)/prestigeButton|wait 1|click PrestigeConfirmationPanel(Clone)/" + confirm + "|wait 12");
	}

	/// <summary>Every bonus total as its sources make it: the tech cards' amounts, and prestige and country bonus on all profit.</summary>
	static void AssertBonusTotals()
	{
		foreach (BonusType t in Enum.GetValues(typeof(BonusType)))
		{
			// Only AllProfit starts from the two percentages, as factors. With prestigeBonus
			// 170.13 and countryBonus 3 it is 2.7013 × 1.03 ≈ 2.7823; every other type starts at
			// 1.
			double expected = t == BonusType.AllProfit ? (1 + C.prestigeBonus * 0.01f) * (1 + C.countryBonus * 0.01f) : 1;
			foreach (int id in TechModel.instance.allTechCardsOrdered)
			{
				TechInfo ti = TechModel.instance.GetTechInfo(id);
				// Every card of the full ordered list is multiplied in, once for each bonus slot
				// whose type matches t.
				for (int i = 0; i < ti.numBonusTypes; i++) if (ti.bonusType[i] == t) expected *= ti.amount[i];
			}
			// The check is on the ratio, within one part in 100000, so float rounding in the model
			// does not fail it.
			Assert.True(Math.Abs(BonusModel.instance.GetBonus(t) / expected - 1) < 1e-5, t + ": " + BonusModel.instance.GetBonus(t) + " != " + expected);
		}
	}

	/// <summary>Another player, of another device, registered in country and prestiged at netWorth.</summary>
	void OtherPlayer(string country, double netWorth)
	{
		HttpClient http = new HttpClient();
		JsonNode Post(string path, JsonObject body, string token)
		{
			// A local function so every call shares one HttpClient; the body is sent as the JSON
			// text of the object.
			HttpRequestMessage m = new HttpRequestMessage(HttpMethod.Post, server.Url + path) { Content = new StringContent(body.ToJsonString()) };
			if (token != null) m.Headers.TryAddWithoutValidation("Authorization", "token " + token);
			// Send blocks, and the reply is parsed without checking its status.
			return JsonNode.Parse(http.Send(m).Content.ReadAsStringAsync().Result);
		}
		// The ad_id holds the country, so each rival counts as a different device.
		JsonNode p = Post("/player/register", new JsonObject { ["ad_id"] = "other" + country, ["country_code"] = country }, null);
		// The player_id and auth_token from the registration reply identify the rival, and its net
		// worth is reported as a first prestige in world 0.
		Post("/war/prestige", new JsonObject { ["player_id"] = (string)p["player_id"], ["world"] = 0, ["prestige_count"] = 0, ["net_worth"] = netWorth }, (string)p["auth_token"]);
	}

	[Fact]
	public void Job13_TechPackForDiamonds_RevealedInTheGrid_ShowAll_CardInfo_BonusesApplied()
	{
		Commands g = Start();
		BuyPack(g);
		TechModel tm = TechModel.instance;
		// One pack gives five cards, and the server records the 500 diamonds spent.
		Assert.Equal(5, tm.techCardReceivedCount);
		Assert.Equal(500, (int)IAPModel.instance.diamondSpentServer);
		Assert.Equal("Cards: 5", Shown(g, "TechPanel/totalCardsText"));
		Assert.Contains("NewTechsPanel(Clone)/collectButton [button]", g.Run("screen"));
		Run(g, "click collectButton|wait 3");
		int first = tm.allOwnedTechCards.Keys.First();
		Assert.Equal(tm.GetTechInfo(first).GetCardName(), Shown(g, "TechCardAnimationParent/TechCardAnimation(Clone)/cardName"));
		// One touch per card steps through the five reveal animations.
		for (int i = 0; i < 5; i++) Run(g, "click touchButton|wait 3");
		string s = g.Run("screen");
		Assert.DoesNotContain("TechCardAnimation", s);
		foreach (int id in tm.allOwnedTechCards.Keys) Assert.Contains("TechCardItemPrefab_Tech" + id + "/techCardButton", s);
		Run(g, "click TechCardItemPrefab_Tech" + first + "/techCardButton");
		Assert.Equal(tm.GetTechInfo(first).GetCardName(), Shown(g, "PanelRoot/TechCardAnimation(Clone)/cardName"));
		Assert.Equal("Lv." + tm.GetTechInfo(first).level, Shown(g, "PanelRoot/TechCardAnimation(Clone)/cardLevel"));
		Run(g, "click touchButton|click showAllTechButton");
		// The show-all panel must list a button for every card in the game, owned or not.
		Assert.Equal(tm.allTechCardsOrdered.Count, g.Run("screen").Split('\n').Count(l => l.Contains("TechCardPanelAll(Clone)") && l.EndsWith("techCardButton [button]")));
		AssertBonusTotals();
	}

	[Fact]
	public void Job14_PrestigeResetsTheWorldWithTheBonus_RankShown_PaidPrestigeKeepsProgress()
	{
		Commands g = Start();
		TestPanel(g, "button1", 5);
		OpenPrestigePanel(g);
		// Consistent with the formulas asserted at the end of this test: a net worth near 1.005e14
		// gives 1200 × √(1.005e14 / 5e15) ≈ 170.13 and 10 × log10(1.005e14) ≈ 140.02.
		Assert.Equal("170.13", Shown(g, "PrestigePanel(Clone)/prestigeBonusText"));
		Assert.Equal("140.02", Shown(g, "PrestigePanel(Clone)/armySentText"));
		List<PlayerAnimationStateMachine.States> states = new List<PlayerAnimationStateMachine.States>();
		// Records every finished animation state, so the prestige animation can be shown to have
		// played.
		PlayerController.instance.stateMachine.OnStateFinished += states.Add;
		Run(g, "click PrestigePanel(Clone)/bigCloseButton");
		Prestige(g, "yesButton");
		Assert.Contains(PlayerAnimationStateMachine.States.Prestige, states);
		Assert.Equal("$0", Shown(g, "HUD/moneyText"));
		Assert.Equal(1, C.prestigeCount);
		Assert.Equal(170.13, C.prestigeBonus, 2);
		Assert.Equal(140.02, C.armySent, 2);
		// With the fixed seed, the first prestige brings three tech cards.
		Assert.Equal(3, TechModel.instance.techCardReceivedCount);
		AssertBonusTotals();
		Assert.DoesNotContain("Tell Sam", g.Run("screen"));
		OpenPrestigePanel(g);
		// The player is the only one on this server, so it is in the top 1%.
		Assert.Equal("Top 1%", Shown(g, "PrestigePanel(Clone)/percentileText"));
		Run(g, "click PrestigePanel(Clone)/bigCloseButton");
		// the new world's business row counts down again after a collect
		PlayerModel.instance.AddMoney(5);
		Run(g, "click BusinessTab|wait 1|click BusinessRow(Clone)/upgradeButton|wait 6|click BusinessRow(Clone)/infoButton|wait 0.2");
		Assert.Equal("00:00:00", Shown(g, "BusinessRow(Clone)/timerBarText"));

		TestPanel(g, "button1", 6);
		// The diamonds pay for the paid prestige; the 200 checked below is what it cost.
		TestPanel(g, "button2", 1);
		string money = Shown(g, "HUD/moneyText");
		double netWorth = PlayerModel.instance.netWorth;
		// The no button prestiges for diamonds and keeps progress, so the money text stays as it
		// was.
		Prestige(g, "noButton");
		Assert.Equal(money, Shown(g, "HUD/moneyText"));
		Assert.Equal(2, C.prestigeCount);
		// The bonus adds the new amount to the earlier 170.13, while armySent is replaced by the
		// new 10 × log10(netWorth) rather than summed.
		Assert.Equal(170.13 + 1200 * Math.Sqrt(netWorth / 5e15), C.prestigeBonus, 2);
		Assert.Equal(10 * Math.Log10(netWorth), C.armySent, 6);
		Assert.Equal(200, (int)IAPModel.instance.diamondSpentServer);
	}

	[Fact]
	public void Job15_WarEnded_PrestigeButtonFetchesResults_WarScene_ResultsPanel_CountryBonusApplied()
	{
		Commands g = Start();
		TestPanel(g, "button1", 5);
		Prestige(g, "yesButton");
		// The server settles the war at once rather than on its schedule.
		server.EndWarNow();
		// The war's end, reported by the prestige, is passed on the client's clock.
		C.SetWarEndsAt(GHTime.currentTimeUTC.AddMinutes(-10));
		Assert.True(C.needToShowWarResults);
		OpenPrestigePanel(g);
		Assert.Equal("The war is over", Shown(g, "ActivateWarPanel(Clone)/title"));
		Assert.Equal(3, (double)C.countryBonus);
		// From three cards after the prestige to six: the war results brought three more.
		Assert.Equal(6, TechModel.instance.techCardReceivedCount);
		AssertBonusTotals();
		// Yes plays the war scene, and its back button leads to the results panel.
		Run(g, "click ActivateWarPanel(Clone)/yesButton|wait 12");
		Assert.Contains("WarLWF(Clone)/backButton [button]", g.Run("screen"));
		Run(g, "click WarLWF(Clone)/backButton|wait 5");
		Assert.Equal("Country bonus: 3%", Shown(g, "WarResultsPanel(Clone)/countryBonusText"));
		Assert.Equal("You sent 140.02 soldiers", Shown(g, "WarResultsPanel(Clone)/selfArmySentText"));
		// No other player is registered, so the player's country ranks first.
		Assert.Contains("#1", Shown(g, "WarResultsPanel(Clone)/countryRankText"));
	}

	[Fact]
	public void Job16_CountryButton_CountriesRankedWithMedals_OwnCountryHighlighted()
	{
		Commands g = Start();
		TestPanel(g, "button1", 5);
		Prestige(g, "yesButton");
		// France's net worth is far above the player's, and Germany's is below it, so the player's
		// country lands between them.
		OtherPlayer("FR", 1e20);
		OtherPlayer("DE", 3e13);
		server.EndWarNow();
		Run(g, "click countryButton|wait 1");
		string s = g.Run("screen");
		Assert.Contains("GlobalLeaderboardListItem(Clone)/countryText: France", s);
		Assert.Contains("GlobalLeaderboardListItem(Clone)#2/countryText: United States", s);
		Assert.Contains("GlobalLeaderboardListItem(Clone)#3/countryText: Germany", s);
		Assert.Contains("GlobalLeaderboardListItem(Clone)#3/rankText: 3", s);
		Assert.Equal("Rank #2", Shown(g, "GlobalLeaderboardPanel(Clone)/rankText"));
		// Second place earns the single silver medal.
		Assert.Equal("0 1 0", Shown(g, "goldMedalText") + " " + Shown(g, "silverMedalText") + " " + Shown(g, "bronzeMedalText"));
		Assert.Equal("Multiplier: x1.02", Shown(g, "multiplierText"));
		// Rows in screen order: only the player's own country, second, has its highlight shown.
		Assert.Equal(new[] { false, true, false }, UnityEngine.Object.FindObjectsOfType<GlobalLeaderboardListItem>().OrderBy(i => i.transform.GetSiblingIndex()).Select(i => i.selfBG.activeSelf));
	}

	[Fact]
	public void Job17_ExpandOnceTheRequirementIsMet_SwitchingLoadsEachWorldsSave()
	{
		Commands g = Start();
		Run(g, "click worldSwitchButton");
		// Before the requirement is met, the world switch panel offers no expand button.
		Assert.DoesNotContain("expandButton", g.Run("screen"));
		Run(g, "click WorldSwitchMask/closeButton");
		// Forty-two +money presses are enough for the requirement, and the money is kept to
		// compare after switching back.
		TestPanel(g, "button1", 42);
		string money = Shown(g, "HUD/moneyText");
		Run(g, "click worldSwitchButton|click expandButton|wait 1");
		Assert.True(C.world2Unlocked);
		Assert.Contains("/text: A new world is unlocked!", g.Run("screen"));
		Run(g, "wait 10");
		Assert.Equal(WorldID.World2, GameModel.instance.currentWorld);
		// The new world starts from its own empty save.
		Assert.Equal("$0", Shown(g, "HUD/moneyText"));
		Run(g, "click worldSwitchButton|click world1Button|wait 10");
		Assert.Equal(WorldID.World1, GameModel.instance.currentWorld);
		// Switching back loads world 1's save, so its money is shown again.
		Assert.Equal(money, Shown(g, "HUD/moneyText"));
	}

	[Fact]
	public void PrestigePanel_RankFromTheCountryLeaderboard()
	{
		Start();
		// Thresholds by top_n: 1% at 1000 soldiers, 5% at 500, 10% at 300, 25% at 200, 50% at 100,
		// 100% at 10.
		List<object> board = new[] { 1, 5, 10, 25, 50, 100 }.Zip(new[] { 1000, 500, 300, 200, 100, 10 }, (n, a) => (object)new Dictionary<string, object> { ["top_n"] = n, ["score"] = a }).ToList();
		// 250 soldiers reach the 25% tier, and 300 − 250 = 50 more reach 10%. 5 soldiers still
		// show Top 100% while the hint aims at 50% (100 − 5 = 95). 0 hides the percentile and asks
		// for 100. 1000 is the top tier, so no hint is shown.
		foreach ((double army, string top, string more) in new[] { (1000.0, "Top 1%", null), (250.0, "Top 25%", "Send 50 more soldiers to reach the top 10%!"), (5.0, "Top 100%", "Send 95 more soldiers to reach the top 50%!"), (0.0, null, "Send 100 more soldiers to reach the top 50%!") })
		{
			C.armySent = army;
			PrestigePanelScript p = PanelModel.instance.CreatePrestigePanel();
			p.InitPanelData(new Dictionary<string, object> { ["leaderboard"] = board });
			Assert.Equal(top, p.percentileText.gameObject.activeSelf ? p.percentileText.text : null);
			Assert.Equal(more, p.sendMoreArmyText.gameObject.activeSelf ? p.sendMoreArmyText.text : null);
			// Destroyed so each case reads only its own panel.
			UnityEngine.Object.Destroy(p.gameObject);
		}
	}

	[Fact]
	public void WarResultsWanted_OnceAWarEndedUnviewed_OnAnyDayAndHour()
	{
		Start();
		// The private static offset that GHTime adds to the clock; setting it moves currentTimeUTC
		// to any moment, and the finally block sets it back to zero.
		System.Reflection.FieldInfo offset = typeof(GHTime).GetField("timeOffset", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
		try
		{
			// The war's day (Sunday) before and after its end at 12:09, and midweek.
			foreach (string[] at in new[] { new[] { "2026-12-13T10:00:00", "2026-12-13T12:09:00" }, new[] { "2026-12-13T13:00:00", "2026-12-20T12:09:00" }, new[] { "2026-12-16T08:00:00", "2026-12-20T12:09:00" } })
			{
				string utc = at[0];
				// Offset = target − now, so currentTimeUTC reads the target time.
				offset.SetValue(null, DateTime.Parse(utc) - DateTime.UtcNow);
				DateTime now = GHTime.currentTimeUTC;
				C.lastWarViewed = now.AddMinutes(-1);
				// With no reported end, nextWarEndTime falls back to the weekly schedule: the same
				// day while the end time is still ahead, otherwise the following Sunday.
				C.SetWarEndsAt(DateTime.MaxValue);
				Assert.Equal(DateTime.Parse(at[1]), C.nextWarEndTime);
				Assert.False(C.needToShowWarResults, utc);
				C.lastWarViewed = now;
				// A reported end that has passed makes results wanted even though the last view
				// came after it.
				C.SetWarEndsAt(now.AddMinutes(-10));
				Assert.True(C.needToShowWarResults, utc);
				C.lastWarViewed = now.AddMinutes(-1);
				C.SetWarEndsAt(DateTime.MaxValue);
				Assert.False(C.needToShowWarResults, utc);
				// A view eight days back is older than the last weekly end at any day and hour, so
				// results are wanted again.
				C.lastWarViewed = now.AddDays(-8);
				C.SetWarEndsAt(DateTime.MaxValue);
				Assert.True(C.needToShowWarResults, utc);
			}
		}
		finally { offset.SetValue(null, TimeSpan.Zero); }
	}

	[Fact]
	public void BonusTotals_AfterTechCards_APrestige_AndAReload()
	{
		string data = TestGame.NewDataFolder();
		Commands g = Start(data);
		// The data folder is fresh, so the reload-style Start left the name panel open.
		Run(g, "click NameInputPanel(Clone)/yesButton");
		BuyPack(g);
		TestPanel(g, "button1", 5);
		Prestige(g, "yesButton");
		Run(g, "quit");
		Start(data);
		// Eight cards: five from the pack and three from the prestige, kept through the reload.
		Assert.Equal(8, TechModel.instance.techCardReceivedCount);
		AssertBonusTotals();
	}

	[Fact]
	public void ServerError_ReachesTheCallerWithItsCode()
	{
		Commands g = Start();
		ServerResponse r = null;
		// A fresh player's prestige call gets a server error, and the callback receives it while
		// the client runs.
		ServerAPI.Prestige(false, x => r = x);
		g.Run("wait 1");
		Assert.False(r.IsSuccess);
		Assert.Equal("400", r.ErrorCode);
	}
}
