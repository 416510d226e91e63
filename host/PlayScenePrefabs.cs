// The PlayScene's prefabs: the templates the fields point at (list rows, panels, the money, the
// fairy, tech cards ...) and every path the scripts ask Resources.Load("Prefabs/...") for, each
// carrying its script. Their fields not set here are blanks, filled before a clone's Awake.
using System;
using UnityEngine;
using UnityEngine.UI;

public static partial class PlayScene
{
	/// <summary>PanelModel's panel prefab fields: the template's name and script.</summary>
	static readonly (string field, string name, Type script)[] PanelFields =
	{
		("alertPanelPrefab", "AlertPanel", typeof(AlertPanelScript)), ("alertPanelSmallPrefab", "AlertPanelSmall", typeof(AlertPanelScript)),
		("alertPanelBigPrefab", "AlertPanelBig", typeof(AlertPanelScript)), ("fairyVideoPanelPrefab", "FairyVideoPanel", typeof(FairyVideoPanel)),
		("fatCatVideoPanelPrefab", "FatCatVideoPanel", typeof(FatCatVideoPanel)), ("businessInfoPanelPrefab", "BusinessInfoPanel", typeof(BusinessInfoPanel)),
		("nameInputPanelPrefab", "NameInputPanel", typeof(TextInputPanelScript)), ("statsPanelPrefab", "StatsPanel", typeof(StatsPanelScript)),
		("helpPanelPrefab", "HelpPanel", typeof(PanelScript)),
	};

	/// <summary>Resources prefabs that are a plain panel of their script.</summary>
	static readonly (string path, Type script)[] PlainPanels =
	{
		("FundingPanelPrefab", typeof(FundingPanel)), ("NewTechsPanel", typeof(NewTechnologyPanelScript)),
		("CountryPanelPrefab", typeof(CountryPanelScript)), ("PrestigePanelPrefab", typeof(PrestigePanelScript)),
		("CountryPrestigePanelPrefab", typeof(CountryPrestigePanelScript)), ("WarResultsPanelPrefab", typeof(WarResultsPanelScript)),
		("ActivateWarPanel", typeof(ActivateWarPanel)), ("PrestigeConfirmationPanelPrefab", typeof(PrestigeConfirmationPanelScript)),
	};

	/// <summary>The panels PanelModel opens: its prefab fields and the Resources panel paths.</summary>
	static void PanelPrefabs(PanelModel panels)
	{
		foreach (var p in PanelFields) Set(panels, p.field, Template(Panel(p.name, p.script).gameObject));
		GameObject statRow = ItemTemplate("StatsPanelStat", typeof(StatsPanelStatScript));
		panels.statsPanelPrefab.GetComponent<StatsPanelScript>().listItemPrefab = statRow;

		foreach (var p in PlainPanels) Prefab(p.path, Panel(p.path.Replace("Prefab", ""), p.script).gameObject);

		OptionPanelScript options = (OptionPanelScript)Panel("OptionPanel", typeof(OptionPanelScript));
		options.fatCatButton = Make("fatCatButton", options.transform, typeof(Button), typeof(Image)).GetComponent<Button>();
		Prefab("OptionPanelPrefab", options.gameObject);
		RateGamePanelScript rate = (RateGamePanelScript)Panel("RateGamePanel", typeof(RateGamePanelScript));
		rate.starButtons = new Button[5];
		for (int i = 0; i < 5; i++) rate.starButtons[i] = Make("star" + (i + 1), rate.transform, typeof(Button), typeof(Image)).GetComponent<Button>();
		Prefab("RateGamePanelPrefab", rate.gameObject);
		TechCardPanelAllScript allTechs = (TechCardPanelAllScript)Panel("TechCardPanelAll", typeof(TechCardPanelAllScript));
		allTechs.techCardItemForAllTechPanelPrefab = ItemTemplate("TechCardItemForAllTechPanel", typeof(TechCardItemForAllTechPanel));
		Prefab("TechCardPanelAllPrefab", allTechs.gameObject);
		SkillsInfoPanelScript skills = (SkillsInfoPanelScript)Panel("SkillsInfoPanel", typeof(SkillsInfoPanelScript));
		skills.listItemPrefab = ItemTemplate("SkillItem", typeof(SkillItemScript));
		Prefab("SkillsInfoPanelPrefab", skills.gameObject);
		AchievementPanel achievements = (AchievementPanel)Panel("AchievementPanel", typeof(AchievementPanel));
		achievements.listItemPrefab = statRow;
		Prefab("AchievementPanelPrefab", achievements.gameObject);
		GlobalLeaderboardPanelScript leaderboard = (GlobalLeaderboardPanelScript)Panel("GlobalLeaderboardPanel", typeof(GlobalLeaderboardPanelScript));
		leaderboard.listItemPrefab = ItemTemplate("GlobalLeaderboardListItem", typeof(GlobalLeaderboardListItem));
		Prefab("GlobalLeaderboardPanelPrefab", leaderboard.gameObject);

		WarResultsManager war = UI<WarResultsManager>("WarLWF", null);
		war.newsReport = Lwf(Make<WarNewsLWFSprite>("newsReport", war.transform), "WarNewsReport");
		war.newsScreen = Lwf(Make<WarNewsLWFSprite>("newsScreen", war.transform), "WarNewsScreen");
		war.soldierStartX = 6;
		war.soldierEndX = 0;
		Prefab("WarLWFPrefab", war.gameObject);
		WarFlagScript flag = Make<WarFlagScript>("WarFlag", null);
		flag.minMoveTime = 1;
		flag.maxMoveTime = 3;
		Prefab("WarFlagPrefab", flag.gameObject);
		Prefab("WarSoldierPrefab", Lwf(Make<WarSoldierLWFSprite>("WarSoldier", null), "WarSoldier").gameObject);
	}

	/// <summary>A panel of the script: title, description, the yes and no buttons with their labels; the rest are blanks.</summary>
	static PanelScript Panel(string name, Type script)
	{
		PanelScript panel = (PanelScript)Make(name, null, typeof(RectTransform), script).GetComponent(script);
		Parts(panel, "title", "description");
		panel.yesButton = Make<Button>("yesButton", panel.transform);
		panel.yesButtonText = Make<Text>("yesButtonText", panel.yesButton.transform);
		panel.noButton = Make<Button>("noButton", panel.transform);
		panel.noButtonText = Make<Text>("noButtonText", panel.noButton.transform);
		return panel;
	}

	/// <summary>A UI list item template carrying its script.</summary>
	static GameObject ItemTemplate(string name, Type script)
	{
		return Template(Make(name, null, typeof(RectTransform), script));
	}

	/// <summary>A business row: the upgrade button (label and cost), the info button, the notice.</summary>
	static GameObject BusinessRowPrefab()
	{
		BusinessListItem row = UI<BusinessListItem>("BusinessRow", null);
		Parts(row, "icon", "businessIDText", "levelText", "profitText", "timerBarFillRect", "timerBarText");
		row.upgradeButton = UpgradeButton(row.transform, out row.upgradeButtonImage, out row.upgradeLocalizedText, out row.costText);
		row.notificationGO = Make("notificationGO", row.transform);
		row.notificationText = Make<Text>("notificationText", row.notificationGO.transform);
		return Template(row.gameObject);
	}

	static GameObject UnlockableRowPrefab()
	{
		UnlockableListItem row = UI<UnlockableListItem>("UnlockableRow", null);
		Parts(row, "icon", "nameText", "descriptionText");
		row.buyButton = Make("buyButton", row.transform, typeof(Button), typeof(Image)).GetComponent<Button>();
		row.upgradeButtonImage = row.buyButton.GetComponent<Image>();
		row.costText = Make<Text>("costText", row.buyButton.transform);
		return Template(row.gameObject);
	}

	static GameObject IAPRowPrefab()
	{
		IAPListItem row = UI<IAPListItem>("IAPRow", null);
		Parts(row, "iconImage", "nameText", "descriptionText");
		row.buyButton = Make<Button>("buyButton", row.transform);
		row.priceText = Make<Text>("priceText", row.buyButton.transform);
		return Template(row.gameObject);
	}

	/// <summary>Dropped money (layer 9): a falling body whose own sphere is what the player's collect cast finds.</summary>
	static GameObject DroppedMoneyPrefab()
	{
		DroppedMoneyScript money = Make("DroppedMoney", null, typeof(DroppedMoneyScript), typeof(Rigidbody), typeof(SphereCollider)).GetComponent<DroppedMoneyScript>();
		money.gameObject.layer = 9;
		money.sphereCollider = money.GetComponent<SphereCollider>();
		money.sphereCollider.radius = 0.4f;
		money.moneySprite = Lwf(Make<LWFSprite>("moneySprite", money.transform), "Money");
		money.bagSprite = Lwf(Make<LWFSprite>("bagSprite", money.transform), "MoneyBag");
		money.bagMoneySprite = Lwf(Make<LWFSprite>("bagMoneySprite", money.transform), "MoneyBag");
		money.tapCritMoney = Lwf(Make<LWFSprite>("tapCritMoney", money.transform), "MoneyBag");
		return Template(money.gameObject);
	}

	/// <summary>The fairy: touchable through its own (trigger) collider; a tap drops its chest.</summary>
	static GameObject FairyPrefab()
	{
		FairyScript fairy = Make("Fairy", null, typeof(FairyScript), typeof(BoxCollider)).GetComponent<FairyScript>();
		BoxCollider box = fairy.GetComponent<BoxCollider>();
		box.size = new Vector3(1.5f, 1.5f, 1);
		box.isTrigger = true;
		fairy.chestPrefab = Template(Make("FairyChest", null, typeof(FairyChest)));
		return Template(fairy.gameObject);
	}

	/// <summary>The new tech card animation: the card's and the player's LWF movies.</summary>
	static GameObject TechCardAnimationPrefab()
	{
		TechCardAnimationScript card = UI<TechCardAnimationScript>("TechCardAnimation", null);
		card.techCardSprite = Lwf(Make<LWFSprite>("techCardSprite", card.transform), "TechCard");
		card.playerLWF = Lwf(Make<LWFSprite>("playerLWF", card.transform), "TechCardPlayer");
		return Template(card.gameObject);
	}
}
