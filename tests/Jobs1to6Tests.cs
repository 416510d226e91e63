/*
 * Plays new games through TestGame and checks the first session's jobs — naming, tapping, the tap
 * upgrade, buying and upgrading businesses, collecting their income and the info panel — by clicks
 * and on-screen text. Further tests check the rules behind them on the models directly: upgrade
 * costs as geometric sums, improvement milestones, critical taps, panel buttons, the object pool
 * and the player's animation state machine. Each test starts its own game through the helpers at
 * the top, which differ in how long they wait after the name panel and what money they give.
 */
using static TestGame;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using S = PlayerAnimationStateMachine.States;

/// <summary>Jobs 1-6 (new game, tapping, tap upgrade, businesses, income, info) from the start, and the rules they rest on.</summary>
[Collection("game")]
public class Jobs1to6Tests
{
	static PlayerController PC => PlayerController.instance;

	/// <summary>TestGame.Named with no wait after the name panel.</summary>
	static Commands Named() => TestGame.Named(waitAfter: 0);


	/// <summary>Money given, then the business tab opened once the rows have heard of it.</summary>
	static Commands WithMoney(double money, string tab = "BusinessTab")
	{
		Commands g = Named();
		P.AddMoney(money);
		g.Run("click " + tab);
		g.Run("wait 1");
		return g;
	}

	/// <summary>
	/// Every dropped-money object under the queue, inactive ones included, must be back in its
	/// Ready state.
	/// </summary>
	static bool AllMoneyGone() => PC.queue.GetComponentsInChildren<DroppedMoneyScript>(true).All(m => m.recycleState == Recyclable.RecycleState.Ready);

	[Fact]
	public void Job1_NewGameShowsHudRowsAndNamePanel_OkSetsTheName()
	{
		Commands g = TestGame.Start();
		g.Run("wait 1");
		string s = g.Run("screen");
		Assert.Contains("HUD/moneyText: $0", s);
		Assert.Contains("NameInputPanel(Clone)/inputField [input] Tycoon", s);
		// Typing nothing keeps the proposed name, Tycoon.
		g.Run("type NameInputPanel(Clone)/inputField ");
		g.Run("click NameInputPanel(Clone)/yesButton");
		Assert.Equal("Tycoon", AccountModel.instance.displayName);
		g.Run("click BusinessTab");
		Assert.Equal("Oil Refinery", Shown(g, "BusinessRow(Clone)#10/businessIDText"));
		g.Run("click TapTab");
		g.Run("click PlayerListItem/accountButton");
		g.Run("type NameInputPanel(Clone)/inputField Bob");
		g.Run("click NameInputPanel(Clone)/yesButton");
		Assert.Equal("Bob", Shown(g, "PlayerListItem/nameText"));
		Assert.DoesNotContain("NameInputPanel", g.Run("screen"));
	}

	[Fact]
	public void Job2_TapsEarnTheTapProfit_SomeCrit_ThePlayerCollectsTheMoney()
	{
		Commands g = Named();
		int slams = 0;
		PC.stateMachine.OnCollectMoney += p => slams++;
		List<double> gains = new List<double>();
		// Records each tap's gain; a plain tap earns exactly 1, so any other gain is a critical
		// one.
		for (int i = 0; i < 200; i++)
		{
			double before = P.money;
			g.Run("tap");
			gains.Add(P.money - before);
			g.Run("wait 0.1");
		}
		int crits = gains.Count(d => d != 1);
		// Critical taps are random; between 1 and 9 of 200 is the range this test accepts.
		Assert.InRange(crits, 1, 9);
		Assert.Equal(crits, AchievementModel.instance.statsAccuCritical);
		Assert.Equal(200, AchievementModel.instance.statsTaps);
		g.Run("wait 5");
		// The HUD shows the money as a whole number once everything dropped has been collected.
		Assert.Equal("$" + (int)P.money, Shown(g, "HUD/moneyText"));
		Assert.True(slams > 0);
		Assert.True(AllMoneyGone());
	}

	[Fact]
	public void Job3_TapUpgradeRaisesLevelAndProfitForItsCost_ThenTransform()
	{
		Commands g = WithMoney(25, "TapTab");
		g.Run("click PlayerListItem/upgradeButton");
		Assert.Equal("Lv. 2", Shown(g, "PlayerListItem/levelText"));
		Assert.Equal("$2 / Tap", Shown(g, "PlayerListItem/profitText"));
		// The first level costs 20 × 1.043 = 20.86, leaving 25 − 20.86 = 4.14.
		Assert.Equal(25 - 20 * 1.043, P.money, 1e-4);
		// just the money for every level up to the transform: none is left for the next cost check
		P.AddMoney(P.GetUpgradeCost(4997));
		// Three presses of the toggle reach the MAX picker, so one click buys every level it can.
		for (int i = 0; i < 3; i++) g.Run("click UpgradeToggle");
		g.Run("wait 1");
		g.Run("click PlayerListItem/upgradeButton");
		Assert.Equal("Lv. 4999", Shown(g, "PlayerListItem/levelText"));
		Assert.Equal(0, P.money);
		Assert.Equal("TRANSFORM", Shown(g, "PlayerListItem/upgradeButton/label"));
		// The transform is the last step: it reaches level 5000 and removes the upgrade button.
		g.Run("click PlayerListItem/upgradeButton");
		Assert.Equal("Lv. 5000", Shown(g, "PlayerListItem/levelText"));
		Assert.DoesNotContain("PlayerListItem/upgradeButton", g.Run("screen"));
	}

	[Fact]
	public void Job4_BuyThenUpgradeWithThePicker_MilestoneNotice()
	{
		Commands g = WithMoney(1000);
		g.Run("click BusinessRow(Clone)/upgradeButton");
		Assert.Equal("Lv.1", Shown(g, "BusinessRow(Clone)/levelText"));
		// Buying the first level costs 5.
		Assert.Equal(995, P.money, 6);
		g.Run("toggle multipliersFrame/x10");
		Assert.Equal("UPGRADE x10", Shown(g, "BusinessRow(Clone)/upgradeButton/label"));
		// Ten levels from level 1: 5 × (1.07 + 1.07² + … + 1.07¹⁰) ≈ 73.92.
		Assert.Equal("$73.92", Shown(g, "BusinessRow(Clone)/upgradeButton/costText"));
		g.Run("click BusinessRow(Clone)/upgradeButton");
		Assert.Equal("Lv.11", Shown(g, "BusinessRow(Clone)/levelText"));
		// Passing level 10 applies the first milestone and shows its notice.
		Assert.Equal("Lemonade Stand speed x200 %", Shown(g, "BusinessRow(Clone)/notificationGO/notificationText"));
		g.Run("toggle multipliersFrame/MAX");
		// MAX buys all that the remaining money affords: 29 levels, from 11 to 40.
		Assert.Equal("UPGRADE x29", Shown(g, "BusinessRow(Clone)/upgradeButton/label"));
		g.Run("click BusinessRow(Clone)/upgradeButton");
		Assert.Equal("Lv.40", Shown(g, "BusinessRow(Clone)/levelText"));
		// What is left is less than the next level's cost, or MAX would have bought another.
		Assert.InRange((double)P.money, 0, B1.GetUpgradeCost(1));
	}

	[Fact]
	public void Job5_IncomeWaitsForAManualCollectOfOneCycle_AutoCollectAfterItsManager()
	{
		Commands g = WithMoney(5);
		g.Run("click BusinessRow(Clone)/upgradeButton");
		// After one three-second cycle the income waits; nothing is added until it is collected.
		g.Run("wait 3");
		Assert.Equal("Ready to collect!", Shown(g, "BusinessRow(Clone)/timerBarText"));
		Assert.Equal(0, P.money, 6);
		// When income is ready, the info button collects it rather than opening the panel.
		g.Run("click BusinessRow(Clone)/infoButton");
		Assert.Equal(1, P.money, 6);
		Assert.DoesNotContain("BusinessInfoPanel", g.Run("screen"));
		P.AddMoney(16000);
		g.Run("click TapTab");
		g.Run("wait 1");
		// The third unlockable row, bought with the 16000, turns on auto collect.
		g.Run("click UnlockableRow(Clone)#3/buyButton");
		Assert.True(B1.autoCollect);
		double before = P.money;
		g.Run("wait 3");
		// Three more seconds at $1 a cycle give between 3 and 4, depending on where the cycle
		// stood.
		Assert.InRange(P.money - before, 3, 4);
	}

	[Fact]
	public void Job6_InfoWhileNotReadyShowsThePanel()
	{
		Commands g = WithMoney(5);
		g.Run("click BusinessRow(Clone)/upgradeButton");
		// Clicked before the cycle ends, the info button opens the panel and collects nothing.
		g.Run("click BusinessRow(Clone)/infoButton");
		Assert.Equal("1", Shown(g, "BusinessInfoPanel(Clone)/levelText"));
		Assert.Equal("$1 / sec", Shown(g, "BusinessInfoPanel(Clone)/profitText"));
		Assert.Equal("Next improvement at level 10", Shown(g, "BusinessInfoPanel(Clone)/nextImprovementText"));
		Assert.Equal("speed x200 %", Shown(g, "BusinessInfoPanel(Clone)/nextImprovementRewardText"));
		Assert.Equal(0, P.money, 6);
		g.Run("click BusinessInfoPanel(Clone)/smallCloseButton");
		Assert.DoesNotContain("BusinessInfoPanel", g.Run("screen"));
	}

	[Fact]
	public void Costs_AreGeometricSums_MaxAffordsTheMost_TapLevelsStopBeforeTransform()
	{
		Named();
		// Σ c·r^k for k = from … from+n−1. The ratios below are float literals, so the expected
		// sums use the same rounded ratio the tight tolerances need.
		Func<double, double, int, int, double> sum = (c, r, from, n) => Enumerable.Range(from, n).Sum(k => c * Math.Pow(r, k));
		B1.level = 7;
		// At level 7 the next ten levels cost 5 × 1.07^k for k = 7 … 16.
		Assert.Equal(sum(5, 1.07f, 7, 10), B1.GetUpgradeCost(10), 1e-9);
		Assert.Equal(sum(20, 1.043f, 1, 100), P.GetUpgradeCost(100), 1e-6);
		P.AddMoney(1234);
		int max = BusinessModel.instance.GetMaxNumUpgrades(BusinessID.Business1);
		// The cost of max levels fits in 1234, and one more level would not.
		Assert.InRange(1234.0, B1.GetUpgradeCost(max), B1.GetUpgradeCost(max + 1));
		P.AddMoney(1e100);
		P.Upgrade(UpgradeAmount.UpgradeMax);
		// Even unlimited money stops MAX at 4999, one short of the transform, and no more levels
		// cost anything.
		Assert.Equal(4999, (int)P.level);
		Assert.Equal(0, P.GetUpgradeCost(10));
		// once transformed there is no level left to buy, nor money to get back
		P.TransformPlayer();
		double money = P.money;
		P.Upgrade(1);
		Assert.Equal((5000, money), ((int)P.level, (double)P.money));
	}

	[Theory]
	[InlineData(9, 10)] [InlineData(10, 25)] [InlineData(25, 50)] [InlineData(199, 200)]
	public void NextMilestone(int level, int next) => Assert.Equal(next, BusinessModel.GetNextImprovementLevel(level));

	[Fact]
	public void Milestones_EachCrossedOneApplies_AllBusinessesBonusWhenTheLastReachesIt()
	{
		Commands g = WithMoney(1e15);
		BusinessModel bm = BusinessModel.instance;
		// Sixty levels pass 10, 25 and 50; each halves the duration, so 1 becomes 1/8.
		bm.UpgradeBusiness(BusinessID.Business1, 60);
		Assert.Equal(1 / 8f, B1.baseDuration);
		Assert.Equal(3, B1.improvementCount);
		// Businesses 2 to 9 reach 11 and business 10 exactly 10, so the last one to reach level 10
		// triggers the all-businesses milestone, which halves every duration again.
		for (int i = 2; i <= 10; i++) bm.UpgradeBusiness((BusinessID)i, i == 10 ? 10 : 11);
		Assert.Equal(1 / 16f, B1.baseDuration);
		// Consistent with a duration of 2 halved by its own level-10 milestone and by the
		// all-businesses one.
		Assert.Equal(2 / 4f, bm.GetBusinessInfo(BusinessID.Business2).baseDuration);
		Assert.Contains("NotificationScrollList/Notification(Clone)/text: All Businesses speed x200 %", g.Run("screen"));
	}

	[Fact]
	public void BusinessPaysItsRatePerSecond_OverTheCycleTheSpeedBonusShortens()
	{
		Commands g = TestGame.Named(900, testMode: true);
		g.Run("click BusinessTab");
		g.Run("wait 1");
		g.Run("click BusinessRow(Clone)#3/upgradeButton");
		g.Run("key LeftAlt+Alpha1");
		BusinessInfo b = BusinessModel.instance.GetBusinessInfo(BusinessID.Business3);
		g.Run("wait 2.6");
		g.Run("click BusinessRow(Clone)#3/infoButton");
		Assert.Equal(160, b.currentPPS, 6);
		// With the cycle shortened to 2.5 seconds, the 2.6-second wait completes one cycle, which
		// pays 160 per second × 2.5 = 400.
		Assert.Equal(160 * 2.5, P.money, 6);
	}

	[Fact]
	public void CriticalTap_PaysTheCritAmountItShows_ThePlayerFetchesTheBag()
	{
		Commands g = Named();
		// A crit chance of 100 makes every tap critical.
		BonusModel.instance.ModifyBonus(BonusType.CritChance, 100);
		for (int i = 0; i < 20; i++)
		{
			double before = P.money;
			g.Run("tap");
			Assert.InRange(P.money - before, 3, 10);
			// Money started at 0, so after the first tap it equals that tap's gain, which the
			// bag's text shows.
			if (i == 0) Assert.Equal("$" + ((double)P.money).ShowDoubleInShortString(), PC.criticalTapQueue.GetSpawned().collectAmountText.text);
			g.Run("wait 0.1");
		}
		Assert.Equal(20, AchievementModel.instance.statsAccuCritical);
		g.Run("wait 5");
		Assert.True(AllMoneyGone());
	}

	[Fact]
	public void Panel_ButtonsFireTheirDelegateThenClose_UnlessNotClosable()
	{
		Commands g = Named();
		List<string> fired = new List<string>();
		Func<AlertPanelScript> open = () => PanelModel.instance.CreateConfirmationPanel(p => fired.Add("yes"), p => fired.Add("no"), p => fired.Add("close"), "Sure?");
		foreach (string button in new[] { "yesButton", "noButton", "smallCloseButton", "bigCloseButton" })
		{
			open();
			Assert.Equal("Sure?", Shown(g, "AlertPanel(Clone)/description"));
			g.Run("click AlertPanel(Clone)/" + button);
			Assert.DoesNotContain("AlertPanel", g.Run("screen"));
		}
		// Small and big close both fire the close delegate.
		Assert.Equal(new[] { "yes", "no", "close", "close" }, fired);
		AlertPanelScript stays = open();
		// A panel that is not closable still fires yes but stays open, and its big close fires
		// nothing; only DestroyPanel removes it.
		stays.MakePanelNotClosable();
		g.Run("click AlertPanel(Clone)/yesButton");
		g.Run("click AlertPanel(Clone)/bigCloseButton");
		Assert.Equal("yes", fired.Last());
		Assert.Equal(5, fired.Count);
		stays.DestroyPanel();
		g.Run("wait 0.1");
		Assert.DoesNotContain("AlertPanel", g.Run("screen"));
	}

	[Fact]
	public void Pool_HandsOutEachOnce_TakesThemBackAndTellsUnlessAllRecycledQuietly()
	{
		Commands g = Named();
		ParticleSystemQueue q = PC.smallCollectQueue;
		int told = 0;
		q.OnObjectRecycled += r => told++;
		List<ParticleSystemRecyclable> out1 = Enumerable.Range(0, 11).Select(i => q.GetRecycled()).ToList();
		// The pool holds ten objects, so an eleventh request gets null.
		Assert.Null(out1[10]);
		Assert.Equal(10, out1.Take(10).Distinct().Count(p => p.gameObject.activeSelf));
		out1[3].Recycle();
		Assert.False(out1[3].gameObject.activeSelf);
		// A recycled object is the next one handed out.
		Assert.Same(out1[3], q.GetRecycled());
		q.RecycleAll(true);
		// The count of 1 is from the single Recycle; RecycleAll(true) adds none.
		Assert.Equal(1, told);
		q.GetRecycled();
		g.Run("wait 1.1");
		// The one handed out recycles itself within 1.1 seconds and is reported, leaving none
		// spawned.
		Assert.Equal(2, told);
		Assert.Null(q.GetSpawned());
	}

	[Fact]
	public void StateMachine_MovesToTheTarget_SlamsThereThenCollects_ReportsEachFinish()
	{
		Commands g = Named();
		PlayerAnimationStateMachine sm = PC.stateMachine;
		// Waits for the player to settle into idle before the targets are set.
		g.Run("wait 3");
		List<S> done = new List<S>();
		List<Vector3> slams = new List<Vector3>();
		// Idle finishes are skipped, so only the moves and actions are recorded.
		sm.OnStateFinished += s => { if (s != S.Idle) done.Add(s); };
		// Each slam records where it happened and hands the machine an amount to collect.
		sm.OnCollectMoney += p => { slams.Add(p); sm.SetCollectedMoney(2); };
		// Five units away the player runs; the second target, one unit back, is close enough to
		// walk.
		Vector3 far = sm.transform.position + new Vector3(5, 0, 0), near = far - new Vector3(1, 0, 0);
		sm.SetNextPosition(far);
		sm.InterruptIdle();
		g.Run("wait 4");
		sm.SetNextPosition(near);
		// A critical bundle turns the second slam into grabbing the bundle.
		sm.SetCollectCriticalBundle();
		sm.InterruptIdle();
		g.Run("wait 4");
		Assert.Equal(new[] { S.Run, S.Ground, S.Collect, S.Walk, S.GrabBundle, S.Collect }, done);
		Assert.Equal(new[] { far, near }, slams);
		// The player ends on the last target.
		Assert.Equal(near.x, sm.transform.position.x);
	}
}
