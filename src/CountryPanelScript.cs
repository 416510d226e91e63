using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// The country panel: the player's country and the date of the server data it was opened with.
/// </summary>
public class CountryPanelScript : PanelScript
{
	public Text countryText;
	public Text dateText;

	public void InitPanelData(Dictionary<string, object> serverData, DateTime dataTime)
	{
		countryText.text = CountryModel.instance.GetMyCountryName();
		dateText.text = GHTool.GetDateString(dataTime);
	}
}
