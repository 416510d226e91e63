/*
 * Prestige overview panel. It shows the current prestige bonus and army sent next to what
 * prestiging now would give, and it places the player on a server-supplied leaderboard by army
 * sent. InitPanelData fills the ranking texts and then calls UpdateLanguage, which writes all the
 * other labels. The prestige button checks two net worth thresholds and, once both are met, opens
 * the confirmation panel and closes this one.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PrestigePanelScript : PanelScript
{
	public Text percentileText;

	public Text prestigeBonusOldTitleText;
	public Text prestigeBonusOldText;
	public Text armySentOldTitleText;
	public Text armySentOldText;

	public Text sendMoreArmyText;
	public Text rewardsTitleText;
	public Text prestigeBonusTitleText;
	public Text prestigeBonusText;
	public Text techCardsTitleText;
	public Text techCardsText;
	public Text armySentTitleText;
	public Text armySentText;	
	public Button prestigeButton;
	public Text prestigeButtonText;
	
	void Start()
	{
		prestigeButton.onClick.AddListener(PrestigeButtonPressed);
	}
	
	//data is received from the server, to get more deets about how we are factoring the leaderboard/percentile ranking
	public void InitPanelData(Dictionary<string, object> serverData)
	{
		// Without a leaderboard entry in the data, both ranking texts are hidden.
		if (serverData != null && serverData.ContainsKey("leaderboard"))
		{
			double playerArmy = CountryModel.instance.armySent;
			double previousLeaderboardRequirement = 0;
			int previousTopXPercent = 0;

			List<object> leaderboardList = serverData["leaderboard"] as List<object>;

			//go through the 10 top ranks, then show the first one that player's amount is higher than
			// and that rank requirement is higher than player amount
			if (leaderboardList != null)
			{
				int maxLeaders = leaderboardList.Count;
				int leaderIndex = 0;
				// Entries are read in list order. The first one the army meets, or any with top_n
				// of 100, sets the percentile, and the entry passed over just before it gives the
				// gap. Example: entries (top 1, score 1000) then (top 10, score 200) with army
				// 500. The first is passed over and the second matches, so the panel shows top 10%
				// and 500 more for 1%.
				foreach (object itemObj in leaderboardList)
				{
					Dictionary<string, object> currentItem = itemObj as Dictionary<string, object>;

					if (currentItem != null)
					{
						// Entries that fail the cast or lack either key are skipped without
						// counting toward leaderIndex.
						if (currentItem != null && currentItem.ContainsKey("top_n") && currentItem.ContainsKey("score"))
						{
							double leaderboardRequirement = double.Parse(currentItem["score"].ToString());
							int currentLeaderboardPercent = int.Parse(currentItem["top_n"].ToString());

							// A top_n of 100 matches whatever the army is, so reaching such an
							// entry ends the walk.
							if (playerArmy >= leaderboardRequirement || currentLeaderboardPercent == 100)
							{
								//set data
								this.percentileText.text = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("TOP_PERCENT"), "[XXX]", currentLeaderboardPercent + "%");
								this.percentileText.gameObject.SetActive(true);

								if (previousTopXPercent != 0)
								{									
									sendMoreArmyText.gameObject.SetActive(true);
									string text = LocalizationModel.GetLocalizedString("SEND_MORE_ARMY");
									text = GHTool.ReplaceStringInString(text, "[XXX]", GHTool.ShowDoubleInShortString(previousLeaderboardRequirement - playerArmy));
									text = GHTool.ReplaceStringInString(text, "[YYY]", previousTopXPercent + "%");
									sendMoreArmyText.text = text;
								}
								else
								{
									sendMoreArmyText.gameObject.SetActive(false);
								}
								break;
							}
							else
							{
								previousLeaderboardRequirement = leaderboardRequirement;
								previousTopXPercent = currentLeaderboardPercent;

								leaderIndex++;
								// Reached when the passed-over count equals the list length,
								// meaning nothing matched. The percentile is hidden and the gap is
								// measured to the last entry.
								if (leaderIndex == maxLeaders)
								{
									this.percentileText.gameObject.SetActive(false);
									sendMoreArmyText.gameObject.SetActive(true);
									string text = LocalizationModel.GetLocalizedString("SEND_MORE_ARMY");
									text = GHTool.ReplaceStringInString(text, "[XXX]", GHTool.ShowDoubleInShortString(previousLeaderboardRequirement - playerArmy));
									text = GHTool.ReplaceStringInString(text, "[YYY]", previousTopXPercent + "%");
									sendMoreArmyText.text = text;
								}
							}
						}
					}
				}
				// An empty list leaves the loop without touching the texts, so the gap text is
				// hidden here.
				if (leaderboardList.Count == 0)
				{
					sendMoreArmyText.gameObject.SetActive(false);
				}

				//will not show ranking if army is 0 (meaning never went to prestige)
				if (playerArmy == 0)
				{
					this.percentileText.gameObject.SetActive(false);
				}
			}
		}
		else
		{
			sendMoreArmyText.gameObject.SetActive(false);
			percentileText.gameObject.SetActive(false);
		}
		
		// Writes every other label after the ranking texts are set.
		UpdateLanguage(LocalizationModel.currentLanguage);
	}
	
	public override void UpdateLanguage (Language language)
	{
		base.UpdateLanguage(language);
		
		SetTitle("PRESTIGE");
		SetDescription("HELP_PRESTIGE");
		rewardsTitleText.text = LocalizationModel.GetLocalizedString("PRESTIGE_REWARDS");
		armySentOldTitleText.text = LocalizationModel.GetLocalizedString("ARMY_SENT") + ":";
		armySentTitleText.text = LocalizationModel.GetLocalizedString("ARMY_SENT") + ":";
		prestigeBonusOldTitleText.text = LocalizationModel.GetLocalizedString("PRESTIGE_BONUS") + ":";
		prestigeBonusTitleText.text = LocalizationModel.GetLocalizedString("PRESTIGE_BONUS") + ":";
		techCardsTitleText.text = LocalizationModel.GetLocalizedString("TECH_CARDS") + ":";

		// The Old fields show CountryModel's current prestigeBonus and armySent. The others show
		// what prestiging at the current net worth would give.
		prestigeBonusOldText.text = GHTool.ShowDoubleInShortString(CountryModel.instance.prestigeBonus);
		armySentOldText.text = GHTool.ShowDoubleInShortString(CountryModel.instance.armySent);
		prestigeBonusText.text = GHTool.ShowDoubleInShortString(CountryModel.instance.CalculatePrestigeAmountByNetworth());
		techCardsText.text = TechModel.instance.GetNewTechCardByNetworth(PlayerModel.instance.netWorth).Count.ToString();
		double armySent = CountryModel.instance.CalculateArmyAmountByNetworth();
		// A negative computed army is shown as 0.
		if (armySent < 0)
		{
			armySent = 0;
		}
		armySentText.text = GHTool.ShowDoubleInShortString(armySent);
		prestigeButtonText.text = LocalizationModel.GetLocalizedString("PRESTIGE") + "!";
	}
	
	public void PrestigeButtonPressed()
	{
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
		
		// Net worth must reach both the last prestige's net worth and the server minimum. The
		// first unmet threshold is named, with its amount, in a notification.
		if ((double)PlayerModel.instance.netWorth < CountryModel.instance.lastPrestigeNetworth)
		{
			string notificationStr = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("PRESTIGE_REQUIREMENT"), "{0}", "$" + GHTool.ShowDoubleInShortString(CountryModel.instance.lastPrestigeNetworth));
			NotificationModel.instance.ShowNotification(notificationStr, 5);
		}
		else if ((double)PlayerModel.instance.netWorth < ServerVarsModel.prestigeReq)
		{
			string notificationStr = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("PRESTIGE_REQUIREMENT"), "{0}", "$" + GHTool.ShowDoubleInShortString(ServerVarsModel.prestigeReq));
			NotificationModel.instance.ShowNotification(notificationStr, 5);
		}
		else
		{
			// The confirmation panel is created before this panel notifies its close delegate and
			// destroys itself.
			PanelModel.instance.CreatePrestigeConfirmationPanel();
			if (closeButtonDelegate != null)
			{
				closeButtonDelegate(this);
			}
			DestroyPanel();
		}
	}
}
