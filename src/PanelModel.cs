/*
 * Creates UI panels as a singleton factory. Each Create method instantiates a prefab under
 * panelRoot through one of the two CreatePanel overloads, then fetches the panel's script and
 * initializes it; the prefab is either a serialized field or one loaded by path from Resources.
 * The full CreatePanel overload also attaches yes, no and close callbacks, sets title and
 * description, and resizes the panel. The short overload only parents and places it, leaving text
 * to the caller. Loaders that check the Resources result skip creation when it is null, returning
 * null where they return a script.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelModel : Singleton<PanelModel>
{
  /// <summary>
  /// Parent for created panels; both CreatePanel overloads attach a panel here only when its prefab
  /// has a RectTransform.
  /// </summary>
  public RectTransform panelRoot;
  /// <summary>
  /// Prefabs assigned in the scene; the other panels are loaded by Resources path when requested.
  /// </summary>
  public GameObject alertPanelPrefab;
  public GameObject alertPanelSmallPrefab;
  public GameObject alertPanelBigPrefab;
  public GameObject fairyVideoPanelPrefab;
  public GameObject fatCatVideoPanelPrefab;
  public GameObject businessInfoPanelPrefab;
  public GameObject nameInputPanelPrefab;
  public GameObject statsPanelPrefab;
  public GameObject helpPanelPrefab;

  /// <summary>
  /// The prefab must carry a PanelScript, because its delegates and texts are set without a null
  /// check. Callbacks are added with +=, and adding a null delegate leaves the list unchanged, so
  /// callers pass null for buttons they do not handle.
  /// </summary>
  public GameObject CreatePanel(GameObject iPanelPrefab, Vector2 iPosition, PanelScript.YesButtonDelegate iYesButtonDelegate, PanelScript.NoButtonDelegate iNoButtonDelegate, PanelScript.CloseButtonDelegate iCloseButtonDelegate, string iDescription, string iTitle)
  {
    GameObject obj = Instantiate(iPanelPrefab, (Vector3)iPosition, Quaternion.identity) as GameObject;
    RectTransform panelTransform = obj.GetComponent<RectTransform>() as RectTransform;
    // A prefab without a RectTransform stays unparented at the world position given to
    // Instantiate.
    if (panelTransform != null)
    {
      // Passing false keeps the prefab's local layout values instead of preserving its world pose
      // under the new parent.
      obj.transform.SetParent( panelRoot, false );
      // The world point lying iPosition away from panelRoot is converted into the panel's own
      // local space and used as its local position, with z cleared. With iPosition zero, that
      // point is panelRoot's world position.
      Vector3 tempV = panelTransform.InverseTransformPoint((Vector3)((Vector2)panelRoot.transform.position + iPosition));
      tempV.z = 0;
      obj.transform.localPosition = tempV;
    }

    PanelScript panelScript = obj.GetComponent<PanelScript>() as PanelScript;
    panelScript.yesButtonDelegate += iYesButtonDelegate;
    panelScript.closeButtonDelegate += iCloseButtonDelegate;
    panelScript.noButtonDelegate += iNoButtonDelegate;
    panelScript.SetTitle(iTitle);
    panelScript.SetDescription(iDescription);
    panelScript.AutoResizePanel();

    return obj;
  }

  /// <summary>
  /// Lighter overload that only parents and places the panel. It attaches no callbacks, sets no
  /// texts and does not call AutoResizePanel, so callers such as CreateHelpPanel fill in their own
  /// title and description.
  /// </summary>
  public GameObject CreatePanel(GameObject iPanelPrefab)
  {
    GameObject obj = Instantiate(iPanelPrefab, Vector2.zero, Quaternion.identity) as GameObject;
    RectTransform panelTransform = obj.GetComponent<RectTransform>() as RectTransform;
    if (panelTransform != null)
    {
      obj.transform.SetParent( panelRoot, false );
      obj.transform.localPosition = panelTransform.InverseTransformPoint((Vector3)(Vector2)panelRoot.transform.position);
    }

    PanelScript panelScript = obj.GetComponent<PanelScript>() as PanelScript;
    return obj;
  }

  public AlertPanelScript CreateAlertPanel(string iDescription)
  {
    // Both short overloads pass no yes or close callback.
    return CreateAlertPanel(null, null, iDescription, string.Empty);
  }
  public AlertPanelScript CreateAlertPanel(string iDescription, string iTitle)
  {
    return CreateAlertPanel(null, null, iDescription, iTitle);
  }
  /// <summary>
  /// Alert and confirmation panels share alertPanelPrefab, which must carry an AlertPanelScript. An
  /// alert keeps only the yes button, labelled OKAY, and never receives a no callback.
  /// </summary>
  public AlertPanelScript CreateAlertPanel(PanelScript.YesButtonDelegate iYesButtonDelegate, PanelScript.CloseButtonDelegate iCloseButtonDelegate, string iDescription, string iTitle="")
  {
    GameObject obj = CreatePanel(alertPanelPrefab, Vector2.zero, iYesButtonDelegate, null, iCloseButtonDelegate, iDescription, iTitle);
    AlertPanelScript panelScript = obj.GetComponent<AlertPanelScript>() as AlertPanelScript;

    panelScript.SetYesButtonText("OKAY");
    panelScript.HideNoButton();
    return panelScript;
  }

  /// <summary>
  /// Uses the same prefab as the alert but keeps both buttons, labelled YES and NO, and attaches
  /// all three callbacks.
  /// </summary>
  public AlertPanelScript CreateConfirmationPanel(PanelScript.YesButtonDelegate iYesButtonDelegate, PanelScript.NoButtonDelegate iNoButtonDelegate, PanelScript.CloseButtonDelegate iCloseButtonDelegate, string iDescription, string iTitle="")
  {
    GameObject obj = CreatePanel(alertPanelPrefab, Vector2.zero, iYesButtonDelegate, iNoButtonDelegate, iCloseButtonDelegate, iDescription, iTitle);
    AlertPanelScript panelScript = obj.GetComponent<AlertPanelScript>() as AlertPanelScript;

    panelScript.SetYesButtonText("YES");
    panelScript.SetNoButtonText("NO");
    return panelScript;
  }

  public PanelScript CreateHelpPanel()
  {
    // Because this uses the short CreatePanel, the title and description are set here from
    // localized help strings.
    GameObject panelObj = CreatePanel(helpPanelPrefab);
    PanelScript panelScript = panelObj.GetComponent<PanelScript>();
    panelScript.SetYesButtonText("OKAY");
    panelScript.HideNoButton();

    panelScript.SetTitle(LocalizationModel.GetLocalizedString("HELP_TITLE"));
    panelScript.SetDescription(LocalizationModel.GetLocalizedString("TUTORIAL_HELP_DESCRIPTION"));

    return panelScript;
  }
  public AchievementPanel CreateAchievementPanel()
  {
    // Load and initiate the achiev panel
    AchievementPanel script = null;
    // When the Resources load returns null, nothing is created and null is returned. Otherwise the
    // new panel's script is flagged unloadAssetOnClose.
    GameObject panelPrefab = Resources.Load("Prefabs/AchievementPanelPrefab") as GameObject;
    if (panelPrefab != null)
    {
      GameObject panelObj = CreatePanel(panelPrefab, Vector2.zero, null, null, null, string.Empty, string.Empty);
      script = panelObj.GetComponent<AchievementPanel>();
      script.unloadAssetOnClose = true;
    }
    return script;
  }

  public void CreateNewTechnologyPanel()
  {
    // Returns nothing and initializes no script, so the panel is used just as instantiated.
    GameObject panelPrefab = Resources.Load("Prefabs/NewTechsPanel") as GameObject;
    if (panelPrefab != null)
    {
      GameObject panelObj = CreatePanel(panelPrefab);
    }
  }

  public CountryPanelScript CreateCountryPanel(Dictionary<string, object> serverData, System.DateTime dataTime)
  {
    // Load and initiate the country panel
    CountryPanelScript script = null;
    GameObject panelPrefab = Resources.Load("Prefabs/CountryPanelPrefab") as GameObject;
    if (panelPrefab != null)
    {
      GameObject panelObj = CreatePanel(panelPrefab, Vector2.zero, null, null, null, string.Empty, "PRESTIGE");
      script = panelObj.GetComponent<CountryPanelScript>();
      // InitPanelData runs only when the component exists; a prefab without CountryPanelScript
      // yields a plain panel and a null return.
      if (script != null)
      {
        script.InitPanelData(serverData, dataTime);
        script.unloadAssetOnClose = true;
      }
    }
    return script;
  }

  public PrestigePanelScript CreatePrestigePanel()
  {
    // Load and initiate the prestige panel
    PrestigePanelScript script = null;
    GameObject panelPrefab = Resources.Load("Prefabs/PrestigePanelPrefab") as GameObject;
    if (panelPrefab != null)
    {
      GameObject panelObj = CreatePanel(panelPrefab, Vector2.zero, null, null, null, string.Empty, "PRESTIGE");
      script = panelObj.GetComponent<PrestigePanelScript>();
      if (script != null)
      {
        // The prestige panel is initialized with null data.
        script.InitPanelData(null);
        script.unloadAssetOnClose = true;
      }
    }
    return script;
  }

  public CountryPrestigePanelScript CreateCountryPrestigePanel()
  {
    CountryPrestigePanelScript script = null;
    // Unlike the loaders around it, this panel gets no init data and no unloadAssetOnClose flag.
    GameObject panelPrefab = Resources.Load("Prefabs/CountryPrestigePanelPrefab") as GameObject;
    if (panelPrefab != null)
    {
      GameObject panelObj = CreatePanel(panelPrefab, Vector2.zero, null, null, null, string.Empty, "PRESTIGE");
      script = panelObj.GetComponent<CountryPrestigePanelScript>();
    }
    return script;
  }

  public GlobalLeaderboardPanelScript CreateGloablLeaderboardPanel(List<object> dataList)
  {
    // Load and initiate the leaderboard panel
    GlobalLeaderboardPanelScript script = null;
    GameObject panelPrefab = Resources.Load("Prefabs/GlobalLeaderboardPanelPrefab") as GameObject;
    if (panelPrefab != null)
    {
      GameObject panelObj = CreatePanel(panelPrefab, Vector2.zero, null, null, null, string.Empty, string.Empty);
      script = panelObj.GetComponent<GlobalLeaderboardPanelScript>();
      if (script != null)
      {
        // The leaderboard entries arrive as a raw object list and go straight to InitPanelData.
        script.InitPanelData(dataList);
        script.unloadAssetOnClose = true;
      }
    }
    return script;
  }

  public WarResultsPanelScript CreateWarResultsPanel(Dictionary<string, object> serverData)
  {
    // Load and initiate the war results panel
    WarResultsPanelScript script = null;
    GameObject panelPrefab = Resources.Load("Prefabs/WarResultsPanelPrefab") as GameObject;
    if (panelPrefab != null)
    {
      GameObject panelObj = CreatePanel(panelPrefab, Vector2.zero, null, null, null, string.Empty, string.Empty);
      script = panelObj.GetComponent<WarResultsPanelScript>();
      if (script != null)
      {
        script.InitPanelData(serverData);
        script.unloadAssetOnClose = true;
      }
    }
    return script;
  }

	public ActivateWarPanel CreateActivateWarButton(Dictionary<string, object> serverData)
	{
		// Load and initiate the activate war panel	
		ActivateWarPanel script = null;
		// Loads ActivateWarPanel from Resources and passes the server data to InitData.
		GameObject panelPrefab = Resources.Load("Prefabs/ActivateWarPanel") as GameObject;
		if (panelPrefab != null)
		{
			GameObject panelObj = CreatePanel(panelPrefab, Vector2.zero, null, null, null, string.Empty, string.Empty);
			script = panelObj.GetComponent<ActivateWarPanel>();
			if (script != null)
			{
				script.InitData(serverData);
				script.unloadAssetOnClose = true;
			}
		}
		return script;
	}

  public FairyVideoPanel CreateFairyVideoPanel(FairyBonusInfo fairyBonusInfo)
  {
    // Uses the serialized prefab rather than a Resources load; the fairy bonus info reaches the
    // panel only when a FairyVideoPanel component is found.
    GameObject panelObj = CreatePanel(fairyVideoPanelPrefab, Vector2.zero, null, null, null, string.Empty, string.Empty);
    FairyVideoPanel script = panelObj.GetComponent<FairyVideoPanel>() as FairyVideoPanel;
    if (script != null)
    {
      script.InitializeFairyVideoPanel(fairyBonusInfo);
    }
    return script;
  }

  public FatCatVideoPanel CreateFatCatVideoPanel()
  {
    GameObject panelObj = CreatePanel(fatCatVideoPanelPrefab, Vector2.zero, null, null, null, string.Empty, string.Empty);
    FatCatVideoPanel script = panelObj.GetComponent<FatCatVideoPanel>() as FatCatVideoPanel;
    if (script != null)
    {
      script.InitializeFatCatVideoPanel();
    }
    return script;
  }

  public void CreateBusinessInfoPanel(BusinessInfo businessInfo)
  {
    // The BusinessInfoPanel is initialized with the given info but not returned to the caller.
    GameObject panelObj = CreatePanel(businessInfoPanelPrefab, Vector2.zero, null, null, null, string.Empty, string.Empty);
    BusinessInfoPanel script = panelObj.GetComponent<BusinessInfoPanel>() as BusinessInfoPanel;
    if (script != null)
    {
      script.Initialize(businessInfo);
    }
  }
    
  public void CreateOptionPanel()
  {
    // Load prefab from RESOURCE folder
    GameObject panelPrefab = Resources.Load("Prefabs/OptionPanelPrefab") as GameObject;
    // The loaded prefab is used without a null check, so the OptionPanelPrefab resource must
    // exist. InitOptionPanel then copies the current settings into the panel.
    GameObject panelObj = CreatePanel(panelPrefab, Vector2.zero, null, null, null, string.Empty, "OPTIONS");
    OptionPanelScript script = panelObj.GetComponent<OptionPanelScript>() as OptionPanelScript;
    script.InitOptionPanel();
    script.unloadAssetOnClose = true;
  }

  public PrestigeConfirmationPanelScript CreatePrestigeConfirmationPanel()
  {
    // Load and initiate the prestige confirmation panel 
    PrestigeConfirmationPanelScript script = null;
    GameObject panelPrefab = Resources.Load("Prefabs/PrestigeConfirmationPanelPrefab") as GameObject;
    if (panelPrefab != null)
    {
      GameObject panelObj = CreatePanel(panelPrefab, Vector2.zero, null, null, null, string.Empty, string.Empty);
      script = panelObj.GetComponent<PrestigeConfirmationPanelScript>();
      script.unloadAssetOnClose = true;
    }
    return script; 
  }
    
  public void CreateRateGamePanel()
  {
    // Load prefab from RESOURCE folder
    GameObject panelPrefab = Resources.Load("Prefabs/RateGamePanelPrefab") as GameObject;
    // Title and description are passed as keys, and InitRateGamePanel runs after CreatePanel has
    // set them. The resource must exist, because the load result is used unchecked.
    GameObject panelObj = CreatePanel(panelPrefab, Vector2.zero, null, null, null, "RATE_GAME_DESC", "RATE_GAME_TITLE");
    RateGamePanelScript script = panelObj.GetComponent<RateGamePanelScript>();
    script.InitRateGamePanel();
  }

  public void CreateFundingPanel(int diamondsNeeded)
  {
    GameObject fundingPanelPrefab = Resources.Load("Prefabs/FundingPanelPrefab") as GameObject;
    // Both the FundingPanelPrefab resource and its FundingPanel component must exist, since
    // neither is checked before InitPanel receives the diamond count.
    GameObject obj = CreatePanel(fundingPanelPrefab, Vector2.zero, null, null, null, string.Empty, string.Empty);

    // Initial the funding panel
    FundingPanel fundingPanel = obj.GetComponent<FundingPanel>();
    fundingPanel.InitPanel(diamondsNeeded);
    fundingPanel.unloadAssetOnClose = true;
  }

  public TechCardPanelAllScript CreateTechCardPanelAllScript()
  {
    // Load and initial the tech card panel all
    GameObject techCardPanelAllPrefab = Resources.Load("Prefabs/TechCardPanelAllPrefab") as GameObject;
    // InitTechCardPanelAllScript runs only when the script is present; otherwise null is returned.
    GameObject obj = CreatePanel(techCardPanelAllPrefab, Vector2.zero, null, null, null, "TECH_CARD_PANEL_ALL_DESCRIPTION", "TECH_CARD_PANEL_ALL_TITLE");
    TechCardPanelAllScript script = obj.GetComponent<TechCardPanelAllScript>();
    if (script != null)
    {
      script.InitTechCardPanelAllScript();
    }

    return script;
  }

  public SkillsInfoPanelScript CreateSkillsInfoPanel()
  {
    // Load and initial the skills information panel
    GameObject skillsInfoPanelPrefab = Resources.Load("Prefabs/SkillsInfoPanelPrefab") as GameObject;
    // Follows the same pattern as the tech card panel: key-based texts, then init only when
    // SkillsInfoPanelScript is found.
    GameObject obj = CreatePanel(skillsInfoPanelPrefab, Vector2.zero, null, null, null, "SKILL_INFO_ALL_DESCRIPTION", "SKILL_INFO_ALL_TITLE");
    SkillsInfoPanelScript script = obj.GetComponent<SkillsInfoPanelScript>();
    if (script != null)
    {
      script.InitSkillsInfoPanelScript();
    }

    return script;
  }

  public TextInputPanelScript CreateNameInputPanel(bool isNewGame = false)
  {
    GameObject obj = CreatePanel(nameInputPanelPrefab, Vector2.zero, null, null, null, string.Empty, string.Empty);
    TextInputPanelScript panelScript = obj.GetComponent<TextInputPanelScript>();
    if (panelScript != null)
    {
      panelScript.SetYesButtonText("YES");
      panelScript.SetNoButtonText("CANCEL");
      // if is no enter name made, we need to create an solid panel (disable the small close and big close button)
      if (isNewGame)
      {
        panelScript.SetTitle("NAME_INPUT_INIT_TITLE");
        panelScript.SetDescription("NAME_INPUT_INIT_DESC");
        panelScript.HideNoButton();
        panelScript.ShowSmallCloseButton(false);
        panelScript.bigCloseButtonNeedToDestroyPanel = false;
      } else {
        panelScript.SetTitle("NAME_INPUT_TITLE");
        panelScript.SetDescription("NAME_INPUT_DESC");
      }
      // The starting text is the current display name, or the localized default when that name is
      // null or empty. The yes callback captures this value.
      string currentName = string.IsNullOrEmpty(Singleton<AccountModel>.instance.displayName) == true ?
        LocalizationModel.GetLocalizedString("DEFAULT_NAME") : Singleton<AccountModel>.instance.displayName;
      
      panelScript.SetMaxLength(16);
      panelScript.SetText(currentName);
      panelScript.SetPlaceHolderText(string.Empty);
      // On yes, the entered text is trimmed and saved, and empty or whitespace-only input falls
      // back to the name shown at creation. For example, "  Ann " saves Ann, and "   " trims to
      // empty and saves the captured name.
      panelScript.yesButtonDelegate += (PanelScript panel) => {
        string input = panelScript.GetText();
        if (string.IsNullOrEmpty(input) == true)
        {
          input = currentName;
        } else {
          input = input.Trim();
          if (input.Length == 0)
          {
            input = currentName;
          }
        }
        Singleton<AccountModel>.instance.SetDisplayName(input);
      };
    }
    return panelScript;
  }

  public StatsPanelScript CreatStatsPanel()
  {

    // Uses the serialized statsPanelPrefab with description and title keys, and returns the script
    // without further initialization.
    GameObject obj = CreatePanel(statsPanelPrefab, Vector2.zero, null, null, null, "STATS_DESCRIPTION", "PLAYER_STATS");
    StatsPanelScript panelScript = obj.GetComponent<StatsPanelScript>();
    return panelScript;
  }
}
