/*
 * Plays the unlockables, skills, perks, earnings while away, net-worth titles and diamond packs
 * from a named game: first through UI clicks, then by calling the models directly and checking the
 * exact numbers. Named and P come from TestGame through the static using. The short properties
 * re-read each model singleton on every use, so they stay current within a test. Time moves either
 * by wait or by Away, which pauses, lets the seconds pass and resumes, so that the game counts
 * them as time away.
 */
using static TestGame;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Jobs 7-12 (unlockables, skills, perks, offline earnings, net worth titles, diamond shop) from the start, and the rules they rest on.</summary>
[Collection("game")]
public class Jobs7to12Tests
{
	static SkillModel Sk => SkillModel.instance;
	static IAPModel Iap => IAPModel.instance;
	/// <summary>
	/// Casts the number to BusinessID, so B(1) is the first business, which is the Lemonade Stand
	/// in these tests.
	/// </summary>
	static BusinessInfo B(int n) => BusinessModel.instance.GetBusinessInfo((BusinessID)n);
	static double Bonus(BonusType t) => BonusModel.instance.GetBonus(t);

	/// <summary>The player away for the seconds given: paused, the device clock moved on, back.</summary>
	static void Away(Commands g, int seconds)
	{
		g.Run("pause");
		g.Run("wait " + seconds);
		g.Run("resume");
		// The extra wait lets the game handle the return, paying what was earned and showing the
		// display, before the caller asserts.
		g.Run("wait 2");
	}

	/// <summary>The Lemonade Stand at level 1 ($1 a second) with its manager (unlockable 2), bought from the rows.</summary>
	static Commands LemonadeWithManager()
	{
		Commands g = Named(20000);
		g.Run("click BusinessTab");
		g.Run("click BusinessRow(Clone)/upgradeButton");
		g.Run("click TapTab");
		// Row 3 is the Lemonade Stand's manager. The second TapTab click closes the panel.
		g.Run("click UnlockableRow(Clone)#3/buyButton");
		g.Run("click TapTab");
		g.Run("wait 1");
		return g;
	}

	[Fact]
	public void Job7_AnOfferAppliesItsEffect_WithANoticeAndTheCounter_BuyAllBuysWhatTheMoneyCovers()
	{
		Commands g = Named(20000);
		g.Run("click TapTab");
		Assert.Equal("Lemonade Stand collects by itself", Shown(g, "UnlockableRow(Clone)#3/descriptionText"));
		g.Run("click UnlockableRow(Clone)#3/buyButton");
		// The money drops from 20000 to 4000, so this offer cost 16000.
		Assert.Equal(4000, P.money);
		string s = g.Run("screen");
		Assert.Contains("Notification(Clone)/text: Lemonade Stand collects by itself", s);
		Assert.Contains("unlocakblesCountText: (1/42)", s);
		Assert.DoesNotContain("BuyAllUnlockables", s);

		// The buy-all button comes with a prestige bonus of 10 (set as a past prestige would).
		typeof(CountryModel).GetMethod("SetPrestigeBonus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(CountryModel.instance, new object[] { 10.0, true });
		g.Run("click BuyAllUnlockables");
		s = g.Run("screen");
		Assert.Contains("Notification(Clone)/text: Purchased 2 new unlockables", s);
		Assert.Contains("unlocakblesCountText: (3/42)", s);
		Assert.Contains("SkillBurstCash/skillButton", s);
		// Two more offers are bought: the count goes from 1 to 3 and the money from 4000 to 1750,
		// so together they cost 2250. One of them unlocks Burst Cash, which is why its button
		// shows.
		Assert.Equal(1750, P.money);
		// The first row now shows the next offer not yet bought.
		Assert.Equal("Sweeter Lemons", Shown(g, "UnlockableRow(Clone)/nameText"));
	}

	[Fact]
	public void Job8_ASkillButtonRunsActiveThenCooldownThenReady_WithItsEffect_AndTheSkillsPanelListsThem()
	{
		// Starts with enough money for row 6, the offer that unlocks Auto Tap.
		Commands g = Named(1e7);
		g.Run("click TapTab");
		g.Run("click PlayerListItem/skillsButton");
		Assert.Equal("Auto Tap", Shown(g, "SkillItem(Clone)#2/skillNameText"));
		Assert.Equal("Taps 10 times a second for 30 seconds.", Shown(g, "SkillItem(Clone)#2/skillDescriptionText"));
		g.Run("click SkillsInfoPanel(Clone)/bigCloseButton");
		g.Run("click UnlockableRow(Clone)#6/buyButton");
		Assert.Equal(SkillStatus.Ready, Sk.GetSkillInfo(SkillID.AutoTap).status);

		// The first use explains the skill; its OK uses it.
		g.Run("click SkillAutoTap/skillButton");
		g.Run("click AlertPanel(Clone)/yesButton");
		double before = P.money;
		Assert.Equal(SkillStatus.Active, Sk.GetSkillInfo(SkillID.AutoTap).status);
		Assert.Equal("00:29", Shown(g, "SkillAutoTap/timerText"));
		g.Run("wait 31");
		// The lower bound comes from 10 taps a second for 30 seconds, which is 300 taps at $1
		// each.
		Assert.True(P.money - before >= 300, "auto taps earned " + (P.money - before));
		Assert.Equal(SkillStatus.OnCooldown, Sk.GetSkillInfo(SkillID.AutoTap).status);
		// The cooldown reads 09:29, which is 569 seconds. Away covers it with 570 seconds plus its
		// wait of 2.
		Assert.Equal("09:29", Shown(g, "SkillAutoTap/timerText"));
		Away(g, 570);
		Assert.Equal(SkillStatus.Ready, Sk.GetSkillInfo(SkillID.AutoTap).status);
		Assert.Null(Shown(g, "SkillAutoTap/timerText"));
	}

	[Fact]
	public void Job9_PerksRainMoney_DoubleProfit_AndResetCooldownsForDiamonds()
	{
		Commands g = Named();
		Iap.AddDiamond(300, DiamondTransactionType.Achievement);
		g.Run("click PerksTab");
		Assert.Equal("Make it rain: $10M", Shown(g, "MakeItRainPerk/descriptionText"));
		g.Run("click MakeItRainPerk/buyButton");
		g.Run("wait 10");
		Assert.True(P.money >= 1e7, "rained " + P.money);
		// Make it Rain cost 50 of the 300 diamonds just given.
		Assert.Equal(50, (int)Iap.diamondSpentLocal);

		g.Run("click DoubleProfitPerk/buyButton");
		Assert.Equal(2, Bonus(BonusType.AllProfit));
		// The all-profit factor of 2 doubles the tap profit from $1 to $2. The perk cost 100,
		// which brings the diamonds spent to 150.
		Assert.Equal(2, (double)P.currentProfit);
		Assert.Equal(150, (int)Iap.diamondSpentLocal);
		g.Run("wait 2");
		// The four-hour perk, read after 2 seconds of waiting. Away for exactly 4 hours then ends
		// it and brings the buy button back.
		Assert.Equal("03:59:58", Shown(g, "DoubleProfitPerk/activatedTimerText"));
		Assert.DoesNotContain("DoubleProfitPerk/buyButton", g.Run("screen"));
		Away(g, 4 * 3600);
		Assert.Contains("DoubleProfitPerk/buyButton", g.Run("screen"));
		Assert.Equal(1, Bonus(BonusType.AllProfit));

		Sk.UpgradeSkill(SkillID.BurstCash, 1);
		Sk.ActivateSkill(SkillID.BurstCash);
		g.Run("wait 1");
		// The cost is 50 because Burst Cash is now on cooldown. Buying the perk makes the skill
		// Ready and brings the total spent to 150 + 50 = 200.
		Assert.Equal("50", Shown(g, "ResetSkillCooldownPerk/buyButton/costText"));
		g.Run("click ResetSkillCooldownPerk/buyButton");
		Assert.Equal(SkillStatus.Ready, Sk.GetSkillInfo(SkillID.BurstCash).status);
		Assert.Equal(200, (int)Iap.diamondSpentLocal);
	}

	[Fact]
	public void Job10_BackAfterTenMinutesAway_TheMoneyEarnedIsShownAndPaid()
	{
		Commands g = LemonadeWithManager();
		double before = P.money;
		Away(g, 600);
		// 600 seconds away at the Lemonade Stand's $1 a second. The range up to 603 allows for the
		// seconds Away itself waits.
		Assert.Equal("$600", Shown(g, "InactiveMoneyDisplay/text"));
		Assert.Equal("Money earned while you were away", Shown(g, "InactiveMoneyDisplay/label"));
		Assert.InRange(P.money - before, 600, 603);
	}

	[Fact]
	public void Job11_PastAPowerOfTenTheTitleChanges_AndRankUpPaysDiamonds()
	{
		Commands g = Named();
		Assert.Equal("Broke Jr. (0)", Shown(g, "NetworthTitle/titleText"));
		P.AddMoney(1000);
		g.Run("wait 1");
		Assert.Equal("Street Vendor Jr. (3)", Shown(g, "NetworthTitle/titleText"));
		// $1000 is the third power of ten, and two diamonds a power gives 6. The diamond display
		// updates only after the wait.
		Assert.Equal(6, Iap.diamonds);
		g.Run("wait 2");
		Assert.Equal("6", Shown(g, "DiamondDisplay/diamondText"));
	}

	[Fact]
	public void Job12_PacksShowTheirPrices_BillingPaysNothing_ShortDiamondsOpenTheFundingPanel()
	{
		Commands g = Named();
		g.Run("click PerksTab");
		Assert.Equal("180 Diamonds", Shown(g, "IAPRow(Clone)/nameText"));
		Assert.Equal("$1.99", Shown(g, "IAPRow(Clone)/buyButton/priceText"));
		Assert.Equal("$99.99", Shown(g, "IAPRow(Clone)#6/buyButton/priceText"));
		g.Run("click IAPRow(Clone)/buyButton");
		g.Run("wait 5");
		// The billing only reports a failure, so no diamonds are added.
		Assert.Contains(Engine.Logs, l => l.Value.Contains("purchaseFailedEvent"));
		Assert.Equal(0, Iap.diamonds);

		g.Run("click MakeItRainPerk/buyButton");
		// Make it Rain costs 50 diamonds and none are held, so all 50 are missing.
		Assert.Equal("You need 50 more diamonds.", Shown(g, "FundingPanel(Clone)/description"));
		Assert.Equal("180 Diamonds", Shown(g, "FundingPanel(Clone)/cheapPackItem/nameText"));
		Assert.Equal("$1.99", Shown(g, "FundingPanel(Clone)/cheapPackItem/priceText"));
	}

	// ------------------------------------------------------------ the rules

	[Fact]
	public void UnlockableRowsApplyTheirTypesEffect()
	{
		Commands g = Named(100);
		g.Run("click BusinessTab");
		g.Run("click BusinessRow(Clone)/upgradeButton");
		UnlockablesModel u = UnlockablesModel.instance;
		// The starting values are taken before any effect, so every assert below compares against
		// them.
		double pps = B(1).currentPPS, cost2 = B(2).currentCost, tapCost = P.upgradeCost1;
		Action<int> apply = id => u.ApplyUnlockableEffect(u.GetUnlockablesInfo(id));
		apply(3);
		// Row 3 triples the first business's rate, and row 12 then doubles it again, to 6 times
		// the start. Row 6 takes 10% off the second business's cost and row 8 takes 10% off the
		// tap upgrade. Each check is to 4 decimal places.
		Assert.Equal(3 * pps, B(1).currentPPS, 4);
		apply(12);
		Assert.Equal(6 * pps, B(1).currentPPS, 4);
		apply(6);
		Assert.Equal(0.9 * cost2, B(2).currentCost, 4);
		apply(8);
		Assert.Equal(0.9 * tapCost, P.upgradeCost1, 4);
		apply(1);
		Assert.Equal(SkillStatus.Ready, Sk.GetSkillInfo(SkillID.BurstCash).status);
		// A past-the-end ID gives the first row, not an exception.
		Assert.Equal(0, u.GetUnlockablesInfo(999).ID);
		// Buy-all goes on through the refilled window to the last row.
		P.AddMoney(1e40);
		u.BuyAllUnlockables();
		Assert.Equal(42, u.GetUnlockableCount());
		Assert.Empty(u.currentUnlockables);
	}

	[Fact]
	public void ASkillGoesActiveOnCooldownReady_ItsFactorComesAndGoes_AndOnlyAReadySkillStarts()
	{
		Commands g = Named();
		List<SkillStatus> seen = new List<SkillStatus>();
		// Records each status change of Super Tap, in order, for the check after Away.
		Sk.skillStatusChangedDelegate += (id, st) => { if (id == SkillID.SuperTap) seen.Add(st); };
		Sk.ActivateSkill(SkillID.SuperTap);
		// Activating a locked skill changes nothing. The upgrade to level 1 makes it Ready, which
		// is the first status recorded.
		Assert.Equal(SkillStatus.Locked, Sk.GetSkillInfo(SkillID.SuperTap).status);
		Sk.UpgradeSkill(SkillID.SuperTap, 1);
		Sk.ActivateSkill(SkillID.SuperTap);
		Assert.Equal(5, Bonus(BonusType.TapProfit));
		Assert.Equal(5, (double)P.currentProfit);
		g.Run("wait 10");
		// A second activation while the skill is Active neither stacks nor restarts it. The factor
		// of 5 still ends 30 seconds after the first activation, as the 10 + 21 seconds show.
		Sk.ActivateSkill(SkillID.SuperTap);
		Assert.Equal(5, Bonus(BonusType.TapProfit));
		g.Run("wait 21");
		Assert.Equal(1, Bonus(BonusType.TapProfit));
		Assert.Equal(1, (double)P.currentProfit);
		// The cost is 50 while Super Tap is on cooldown. Away for 1200 seconds then ends the
		// cooldown.
		Assert.Equal(50, Sk.GetCostForResetAllActiveSkillCooldowns());
		Away(g, 1200);
		Assert.Equal(new[] { SkillStatus.Ready, SkillStatus.Active, SkillStatus.OnCooldown, SkillStatus.Ready }, seen);

		// A cooldown reset while Active keeps the effect; the skill is Ready when it ends.
		Sk.ActivateSkill(SkillID.SuperTap);
		Sk.ActivateSkill(SkillID.ResetSkillCooldown);
		Assert.Equal(5, Bonus(BonusType.TapProfit));
		// Nothing is on cooldown while the skill is still Active, so the reset costs 0.
		Assert.Equal(0, Sk.GetCostForResetAllActiveSkillCooldowns());
		g.Run("wait 31");
		Assert.Equal(SkillStatus.Ready, Sk.GetSkillInfo(SkillID.SuperTap).status);
	}

	[Fact]
	public void BurstCashPaysItsMinutes_RushHourDoublesTheRate_LuckyStreakTheCrits_MakeItRainHasAFloor()
	{
		Commands g = LemonadeWithManager();
		foreach (SkillID id in new[] { SkillID.BurstCash, SkillID.BusinessDuration, SkillID.CritChance }) Sk.UpgradeSkill(id, 1);
		Sk.ActivateSkill(SkillID.CritChance);
		Assert.Equal(10, Bonus(BonusType.CritChance));
		double before = P.money;
		Sk.ActivateSkill(SkillID.BurstCash);
		// Burst Cash pays ten minutes of the $1-a-second rate, which is 600.
		Assert.Equal(600, P.money - before, 4);
		Assert.Equal(SkillStatus.OnCooldown, Sk.GetSkillInfo(SkillID.BurstCash).status);
		Sk.ActivateSkill(SkillID.BusinessDuration);
		// Rush Hour takes the Lemonade Stand from $1 to $2 a second while it is Active.
		Assert.Equal(2, B(1).currentPPS, 4);
		Assert.Equal(ServerVarsModel.makeItRainDefaultAmount, Sk.GetMakeItRainAmount(false));
		// Time away is not sped up by Rush Hour.
		before = P.money;
		Away(g, 200);
		// 200 seconds away pay 200, not 400, and by the return both timed skills have ended.
		Assert.InRange(P.money - before, 200, 203);
		Assert.Equal(1, B(1).currentPPS, 4);
		Assert.Equal(1, Bonus(BonusType.CritChance));
	}

	[Fact]
	public void TimeAwayPaysAutoCollectingBusinessesOnly_AndTheDisplayShowsOnlyAboveTwoMinutesOfProfit()
	{
		Commands g = LemonadeWithManager();
		g.Run("click BusinessTab");
		g.Run("click BusinessRow(Clone)#2/upgradeButton");
		// The total of 16 a second counts the second business too, but only the Lemonade Stand has
		// its manager. That is why 1900 seconds away pay about 1900.
		Assert.Equal(16, BusinessModel.instance.currentTotalBusinessPPS, 4);
		double before = P.money;
		Away(g, 1900);
		Assert.InRange(P.money - before, 1900, 1903);
		// The display needs more than two minutes of total profit, which is 16 × 120 = 1920. The
		// 1900 earned falls short, so it stays hidden. In Job10, 600 was above 1 × 120, so it
		// showed.
		Assert.Null(Shown(g, "InactiveMoneyDisplay/text"));
	}

	[Fact]
	public void TheTitleFollowsThePowerOfTenOfTheBestNetWorth_TwoDiamondsAPower()
	{
		Named();
		foreach (var (worth, title, diamonds) in new[] { (9.99, "Broke Jr. (0)", 0), (1e240, "Lunar Market Maker Jr. (240)", 480) })
		{
			AchievementModel.instance.UpdateMaxNetworth(worth);
			// A lower worth afterwards leaves the title and the diamonds alone, because they
			// follow the best net worth. 9.99 is power 0, which pays 0 diamonds. 1e240 is power
			// 240, which pays 2 × 240 = 480.
			AchievementModel.instance.UpdateMaxNetworth(worth / 100);
			Assert.Equal(title, P.GetCurrentTitle());
			Assert.Equal(diamonds, Iap.GetNewTitleDiamond());
		}
	}
}
