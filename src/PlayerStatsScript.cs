/*
 * Keeps the stats HUD current. A coroutine rewrites tap profit, business profit, combined profit
 * per second and net worth once a second, then updates the war countdown. The countdown's mode is
 * tracked so that visibility changes happen only when the mode switches. Language changes re-read
 * the title labels and the war text prefix.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PlayerStatsScript : MonoBehaviour
{
	public enum WarStatMode
	{
		None,
		PreWar,
		WarHappening,
		WarEnd
	}

	public Text profitPerTapTitle;
	public Text profitPerTap ;
	public Text businessPPSTitle;
	public Text businessPPS ;
	public Text currentPPSTitle;
	public Text currentPPS ;
	public Text currentNetWorth ;
	public Text timeToWar;
	/// <summary>
	/// Starts as None, so the first tick in any branch counts as a mode switch.
	/// </summary>
	private WarStatMode currentWarStatMode;
	private string warText = string.Empty;

	void Start ()
	{
		LocalizationModel.instance.LanguageChangedDelegate += UpdateLanguage;
		warText = LocalizationModel.GetLocalizedString("TIME_TO_WAR");
		StartCoroutine(UpdateStats());
		UpdateLanguage(LocalizationModel.currentLanguage);
	}

	/// <summary>
	/// Never exits on its own. The combined figure adds the player's smoothed tap rate to the
	/// business rate.
	/// </summary>
	IEnumerator UpdateStats ()
	{
		while (true)
		{
			profitPerTap.text = "$" + GHTool.ShowDoubleInShortString((double)PlayerModel.instance.currentProfit);
			businessPPS.text = "$" + GHTool.ShowDoubleInShortString(BusinessModel.instance.currentTotalBusinessPPS);
			currentPPS.text = "$" + GHTool.ShowDoubleInShortString(PlayerModel.instance.currentStatsPPS + BusinessModel.instance.currentTotalBusinessPPS);
			currentNetWorth.text = LocalizationModel.GetLocalizedString("CURRENT_NET_WORTH_HUD") + ": $" + GHTool.ShowDoubleInShortString((double)PlayerModel.instance.netWorth);
			
			UpdateWarStat();

			yield return new WaitForSeconds(1f);
		}
	}

	void UpdateLanguage (Language newLanguage)
	{
		profitPerTapTitle.text = LocalizationModel.GetLocalizedString("PROFIT_PER_TAP");
		businessPPSTitle.text = LocalizationModel.GetLocalizedString("BUSINESS_PPS");
		currentPPSTitle.text = LocalizationModel.GetLocalizedString("CURRENT_PPS_HUD");
		currentNetWorth.text = LocalizationModel.GetLocalizedString("CURRENT_NET_WORTH_HUD") + ": $" + GHTool.ShowDoubleInShortString((double)PlayerModel.instance.netWorth);
		UpdateWarText();
	}

	private void UpdateWarStat()
	{
		// Pending war results take priority over the countdown. The label is zeroed and shown only
		// once, on entering this mode.
		if(CountryModel.instance.needToShowWarResults)
		{
			if(currentWarStatMode != WarStatMode.WarEnd)
			{
				timeToWar.text = GHTool.ShowTimeSpan(System.TimeSpan.Zero);
				currentWarStatMode = WarStatMode.WarEnd;
				timeToWar.gameObject.SetActive(true);
			}
		}
		else if(CountryModel.instance.GetWarTimeRemaining().TotalSeconds > 0)
		{
			if(currentWarStatMode != WarStatMode.PreWar)
			{
				currentWarStatMode = WarStatMode.PreWar;
				timeToWar.gameObject.SetActive(true);
			}

			timeToWar.text = warText + " " + GHTool.ShowTimeSpan(CountryModel.instance.GetWarTimeRemaining());
		}
		else // war is here
		{
			if(currentWarStatMode != WarStatMode.WarHappening)
			{
				currentWarStatMode = WarStatMode.WarHappening;
			}

			// blink status text
			timeToWar.gameObject.SetActive(!timeToWar.gameObject.activeSelf);

			// Toggling the label's activity on each one-second tick makes it blink. The remaining
			// time is shifted by five minutes, so -60 seconds remaining is shown as a span of 240
			// seconds.
			timeToWar.text = warText + " " + GHTool.ShowTimeSpan(CountryModel.instance.GetWarTimeRemaining().Add(new System.TimeSpan(0,5,0)));
		}
		// Runs after the label is written, so after a mode switch the new prefix appears from the
		// next tick on.
		UpdateWarText();
	}

	private void UpdateWarText()
	{
		if(currentWarStatMode == WarStatMode.PreWar)
		{
			warText = LocalizationModel.GetLocalizedString("TIME_TO_WAR");
		}
		else
		{
			warText = LocalizationModel.GetLocalizedString("WAR_TIME_LEFT");
		}
	}
}
