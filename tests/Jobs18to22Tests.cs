/*
 * Plays new games through TestGame and checks fairies, the fat cat, the options panel, the rate
 * panel, and stats with achievements, both by clicks and on-screen text and by calling the models
 * directly. Play starts each game with the net worth it is given, so features gated by net worth
 * can be reached without playing up to them. Tests that pass a data folder quit and start again on
 * it to check what the save keeps. Printed captures what the pause command writes, which is where
 * the scheduled notifications show up.
 */
using static TestGame;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 18 to 22 (fairies, fat cat, options, rate game, stats and achievements) and the rules they rest on.</summary>
[Collection("game")]
public class Jobs18to22Tests
{
	/// <summary>A new game past the name panel; net worth as given (a stand-in for playing that far).</summary>
	static Commands Play(double netWorth = 0, string dir = null, bool testMode = false) => Named(netWorth, 2, dir, testMode);

	[Fact]
	public void Job18_TappedFairyDropsAChestThatGivesABonus()
	{
		Commands g = Play(2000);
		FairyScript fairy = null;
		// Polls one second at a time, for up to 130 seconds, until a fairy appears on its own.
		for (int i = 0; i < 130 && fairy == null; i++) { g.Run("wait 1"); fairy = UnityEngine.Object.FindObjectOfType<FairyScript>(); }
		Assert.NotNull(fairy);
		Vector3 p = fairy.transform.position;
		// Invariant formatting keeps a decimal point in the coordinates whatever the machine's
		// culture.
		g.Run(FormattableString.Invariant($"touch {p.x} {p.y}"));
		// Compared with == rather than Assert.Null, because a destroyed engine object compares
		// equal to null while the reference is still set.
		Assert.True(fairy == null);
		Assert.Equal(1, AchievementModel.instance.statsFairyClicked);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<FairyChest>());
		g.Run("wait 2");
		Assert.Contains("FairyNotificationScrollList/FAIRY_", g.Run("screen"));
	}

	[Fact]
	public void Job18_VideoFairyIsWatchedThroughTheAdStandInThenCollected()
	{
		// A net worth of 2e12 allows video fairies; 2000 does not, as the
		// FairyBonusPickFollowsTheRules rows show.
		Commands g = Play(2e12);
		// Fairies are drawn at random, so up to 40 are activated until one of them opens the video
		// panel.
		for (int i = 0; i < 40 && UnityEngine.Object.FindObjectOfType<FairyVideoPanel>() == null; i++)
		{
			FairyController.instance.ActivateRandomFairy();
			g.Run("wait 0.1");
		}
		Assert.Contains("FairyVideoPanel(Clone)/yesButton/yesButtonText: WATCH VIDEO", g.Run("screen"));
		int diamonds = IAPModel.instance.diamonds;
		double money = PlayerModel.instance.money;
		g.Run("click FairyVideoPanel(Clone)/yesButton");
		// The ad takes about a second to finish, after which the same button reads COLLECT.
		g.Run("wait 1.5");
		Assert.Contains("yesButtonText: COLLECT", g.Run("screen"));
		g.Run("click FairyVideoPanel(Clone)/yesButton");
		string screen = g.Run("screen");
		Assert.DoesNotContain("FairyVideoPanel", screen);
		Assert.Matches("FAIRY_(DiamondVideo|MakeItRainVideo)", screen);
		// Which of the two video rewards was drawn decides whether diamonds or money went up.
		Assert.True(IAPModel.instance.diamonds > diamonds || PlayerModel.instance.money > money);
	}

	[Fact]
	public void Job19_FatCatOffersDoubleProfitAndComesBackFromTheOptions()
	{
		// This net worth makes the fat cat available from the start.
		Commands g = Play(2e12);
		Assert.Contains("HUD/FatCatButton [button]", g.Run("screen"));
		g.Run("click FatCatButton");
		Assert.Contains("FatCatVideoPanel(Clone)/title: Fat cat", g.Run("screen"));
		g.Run("click FatCatVideoPanel(Clone)/noButton");
		g.Run("wait 2");
		Assert.DoesNotContain("FatCatButton", g.Run("screen"));
		// Dismissing it schedules a comeback notification, which pause prints.
		string printed = Printed(() => g.Run("pause"));
		Assert.Contains("title=\"The fat cat is back\"", printed);
		g.Run("resume");

		g.Run("click optionsButton");
		// The options button brings back the dismissed fat cat.
		g.Run("click OptionPanel(Clone)/fatCatButton");
		g.Run("click OptionPanel(Clone)/bigCloseButton");
		g.Run("wait 2");
		g.Run("click FatCatButton");
		g.Run("click FatCatVideoPanel(Clone)/yesButton");
		g.Run("wait 1.5");
		string screen = g.Run("screen");
		Assert.DoesNotContain("FatCat", screen);
		// Accepting doubles profit per tap from $1 to $2.
		Assert.Contains("PlayerStats/profitPerTap: $2", screen);
	}

	[Fact]
	public void Job20_OptionsPanelSwitchesSoundMusicNotificationsAndVideos()
	{
		Commands g = Play();
		g.Run("click optionsButton");
		string screen = g.Run("screen");
		foreach (string s in new[] { "volumeOnOffText: MEDIUM", "musicOnOffText: LOW", "notificationOnOffText: On", "fairyOnOffText: On", "fatCatText: Bring back the fat cat", "rateGameText: Rate the game", "helpButton [button]" })
			Assert.Contains("OptionPanel(Clone)/" + s, screen);
		// Volume is pressed twice, the others once; helpButton also opens the help panel.
		foreach (string b in new[] { "volumeButton", "volumeButton", "musicButton", "notificationButton", "fairyButton", "helpButton" })
			Assert.Equal("", g.Run("click OptionPanel(Clone)/" + b));
		screen = g.Run("screen");
		foreach (string s in new[] { "volumeOnOffText: OFF", "musicOnOffText: MEDIUM", "notificationOnOffText: Off", "fairyOnOffText: Off" })
			Assert.Contains("OptionPanel(Clone)/" + s, screen);
		Assert.Contains("HelpPanel(Clone)/title: Help", screen);
		GameModel m = GameModel.instance;
		// OFF volume is stored as 0 and MEDIUM music as 2.
		Assert.Equal((0, 2, false, false), (m.optionVolume, m.optionMusic, m.optionNotification, m.optionFairyVideoOn));
	}

	[Fact]
	public void Job21_RatingFiveStarsOpensTheStoreFewerShowsTheAlertNoneAHint()
	{
		Commands g = Play();
		// Repeated calls, including a repeated business number, must still open only one rate
		// panel.
		foreach (int business in new[] { 6, 7, 7 }) AdsModel.instance.CheckIfNeedToShowRateGamePanel(business);
		g.Run("wait 0");
		Assert.Single(UnityEngine.Object.FindObjectsOfType<RateGamePanelScript>());
		// Rating with no star picked leaves the panel open with a hint.
		g.Run("click RateGamePanel(Clone)/rateButton");
		Assert.Contains("RateGamePanel(Clone)/tapStartText: Tap a star to rate", g.Run("screen"));
		// Fewer than five stars shows an alert in place of the store and opens no URL.
		g.Run("click RateGamePanel(Clone)/star3");
		g.Run("click RateGamePanel(Clone)/rateButton");
		string screen = g.Run("screen");
		Assert.DoesNotContain("RateGamePanel", screen);
		Assert.Contains("AlertPanel(Clone)/title: Rate us", screen);
		Assert.Empty(Engine.OpenedURLs);

		g.Run("click AlertPanel(Clone)/yesButton");
		g.Run("click optionsButton");
		g.Run("click OptionPanel(Clone)/rateGameButton");
		g.Run("click RateGamePanel(Clone)/star5");
		g.Run("click RateGamePanel(Clone)/rateButton");
		// Five stars open the store page built from the bundle identifier and mark the game as
		// rated.
		Assert.Equal("https://play.google.com/store/apps/details?id=" + GameModel.bundleIdentifier, Assert.Single(Engine.OpenedURLs));
		Assert.True(GameModel.instance.ratedGame);
	}

	[Fact]
	public void Job22_StatsAndAchievementsPanelsShowLifetimeStatsAndRewards()
	{
		Commands g = Play();
		for (int i = 0; i < 3; i++) { g.Run("tap"); g.Run("wait 0.2"); }
		g.Run("click TapTab");
		g.Run("click PlayerListItem/statsButton");
		string screen = g.Run("screen");
		// Stat rows are numbered by their order on screen, and the second holds the tap count.
		Assert.Contains("StatsPanelStat(Clone)#2/statTitleText: Total taps:\n", screen);
		Assert.Contains("StatsPanelStat(Clone)#2/statText: 3\n", screen);
		Assert.Contains("StatsPanelStat(Clone)#19/statTitleText: Days since install:", screen);
		g.Run("click StatsPanel(Clone)/bigCloseButton");
		g.Run("click achievementButton");
		screen = g.Run("screen");
		// The first achievement row shows its progress against 100 and its 10-diamond reward.
		Assert.Contains("AchievementPanel(Clone)/panelScrollRect/StatsPanelStat(Clone)/statText: 0/100  +10 Diamonds", screen);
		Assert.Contains("StatsPanelStat(Clone)#7/statTitleText: Collect 1 tech cards", screen);
		Assert.Contains("StatsPanelStat(Clone)#12/statText: 0/250  +100 Diamonds", screen);
	}

	/// <summary>
	/// The bonuses the pick may offer when no video is allowed; the rows below append Video when it
	/// is allowed.
	/// </summary>
	const string Plain = "Diamond BusinessDuration BurstCash AutoTap CritChance";

	/// <summary>ActivateRandomFairy offers what its conditions allow: videos only with the net worth, the option and the server; a timed bonus not while its skill runs; diamonds while some are left to collect.</summary>
	[Theory]
	[InlineData(2000, true, false, Plain)]
	[InlineData(2e12, false, false, Plain)]
	[InlineData(2e12, true, false, Plain + " Video")]
	[InlineData(2000, true, true, "BurstCash")]
	public void FairyBonusPickFollowsTheRules(double netWorth, bool videosOn, bool saturate, string allowed)
	{
		Commands g = Play(netWorth);
		if (!videosOn) GameModel.instance.SetFairyVideo(false);
		// Saturating leaves BurstCash as the only bonus that may still be picked.
		if (saturate)
		{
			// Adds exactly the diamonds left to collect, so none remain and no diamond fairy can
			// be offered.
			IAPModel.instance.AddDiamond(IAPModel.instance.LocalDiamondsToCollect(), DiamondTransactionType.Local);
			// Each of these running skills rules out its own timed fairy bonus.
			foreach (SkillID s in new[] { SkillID.BusinessDurationFairy, SkillID.AutoTapFairy, SkillID.CritChanceFairy }) SkillModel.instance.ActivateSkill(s);
		}
		HashSet<string> picked = new HashSet<string>();
		for (int i = 0; i < 40; i++)
		{
			FairyController.instance.ActivateRandomFairy();
			// A notification's name minus its prefix is the bonus, such as "FAIRY_BurstCash"
			// giving "BurstCash"; each one is destroyed so the next pass sees only new ones.
			foreach (FairyNotification n in UnityEngine.Object.FindObjectsOfType<FairyNotification>()) { picked.Add(n.name.Replace("FAIRY_", "")); UnityEngine.Object.Destroy(n.gameObject); }
			foreach (FairyVideoPanel v in UnityEngine.Object.FindObjectsOfType<FairyVideoPanel>()) { picked.Add("Video"); UnityEngine.Object.Destroy(v.gameObject); }
			// Lets the destroys take effect before the next draw.
			g.Run("wait 0");
		}
		Assert.Subset(new HashSet<string>(allowed.Split(' ')), picked);
		// Video must appear exactly when the row allows it, not just stay out when it does not.
		Assert.Equal(allowed.Contains("Video"), picked.Contains("Video"));
		// Every row expects BurstCash among the forty draws.
		Assert.Contains("BurstCash", picked);
	}

	/// <summary>FairyModel's fat cat times: the bonus sets the next time by its cooldown, a dismissal sets the comeback in the server's minutes,
	/// the notification waits for the later one, both survive a restart; the options bring it back only when it could come.</summary>
	[Fact]
	public void FatCatTimingFollowsBonusAndDismissalAndSurvivesARestart()
	{
		string dir = TestGame.NewDataFolder();
		Commands g = Play(0, dir);
		FairyModel fm = FairyModel.instance;
		// A net worth of 0 does not make the fat cat available; adding 2e12 in money does.
		Assert.False(fm.IsFatCatBonusAvailable());
		PlayerModel.instance.AddMoney(2e12);
		Assert.True(fm.IsFatCatBonusAvailable());

		fm.StartFatCatBonus();
		float cooldown = SkillModel.instance.GetSkillInfo(SkillID.DoubleProfitVideo).cooldown;
		// The next activation lies one cooldown ahead, with five seconds of slack for the time the
		// calls take.
		Assert.InRange((fm.nextFatCatActivatableTime - DateTime.Now).TotalSeconds, cooldown - 5, cooldown);
		Assert.False(fm.IsFatCatBonusAvailable());
		fm.DismissFatCatBonus();
		Assert.True(fm.IsFatCatDimissed());
		double away = (fm.fatCatdismissedReappearTime - DateTime.Now).TotalSeconds;
		// The comeback lies between the server's minimum and maximum minutes, converted here to
		// seconds.
		Assert.InRange(away, ServerVarsModel.minFatCatComebackTime * 60 - 5, ServerVarsModel.maxFatCatComebackTime * 60);
		string printed = Printed(() => g.Run("pause"));
		// Takes the printed piece after "delay=" that mentions the fat cat and reads the number
		// before its first 's'.
		int delay = int.Parse(printed.Split("delay=").Skip(1).First(s => s.Contains("fat cat")).Split('s')[0]);
		// The notification waits for whichever comes later, the comeback or the cooldown's end.
		Assert.InRange(delay, Math.Max(away, cooldown) - 5, Math.Max(away, cooldown));
		g.Run("resume");
		DateTime next = fm.nextFatCatActivatableTime, back = fm.fatCatdismissedReappearTime;
		g.Run("quit");

		g = Play(0, dir);
		fm = FairyModel.instance;
		// Both times come back exactly as saved.
		Assert.Equal((next, back), (fm.nextFatCatActivatableTime, fm.fatCatdismissedReappearTime));
		g.Run("click optionsButton");
		g.Run("click OptionPanel(Clone)/fatCatButton");
		// The first press leaves it dismissed. Once the fairy option is switched off, a press
		// clears the dismissal and also turns fairy videos back on.
		Assert.True(fm.IsFatCatDimissed());
		g.Run("click OptionPanel(Clone)/fairyButton");
		g.Run("click OptionPanel(Clone)/fatCatButton");
		Assert.False(fm.IsFatCatDimissed());
		Assert.True(GameModel.instance.optionFairyVideoOn);
	}

	/// <summary>Stats count what they should (player skills only, the highest net worth), each reached tier pays its diamonds once, and all of it is kept over a restart.</summary>
	[Fact]
	public void AchievementStatsCountAndTiersPayOnce()
	{
		string dir = TestGame.NewDataFolder();
		Commands g = Play(0, dir);
		AchievementModel am = AchievementModel.instance;
		for (int i = 0; i < 3; i++) { g.Run("tap"); g.Run("wait 0.2"); }
		SkillModel.instance.UpgradeSkill(SkillID.CritChance, 1);
		// CritChance is a player skill and counts in the stats; AutoTapFairy is a fairy skill and
		// does not.
		SkillModel.instance.ActivateSkill(SkillID.CritChance);
		SkillModel.instance.ActivateSkill(SkillID.AutoTapFairy);
		am.UpdateMaxNetworth(1e6);
		// The lower value does not replace the higher one, so the highest exponent stays at 6.
		am.UpdateMaxNetworth(10);
		TechModel.instance.GetNewTechCard(Enumerable.Range(1, 10).ToList());
		am.RefreshAchievement(AchievementType.TechCards);
		// Ten cards reach the first two tech-card tiers, which pay 30 diamonds between them; the
		// third is not reached.
		Assert.Equal(30, (int)IAPModel.instance.diamondReceivedAchievement);
		Assert.Equal(new[] { true, true, false }, am.achievements.Where(a => a.type == AchievementType.TechCards).Take(3).Select(a => a.claimed));
		g.Run("wait 1");
		g.Run("quit");

		g = Play(0, dir);
		am = AchievementModel.instance;
		Assert.Equal((3, 6, 30), (am.statsTaps, am.GetMaxNetworthExponent(), (int)IAPModel.instance.diamondReceivedAchievement));
		// Only the CritChance activation is counted, in slot 3.
		Assert.Equal(new[] { 0, 0, 0, 1, 0 }, am.statsSkillCount);
		Assert.Equal(2, am.achievements.Count(a => a.claimed));
		TechModel.instance.GetNewTechCard(Enumerable.Range(11, 10).ToList());
		// Ten more cards pay nothing further: tiers already claimed are not paid again.
		Assert.Equal(30, (int)IAPModel.instance.diamondReceivedAchievement);
	}
}
