/*
 * Builds the global leaderboard panel from a list of parsed JSON country entries: InitPanelData
 * creates one GlobalLeaderboardListItem per usable entry in list order and fills the header with
 * the player's country medals, multiplier and rank. Tapping a row comes back through
 * CountryButtonPressed, which walks the same stored list again to refill the header for that
 * country and moves the highlight from the previously selected row to the tapped one. Rank is the
 * position among usable entries, so both walks give the same number.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using MiniJSON;

public sealed class GlobalLeaderboardPanelScript : PanelScript
{
	#region Public Variables
	public RectTransform panelScrollRect;
	public GameObject listItemPrefab;
    public Text rankText;
	public Text countryText;
	public Text multiplierText;
	public Text goldMedalText;
	public Text silverMedalText;
	public Text bronzeMedalText;
	public Text dateText;
	public Button questionMarkButton;

	public GameObject goldMedalGrey;
	public GameObject silverMedalGrey;
	public GameObject bronzeMedalGrey;

	#endregion

	#region Private Variables

	private GlobalLeaderboardListItem selectedCountry;
    /// <summary>
    /// Kept from InitPanelData so SelectCountry can look a country up again; until then
    /// SelectCountry does nothing.
    /// </summary>
    private List<object> dataList;

	#endregion

	#region Unity Methods

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		questionMarkButton.onClick.AddListener(HelpButtonPressed);
	}

	#endregion

	#region Public Methods

	public void InitPanelData(List<object> dataList)
	{
        this.dataList = dataList;

        string countryCodeTmp = string.Empty;
        string myCountryCode = AccountModel.instance.countryCode;

        // Ranks start at 1 and advance only for entries that are dictionaries with both
        // country_code and score, so skipped entries leave no gaps.
        int rank = 1;
		foreach (object countryDataObj in dataList)
		{
			Dictionary<string, object> countryData = countryDataObj as Dictionary<string, object>;

			if (countryData == null)
				continue;

            if (!countryData.ContainsKey("country_code") || !countryData.ContainsKey("score"))
            {
                continue;
            }

			countryCodeTmp = countryData["country_code"].ToString();
			// The score text is parsed and rounded to a whole number, e.g. "1234.6" shows as 1235.
			float armyCountTmp = Mathf.Round(float.Parse(countryData["score"].ToString()));

			AddListItem(countryCodeTmp, armyCountTmp, rank);

            if(countryCodeTmp == myCountryCode)
            {
				// The player's own entry must also carry gold_medals, silver_medals, bronze_medals
				// and multiplier, or the lookup throws.
				SetUpMetals(int.Parse(countryData["gold_medals"].ToString()), int.Parse(countryData["silver_medals"].ToString()), int.Parse(countryData["bronze_medals"].ToString()));

                multiplierText.text = LocalizationModel.GetLocalizedString("MULTIPLIER") + ": x" + GetMultiplierString(countryData["multiplier"].ToString());
                rankText.text = LocalizationModel.GetLocalizedString ("Rank") + " #" + rank.ToString();
            }

            rank++;
        }
        SetTitle("LEADERBOARD");
        SetDescription(string.Empty);

		dateText.text = GHTool.GetDateString (GHTime.currentTime);

		countryText.text = LocalizationModel.GetLocalizedString ("COUNTRY_NAME_" + myCountryCode);
	}

	/// <summary>
	/// Adds the list item.
	/// </summary>
	/// <param name="countryCode">Country code.</param>
	/// <param name="num">Army count.</param>
	/// <param name="rank">Rank.</param>
	private void AddListItem(string countryCode, float num, int rank)
	{
		GameObject newListItem = Instantiate(listItemPrefab);
		if (newListItem != null)
		{
			GlobalLeaderboardListItem leaderboardListItem = newListItem.GetComponent<GlobalLeaderboardListItem>();
			if (leaderboardListItem != null)
			{
				leaderboardListItem.InitializeListItem(countryCode, num, rank, this);

				newListItem.transform.SetParent(panelScrollRect, false);

				// The player's row starts as the selected one, so the first tap on another row
				// clears its highlight.
				if (countryCode == AccountModel.instance.countryCode)
				{
					selectedCountry = leaderboardListItem;
				}
			}
		}
	}

	#endregion

	#region UI Methods

	/// <summary>
	/// Country button pressed.
	/// </summary>
	/// <param name="country">Country.</param>
	public void CountryButtonPressed(string country, GlobalLeaderboardListItem newCountry)
	{
		if (!string.IsNullOrEmpty(country) && newCountry != null)
		{
			SelectCountry(country, newCountry);
		}
	}

	/// <summary>
	/// Selects the country.
	/// </summary>
	/// <param name="newCountryCode">New country.</param>
	private void SelectCountry(string newCountryCode, GlobalLeaderboardListItem newCountry)
    {
        if (dataList == null)
            return;

        int rank = 1;
        foreach (object countryDataObj in dataList)
        {
            Dictionary<string, object> countryData = countryDataObj as Dictionary<string, object>;

            if (countryData == null)
                continue;

            if (!countryData.ContainsKey("country_code") || !countryData.ContainsKey("score"))
            {
                continue;
            }

            string countryCodeTmp = countryData["country_code"].ToString();
            float armyCountTmp = Mathf.Round(float.Parse(countryData["score"].ToString()));
            
            if (countryCodeTmp == newCountryCode)
            {
				SetUpMetals(int.Parse(countryData["gold_medals"].ToString()), int.Parse(countryData["silver_medals"].ToString()), int.Parse(countryData["bronze_medals"].ToString()));
				multiplierText.text = LocalizationModel.GetLocalizedString("MULTIPLIER") + ": x" + GetMultiplierString(countryData["multiplier"].ToString());
                rankText.text = LocalizationModel.GetLocalizedString("Rank") + " #" + rank.ToString();
                // Stops at the first matching code; the rank counted so far is that row's rank.
                break;
            }
            rank++;
        }

        countryText.text = LocalizationModel.GetLocalizedString ("COUNTRY_NAME_" + newCountryCode);

		// Unhighlights the old row before highlighting the new one, so tapping the already
		// selected row leaves it highlighted.
		if (selectedCountry != null)
		{
			selectedCountry.SelectCountry(false);
		}

		newCountry.SelectCountry(true);

		selectedCountry = newCountry;
	}

	/// <summary>
	/// Sets the medal counts.
	/// </summary>
	/// <param name="goldMedalCount">goldMedals count.</param>
	/// <param name="silverMedalCount">silverMedals count.</param>
	/// <param name="bronzeMedalCount">bronzeMedals count.</param>
	private void SetUpMetals(int goldMedalCount, int silverMedalCount, int bronzeMedalCount)
	{
		goldMedalText.text = goldMedalCount.ToString();
		silverMedalText.text = silverMedalCount.ToString();
		bronzeMedalText.text = bronzeMedalCount.ToString();

		// A zero count shows the grey medal overlay.
		goldMedalGrey.SetActive(goldMedalCount == 0);
		silverMedalGrey.SetActive(silverMedalCount == 0);
		bronzeMedalGrey.SetActive(bronzeMedalCount == 0);
	}

	public string GetMultiplierString(string multStringOrig)
	{
		// Keeps at most the first four characters, e.g. "1.2345" becomes "1.23" and "2" stays as
		// is.
		if(multStringOrig.Length <= 4)
		{
			return multStringOrig;
		}

		return multStringOrig.Substring(0, 4);
	}

	/// <summary>
	/// Help Button Pressed.
	/// </summary>
	public void HelpButtonPressed()
	{
		// Opens the war help alert with its title key and plays the click sound.
		PanelModel.instance.CreateAlertPanel ("HELP_WAR", "HELP_TITLE");
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
	}

	#endregion
}
