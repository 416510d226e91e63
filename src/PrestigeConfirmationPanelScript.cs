/*
 * Confirmation step for prestige. On start it fills the labels with the bonus, the new tech cards
 * and the army that the current net worth would yield, and it shows the diamond price. Yes
 * prestiges without diamonds, while No prestiges with diamonds if the player has enough. Both then
 * defer to the base panel handlers.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrestigeConfirmationPanelScript : PanelScript
{
	public Text bonusTitleText;
	public Text bonusText;
	public Text techTitleText;
	public Text techText;
	public Text armyTitleText;
	public Text armyText;
	public Text diamondCostText;
	public RectTransform diamondImage;
	
	void Start()
	{
		DiamondDisplay.Show(0);
		
		SetTitle(LocalizationModel.GetLocalizedString("PRESTIGE"));
		SetDescription(LocalizationModel.GetLocalizedString("PRESTIGE_CONFIRMATION_DESCRIPTION"));

		bonusTitleText.text = LocalizationModel.GetLocalizedString("PRESTIGE_BONUS") + ":";
		techTitleText.text = LocalizationModel.GetLocalizedString("TECH_CARDS") + ":";
		armyTitleText.text = LocalizationModel.GetLocalizedString("ARMY_SENT") + ":";
		yesButtonText.text = LocalizationModel.GetLocalizedString("PRESTIGE_BUTTON_TEXT");
		noButtonText.text = LocalizationModel.GetLocalizedString("PRESTIGE_BUTTON_NO_RESET_TEXT");

		diamondCostText.text = ServerVarsModel.prestigeDiamondCost.ToString();

		// Moves the diamond icon left by the price text's preferred width so that it sits beside
		// the number.
		diamondImage.localPosition = new Vector3(diamondImage.localPosition.x - diamondCostText.preferredWidth, diamondImage.localPosition.y, diamondImage.localPosition.z);

		bonusText.text = "+" + GHTool.ShowDoubleInShortString(CountryModel.instance.CalculatePrestigeAmountByNetworth()).ToString();
		int newTechs = TechModel.instance.GetNewTechCardByNetworth(PlayerModel.instance.netWorth).Count;
		techText.text = newTechs.ToString();
		armyText.text = GHTool.ShowDoubleInShortString(CountryModel.instance.CalculateArmyAmountByNetworth());
	}
	
	protected override void YesButtonHandler()
	{
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
		
		CountryModel.instance.Prestige(false);
		
		base.YesButtonHandler();
	}
	
	protected override void NoButtonHandler()
	{
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
		
		// Prestige(true) is only reached when the diamond check passes. The panel closes through
		// the base handler either way.
		if (IAPModel.instance.CheckEnoughDiamond(ServerVarsModel.prestigeDiamondCost, true))
		{
			CountryModel.instance.Prestige(true);
		}
		
		base.NoButtonHandler();
	}
	
	protected override void OnDestroy()
	{
		// Pairs with the DiamondDisplay.Show call in Start.
		DiamondDisplay.Hide();
		
		base.OnDestroy();
	}
}
