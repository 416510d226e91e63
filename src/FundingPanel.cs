/// <summary>
/// Shown when the player has too few diamonds: the smallest pack that covers the need and a value
/// pack, each a shop row that buys through IAPModel.
/// </summary>
public class FundingPanel : PanelScript
{
	public IAPListItem cheapPackItem;
	public IAPListItem valuePackItem;

	/// <summary>
	/// diamondsNeeded is the whole price; the panel shows and covers what is missing of it.
	/// </summary>
	public void InitPanel(int diamondsNeeded)
	{
		int diamondsMissing = diamondsNeeded - IAPModel.instance.diamonds;
		SetTitle("NOT_ENOUGH_DIAMONDS");
		SetDescription(GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("FUNDING_DESCRIPTION"), "[XXX]", diamondsMissing.ToString()));
		SetYesButtonText("CANCEL");
		HideNoButton();

		IAPItem cheapPack = IAPModel.instance.GetCheapDiamondPack(diamondsMissing);
		IAPItem valuePack = IAPModel.instance.GetValueDiamondPack(diamondsMissing);
		cheapPackItem.Initialize(cheapPack);
		valuePackItem.Initialize(valuePack);
		// The value pack row is left out when it is the same pack.
		valuePackItem.gameObject.SetActive(valuePack != cheapPack);
	}
}
