using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of every panel. The yes, no and close buttons fire their delegate with this panel and then
/// close it, unless the panel was made not closable. Title, description and button texts are
/// localization keys; text that is no key passes through unchanged.
/// </summary>
public class PanelScript : MonoBehaviour
{
	public delegate void YesButtonDelegate(PanelScript panelScript);
	public delegate void NoButtonDelegate(PanelScript panelScript);
	public delegate void CloseButtonDelegate(PanelScript panelScript);

	public YesButtonDelegate yesButtonDelegate;
	public NoButtonDelegate noButtonDelegate;
	public CloseButtonDelegate closeButtonDelegate;

	public Text title;
	public Text description;
	public Button yesButton;
	public Text yesButtonText;
	public Button noButton;
	public Text noButtonText;
	public Button smallCloseButton;
	/// <summary>
	/// The dark area around the panel; a tap there closes it like the small close button.
	/// </summary>
	public Button bigCloseButton;

	public bool unloadAssetOnClose;
	public bool bigCloseButtonNeedToDestroyPanel = true;

	protected bool closable = true;

	// The keys last set, so a language change can show them again in the new language.
	string titleID;
	string descriptionID;
	string yesButtonID;
	string noButtonID;

	protected virtual void Awake()
	{
		yesButton.onClick.AddListener(YesButtonHandler);
		noButton.onClick.AddListener(NoButtonHandler);
		smallCloseButton.onClick.AddListener(CloseButtonHandler);
		bigCloseButton.onClick.AddListener(BigCloseButtonHandler);
		LocalizationModel.instance.LanguageChangedDelegate += UpdateLanguage;
	}

	protected virtual void OnDestroy()
	{
		LocalizationModel.instance.LanguageChangedDelegate -= UpdateLanguage;
	}

	public void SetTitle(string iTitle)
	{
		titleID = iTitle;
		title.text = LocalizationModel.GetLocalizedString(iTitle);
	}

	public void SetDescription(string iDescription)
	{
		descriptionID = iDescription;
		description.text = LocalizationModel.GetLocalizedString(iDescription);
	}

	public void SetYesButtonText(string iText)
	{
		yesButtonID = iText;
		yesButtonText.text = LocalizationModel.GetLocalizedString(iText);
	}

	public void SetNoButtonText(string iText)
	{
		noButtonID = iText;
		noButtonText.text = LocalizationModel.GetLocalizedString(iText);
	}

	public void HideNoButton()
	{
		noButton.gameObject.SetActive(false);
	}

	public void ShowSmallCloseButton(bool iShow)
	{
		smallCloseButton.gameObject.SetActive(iShow);
	}

	/// <summary>
	/// Grows the panel by as much as the description needs beyond its own height, so long texts
	/// fit. It never shrinks.
	/// </summary>
	public virtual void AutoResizePanel()
	{
		RectTransform descriptionRect = description.rectTransform;
		float extraHeight = description.preferredHeight - descriptionRect.sizeDelta.y;
		if (extraHeight > 0)
		{
			descriptionRect.sizeDelta += new Vector2(0, extraHeight);
			RectTransform panelRect = transform as RectTransform;
			if (panelRect != null)
			{
				panelRect.sizeDelta += new Vector2(0, extraHeight);
			}
		}
	}

	/// <summary>
	/// The buttons still fire their delegates but no longer close the panel; only DestroyPanel
	/// does.
	/// </summary>
	public void MakePanelNotClosable()
	{
		closable = false;
		ShowSmallCloseButton(false);
	}

	public void DestroyPanel()
	{
		Destroy(gameObject);
		if (unloadAssetOnClose)
		{
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// Texts set directly, not through the setters, are left as they are.
	/// </summary>
	public virtual void UpdateLanguage(Language language)
	{
		UpdateText(title, titleID);
		UpdateText(description, descriptionID);
		UpdateText(yesButtonText, yesButtonID);
		UpdateText(noButtonText, noButtonID);
	}

	static void UpdateText(Text text, string stringID)
	{
		if (!string.IsNullOrEmpty(stringID))
		{
			text.text = LocalizationModel.GetLocalizedString(stringID);
		}
	}

	protected virtual void YesButtonHandler()
	{
		if (yesButtonDelegate != null)
		{
			yesButtonDelegate(this);
		}
		ClosePanel();
	}

	protected virtual void NoButtonHandler()
	{
		if (noButtonDelegate != null)
		{
			noButtonDelegate(this);
		}
		ClosePanel();
	}

	void CloseButtonHandler()
	{
		if (closeButtonDelegate != null)
		{
			closeButtonDelegate(this);
		}
		ClosePanel();
	}

	void BigCloseButtonHandler()
	{
		if (bigCloseButtonNeedToDestroyPanel && closable)
		{
			CloseButtonHandler();
		}
	}

	void ClosePanel()
	{
		if (closable)
		{
			DestroyPanel();
		}
	}
}
