/*
 * Fills one leaderboard row with a country's name, flag, rank and army count, highlights the
 * player's own country, and reports taps back to the owning panel, which toggles the highlight
 * through SelectCountry.
 */
using UnityEngine;
using UnityEngine.UI;

public class GlobalLeaderboardListItem : MonoBehaviour
{
	#region Public Variables

	public Image flag;
	public Image star;
	public Text countryText;
	public Text armyCountText;
    public Text rankText;
	public Button leaderboardCountryButton;
    public GameObject selfBG;
  
    public float xOffset = 230;

	#endregion

	#region Private Variables

	private string countryCode;
	private GlobalLeaderboardPanelScript panel;

	#endregion

	public void InitializeListItem(string country, float armyCount, int rank, GlobalLeaderboardPanelScript leaderboardPanel)
	{		
		countryCode = country;
		panel = leaderboardPanel;
		countryText.text = LocalizationModel.GetLocalizedString ("COUNTRY_NAME_" + country);

        // Places the star just right of the name text, at its preferred width plus xOffset,
        // keeping the star's vertical position.
        Vector2 position = new Vector2(countryText.preferredWidth + xOffset, star.rectTransform.anchoredPosition.y);
        rankText.text = rank.ToString();
        star.rectTransform.anchoredPosition = position;

		GHTool.ChangeSprite(flag, "Images/Flag/CountryFlag_" + countryCode);

		if (country == AccountModel.instance.countryCode)
		{
			star.gameObject.SetActive(true);
            selfBG.SetActive(true);
        }
        else
        {
			star.gameObject.SetActive(false);
            selfBG.SetActive(false);
        }

		armyCountText.text = armyCount.ToString();

		// Adds a listener on each call, so initializing the same row twice would report each tap
		// twice.
		leaderboardCountryButton.onClick.AddListener(CountryLeaderboardButtonPressed);
	}

	#region UI Methods

	/// <summary>
	/// Country Button Pressed.
	/// </summary>
	private void CountryLeaderboardButtonPressed()
	{
		if (panel != null)
		{
			panel.CountryButtonPressed(countryCode, this);
		}
	}

	public void SelectCountry(bool isSelected)
	{
		selfBG.SetActive(isSelected);
	}

	#endregion
}
