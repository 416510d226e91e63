/*
 * Fills a shop row for one IAPItem, showing its icon, the diamond amount, a localized description
 * and the price. The buy button starts a bank purchase of that item.
 */
using UnityEngine;
using UnityEngine.UI;

public class IAPListItem : MonoBehaviour {

	private IAPItem iapItem;


	public Image iconImage;
	public Text nameText;
	public Text descriptionText;
	public Text priceText;
	public Button buyButton;

	// Use this for initialization
	void Awake () {
		buyButton.onClick.AddListener(OnBuyButtonClicked);
	}

	public void Initialize(IAPItem iapItem) {
		this.iapItem = iapItem;
		// The sprite path is built from the enum value's name.
		GHTool.ChangeSprite(iconImage, "Images/Perks/perk_" + iapItem);
		nameText.text = IAPModel.GetIAPAmount(iapItem) + " " + LocalizationModel.GetLocalizedString("DIAMONDS");
		string s = string.Empty;
		// removeAds gets no diamond description, and only diamonds5 and diamonds6 get the extra
		// gold-card line.
		if(iapItem != IAPItem.removeAds) {
			s = LocalizationModel.GetLocalizedString("IAP_DIAMOND_DESCRIPTION");
			s = GHTool.ReplaceStringInString(s, "[XXX]", IAPModel.GetAdsOffString(iapItem));
		}
		string s2 = string.Empty;
		if(iapItem == IAPItem.diamonds5) {
			s2 = "\n" + LocalizationModel.GetLocalizedString("GUARANTEED_GOLD_CARD_1");
		}
		else if (iapItem == IAPItem.diamonds6) {
			s2 = "\n" + LocalizationModel.GetLocalizedString("GUARANTEED_GOLD_CARDS");
			s2 = GHTool.ReplaceStringInString(s2, "[XXX]", ServerVarsModel.iap6GiveNumGoldCards + string.Empty);
		}
		descriptionText.text = s + s2;
		
		// The price string needs an initialized IAP model; until then, UpdatePriceString is added
		// to the loaded delegate so the price appears once loading finishes.
		if(IAPModel.instance.iAPModelInitialized) {
			UpdatePriceString();
		}
		else {
			IAPModel.instance.iAPLoadedDelegate += UpdatePriceString;
		}

	}

	void UpdatePriceString() {
		priceText.text = IAPModel.instance.GetFormattedPrice(iapItem);
	}

	private void OnBuyButtonClicked() {
		IAPModel.instance.PurchaseIAP(iapItem, PurchaseType.Bank, iapItem.ToString());
	}

}
