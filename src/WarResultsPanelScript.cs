/*
 * Fills the war-result panel from a server dictionary. It needs six keys, and if any is missing or
 * the dictionary is null, it destroys the panel without filling anything. Otherwise it shows the
 * player's flag, country name, date, rank with a medal for the top three, the country's and the
 * player's army counts, and the country bonus. It also shows either a tech discovery line or one
 * of two random news titles.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class WarResultsPanelScript : PanelScript
{

	/// <summary>
	/// Resizing does nothing for this panel.
	/// </summary>
	public override void AutoResizePanel()
	{
	}

	public UnityEngine.UI.Text dateText;
	public UnityEngine.UI.Text countryText;
	public UnityEngine.UI.Text countryRankText;
	public UnityEngine.UI.Text countryArmySentText;
	public UnityEngine.UI.Text earnedMedalText;
	public UnityEngine.UI.Text countryBonusText;
	public UnityEngine.UI.Text techDiscoveryText;
	public UnityEngine.UI.Text selfArmySentText;

	public UnityEngine.UI.Image flagImage;

	public UnityEngine.GameObject goldMedalImage;
	public UnityEngine.GameObject silverMedalImage;
	public UnityEngine.GameObject bronzeMedalImage;
	public UnityEngine.GameObject noMedalText;
	public UnityEngine.GameObject techDiscoveryIcons;

	public void InitPanelData(Dictionary<string, object> serverData)
	{
		// "tech_cards_count" must be present though nothing below reads it. Values are read with
		// ToString and then int.Parse or double.Parse, so non-numeric text throws a
		// FormatException.
		if(serverData != null && serverData.ContainsKey("army_sent") && serverData.ContainsKey("country_army_sent") 
			&& serverData.ContainsKey("country_bonus") && serverData.ContainsKey("country_rank") 
			&& serverData.ContainsKey("tech_card_rewards") && serverData.ContainsKey("tech_cards_count"))
		{
			GHTool.ChangeSprite(flagImage, "Images/Flag/CountryFlag_"+AccountModel.instance.countryCode);

			string countryName = LocalizationModel.GetLocalizedString("COUNTRY_NAME_"+AccountModel.instance.countryCode);

			int countryRank = int.Parse(serverData["country_rank"].ToString());
		
			dateText.text = GHTool.GetDateString(GHTime.currentTime);

			SetTitle("WAR_END_TITLE");

			countryText.text = countryName;
			// The "[XXX]" placeholder becomes a rich-text colored rank: rank 3 gives
			// "<color=#357C9E>#3</color>".
			countryRankText.text = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("RANK_TITLE"), "[XXX]", "<color=#357C9E>#"+countryRank.ToString()+"</color>");
			countryArmySentText.text = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("SENT_SOLDIERS"), "[XXX]", GHTool.ShowDoubleInShortString(double.Parse(serverData["country_army_sent"].ToString())));

			// Any rank below 4 gets a medal: 1 is gold, 2 is silver, and every other value,
			// including 0 or negatives, is bronze. Medal objects are only switched on here, never
			// off.
			if(countryRank < 4)
			{
				if(countryRank == 1)
				{
					goldMedalImage.SetActive(true);
				}
				else if(countryRank == 2)
				{
					silverMedalImage.SetActive(true);
				}
				else
				{
					bronzeMedalImage.SetActive(true);
				}
				// The country name is upper-cased for the medal line.
				earnedMedalText.text = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("COUNTRY_EARN_MEDAL"), "[XXX]", countryName.ToUpper());
				earnedMedalText.gameObject.SetActive(true);
				noMedalText.SetActive(false);
			}
			else
			{
				earnedMedalText.gameObject.SetActive(false);
				noMedalText.SetActive(true);
			}

			// The bonus line uses the "[YYY]" placeholder and appends a percent sign to the raw
			// value.
			string countryBonus = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("BONUS_TITLE"), "[YYY]", serverData["country_bonus"].ToString() + "%");
			countryBonusText.text = countryBonus;

			// "tech_card_rewards" is cast to a list, and any entry at all shows the discovery
			// icons.
			if((serverData["tech_card_rewards"] as List<object>).Count > 0)
			{
				techDiscoveryText.text = LocalizationModel.GetLocalizedString("NEW_TECH_DISCOVERY");
				techDiscoveryIcons.SetActive(true);
			}
			else
			{
				techDiscoveryIcons.SetActive(false);
				// With no rewards, one of two news titles is picked at even odds.
				if(UnityEngine.Random.value < .5f)
				{
					techDiscoveryText.text = LocalizationModel.GetLocalizedString("NEWS_TITLE_1");
				}
				else
				{
					techDiscoveryText.text = LocalizationModel.GetLocalizedString("NEWS_TITLE_2");
				}
			}
			selfArmySentText.text = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("YOU_ARMY_SENT"), "[XXX]", GHTool.ShowDoubleInShortString(double.Parse(serverData["army_sent"].ToString())));
		}
		else
		{
			DestroyPanel();
		}

	}

}
