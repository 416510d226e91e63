// The PlayScene's HUD: its widgets, the menu bar with its four tabs, panels and lists, and the
// scene references the models and controllers hold into it. Fields not set here are blanks
// (children named after the field), as the engine stand-in fills them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class PlayScene
{
	/// <summary>The HUD buttons of the skills, in the order of the skill tutorial, with their fairy skill.</summary>
	static readonly SkillID[,] Skills =
	{
		{ SkillID.BurstCash, SkillID.BurstCashFairy }, { SkillID.AutoTap, SkillID.AutoTapFairy },
		{ SkillID.BusinessDuration, SkillID.BusinessDurationFairy }, { SkillID.CritChance, SkillID.CritChanceFairy },
		{ SkillID.SuperTap, SkillID.none },
	};

	static void BuildHud(Transform root, Dictionary<Type, Component> models)
	{
		HUD hud = UI<HUD>("HUD", root);
		Transform h = hud.transform;
		Parts(hud, "moneyIcon", "moneyText", "countryFlagSprite", "countryButton", "worldSwitchButton", "optionsButton", "achievementButton", "testButton", "debugText");

		NetworthTitle title = Make<NetworthTitle>("NetworthTitle", h);
		title.playerLWF = Lwf(Make<NetworthPlayerLWFSprite>("playerLWF", title.transform), "NetworthPlayer");
		title.effectLWF = Lwf(Make<NetworthEffectLWFSprite>("effectLWF", title.transform), "NetworthEffect");
		Make<PlayerStatsScript>("PlayerStats", h);

		List<SkillButton> skillButtons = new List<SkillButton>();
		for (int i = 0; i < Skills.GetLength(0); i++)
		{
			SkillButton b = Make<SkillButton>("Skill" + Skills[i, 0], h);
			b.skillID = Skills[i, 0];
			b.fairySkillID = Skills[i, 1];
			skillButtons.Add(b);
		}
		Get<TutorialController>(models).skillButtons = skillButtons;
		// The finger is a picture in the game; here it carries a label so the screen shows where it points.
		GameObject finger = Make("TutorialFinger", null, typeof(TutorialFingerScript));
		Make<Text>("hand", finger.transform).text = "tap here";
		Get<TutorialController>(models).tutorialFingerPrefab = Template(finger);

		hud.menuBar = BuildMenuBar(h, hud);

		hud.notificationScrollList = UI<VerticalLayoutGroup>("NotificationScrollList", h).GetComponent<RectTransform>();
		hud.fairyNotificationScrollList = UI<VerticalLayoutGroup>("FairyNotificationScrollList", h).GetComponent<RectTransform>();
		hud.testButtonsPrefab = Template(Make("TestButtons", null, typeof(RectTransform), typeof(TestButtonsScript)));
		hud.fpsPrefab = Template(Make("HUDFPS", null, typeof(RectTransform), typeof(HUDFPS)));
		Get<FatCatController>(models).fatCatButton = Make<Button>("FatCatButton", h);

		DiamondDisplay diamonds = Make("DiamondDisplay", h, typeof(DiamondDisplay), typeof(UILocationInfo)).GetComponent<DiamondDisplay>();
		diamonds.flyingDiamondPrefab = Template(Make("FlyingDiamond", null, typeof(FlyingDiamond)));
		Make("InactiveMoneyDisplay", h, typeof(InactiveMoneyDisplay), typeof(UILocationInfo));
		Make("WorldSwitchMask", h, typeof(WorldSwitchMaskScript));

		TechModel tech = Get<TechModel>(models);
		tech.techCardAnimationParent = Make("TechCardAnimationParent", h);
		tech.techCardAnimationPrefab = TechCardAnimationPrefab();
		Get<BusinessModel>(models).businessSuperchargedPS = Template(Make("BusinessSuperchargedPS", null));
		Get<NotificationModel>(models).notificationPrefab = Template(Make("Notification", null, typeof(RectTransform), typeof(Notification)));

		FairyController fairies = Get<FairyController>(models);
		fairies.fairyPrefab = FairyPrefab();
		GameObject fairyNotice = Make("FairyNotification", null, typeof(RectTransform), typeof(FairyNotification), typeof(LayoutElement));
		fairyNotice.GetComponent<LayoutElement>().minHeight = 100;
		fairies.fairyNotificationPrefab = Template(fairyNotice);
		fairies.fairyNotificationIcons = new List<FairyController.FairyNotificationIDSpritePair>();
		foreach (FairyBonusID id in Enum.GetValues(typeof(FairyBonusID)))
			fairies.fairyNotificationIcons.Add(new FairyController.FairyNotificationIDSpritePair { fairyBonusID = id, fairyBonusIcon = Resources.Load<Sprite>("Images/FairyIcons/" + id) });

		PanelModel panels = Get<PanelModel>(models);
		panels.panelRoot = Make("PanelRoot", h).GetComponent<RectTransform>();
		PanelPrefabs(panels);

		ScreenBlocker blocker = Make<ScreenBlocker>("ScreenBlocker", h);
		blocker.clearBlocker = Hidden(Make("clearBlocker", blocker.transform));
		blocker.dimBlocker = Hidden(Make("dimBlocker", blocker.transform));
		blocker.spinner = Hidden(Make("spinner", blocker.transform));
	}

	/// <summary>The menu bar: a tab button (with its highlight and badge) and a panel per tab, the lists the rows go into.</summary>
	static MenuBar BuildMenuBar(Transform hud, HUD hudScript)
	{
		MenuBar bar = Make<MenuBar>("MenuBar", hud);
		Transform m = bar.transform;
		string[] tabs = { "business", "tap", "tech", "perks" };
		bar.tabCounterIcons = new GameObject[4];
		bar.tabCountText = new Text[4];
		for (int i = 0; i < 4; i++)
		{
			GameObject tab = Make(char.ToUpper(tabs[i][0]) + tabs[i].Substring(1) + "Tab", m, typeof(Button), typeof(MenuBarButton));
			Set(bar, tabs[i] + "TabButton", tab.GetComponent<Button>());
			Set(bar, tabs[i] + "MenuButton", tab.GetComponent<MenuBarButton>());
			bar.tabCounterIcons[i] = Make("Badge", tab.transform);
			bar.tabCountText[i] = Make<Text>("Count", bar.tabCounterIcons[i].transform);
		}

		// Businesses: the x1/x10/x100/MAX picker and the rows.
		bar.businessPanel = TabPanel("BusinessPanel", m);
		BuyMultiplierButton picker = Make<BuyMultiplierButton>("BuyMultiplier", bar.businessPanel.transform);
		picker.buyMultiplierButton = Make<Button>("buyMultiplierButton", picker.transform);
		picker.buttonText = Make<Text>("buttonText", picker.buyMultiplierButton.transform);
		picker.multipliersFrame = Make("multipliersFrame", picker.transform, typeof(ToggleGroup));
		foreach (string amount in new[] { "x1", "x10", "x100", "max" })
		{
			Toggle toggle = Make<Toggle>(amount == "max" ? "MAX" : amount, picker.multipliersFrame.transform);
			toggle.group = picker.multipliersFrame.GetComponent<ToggleGroup>();
			Set(picker, amount + "Toggle", toggle);
		}
		bar.businessScrollList = ScrollList("BusinessScrollList", bar.businessPanel.transform, typeof(VerticalLayoutGroup));
		bar.businessListItemPrefab = BusinessRowPrefab();

		// Tap: the player's row first, then the unlockables.
		bar.tapPanel = TabPanel("TapPanel", m);
		UpgradeToggleButton upgradeToggle = Make("UpgradeToggle", bar.tapPanel.transform, typeof(Button), typeof(UpgradeToggleButton)).GetComponent<UpgradeToggleButton>();
		upgradeToggle.toggleButton = upgradeToggle.GetComponent<Button>();
		upgradeToggle.toggleText = Make<Text>("toggleText", upgradeToggle.transform);
		Make<UnlockablesCountTextScript>("UnlockablesCount", bar.tapPanel.transform);
		BuyAllUnlockablesButton buyAll = Make("BuyAllUnlockables", bar.tapPanel.transform, typeof(Button), typeof(Image), typeof(BuyAllUnlockablesButton)).GetComponent<BuyAllUnlockablesButton>();
		buyAll.buyButton = buyAll.GetComponent<Button>();
		buyAll.buttonImage = buyAll.GetComponent<Image>();
		bar.tapScrollList = ScrollList("TapScrollList", bar.tapPanel.transform, typeof(VerticalLayoutGroup));
		hudScript.playerListItem = PlayerRow(bar.tapScrollList);
		bar.unlockablesListItemPrefab = UnlockableRowPrefab();

		// Techs: the card panel and its grid of five columns.
		bar.techPanel = TabPanel("TechPanel", m);
		TechCardPanel cards = bar.techPanel.AddComponent<TechCardPanel>();
		bar.techCardGrid = ScrollList("TechCardGrid", bar.techPanel.transform, typeof(GridLayoutGroup));
		cards.techCardGrid = bar.techCardGrid.GetComponent<GridLayoutGroup>();
		cards.techCardGrid.constraintCount = 5;
		cards.scrollRect = bar.techCardGrid.parent.GetComponent<ScrollRect>();
		GameObject highlight = Template(Make("TechCardHighlight", null, typeof(RectTransform)));
		GameObject techCard = Make("TechCard", null, typeof(RectTransform), typeof(TechCardItemScript), typeof(Image));
		techCard.GetComponent<TechCardItemScript>().highlightPrefab = highlight;
		cards.techCardItemPrefab = Template(techCard);
		cards.techCardBlankItemPrefab = Template(Make("TechCardBlank", null, typeof(RectTransform)));

		// Perks: the diamonds, the three perks (their diamond prices are the scene's: the data holds none;
		// the reset perk prices itself), then the diamond packs.
		bar.perksPanel = TabPanel("PerksPanel", m);
		Make<DiamondUI>("DiamondUI", bar.perksPanel.transform);
		bar.perksScrollList = ScrollList("PerksScrollList", bar.perksPanel.transform, typeof(VerticalLayoutGroup));
		Perk<MakeItRainPerkListItem>("MakeItRainPerk", bar.perksScrollList, SkillID.MakeItRain, 50);
		Perk<DoubleProfitPerkListItem>("DoubleProfitPerk", bar.perksScrollList, SkillID.DoubleProfitVideo, 100);
		Perk<ResetSkillCooldownPerkListItem>("ResetSkillCooldownPerk", bar.perksScrollList, SkillID.ResetSkillCooldown, 0);
		bar.iapListItemPrefab = IAPRowPrefab();
		return bar;
	}

	/// <summary>A tab's panel: it slides in and out (UILocationInfo) and has a close button.</summary>
	static GameObject TabPanel(string name, Transform menuBar)
	{
		GameObject panel = Make(name, menuBar, typeof(UILocationInfo));
		Make("CloseButton", panel.transform, typeof(Button), typeof(CloseScrollListButton));
		return panel;
	}

	/// <summary>A list in a scroll view (the ScrollRect is the list's parent).</summary>
	static RectTransform ScrollList(string name, Transform panel, Type layout)
	{
		ScrollRect view = Make<ScrollRect>("ScrollView", panel);
		view.content = Make(name, view.transform, layout).GetComponent<RectTransform>();
		return view.content;
	}

	/// <summary>The player's row at the top of the Tap list (named "PlayerListItem": the tutorial finds it by name).</summary>
	static PlayerListItem PlayerRow(Transform list)
	{
		PlayerListItem row = Make<PlayerListItem>("PlayerListItem", list);
		Parts(row, "iconImage", "IconGlow", "nameText", "editButton", "levelText", "profitText");
		row.upgradeButton = UpgradeButton(row.transform, out row.upgradeButtonImage, out row.upgradeLocalizedText, out row.costText);
		return row;
	}

	/// <summary>An upgrade button with its image, its label (a LocalizedText on the label's Text) and its cost.</summary>
	static Button UpgradeButton(Transform row, out Image image, out LocalizedText label, out Text cost)
	{
		Button button = Make("upgradeButton", row, typeof(Button), typeof(Image)).GetComponent<Button>();
		image = button.GetComponent<Image>();
		label = Make("label", button.transform, typeof(Text), typeof(LocalizedText)).GetComponent<LocalizedText>();
		label.targetText = label.GetComponent<Text>();
		cost = Make<Text>("costText", button.transform);
		return button;
	}

	static void Perk<T>(string name, Transform list, SkillID skill, int cost) where T : PerkListItem
	{
		T perk = Make<T>(name, list);
		perk.skillID = skill;
		perk.cost = cost;
		perk.buyButton = Make("buyButton", perk.transform, typeof(Button), typeof(Image)).GetComponent<Button>();
		perk.buyButtonImage = perk.buyButton.GetComponent<Image>();
		perk.costText = Make<Text>("costText", perk.buyButton.transform);
	}

	static T Get<T>(Dictionary<Type, Component> models) where T : Component
	{
		return (T)models[typeof(T)];
	}

	static GameObject Hidden(GameObject go)
	{
		go.SetActive(false);
		return go;
	}
}
