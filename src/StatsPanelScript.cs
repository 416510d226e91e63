/*
 * Builds the statistics panel by reading values from the achievement, country, skill and time
 * models, pairing each localized label with a formatted value, and adding one list item per pair
 * under the scroll content in call order. All rows are added in Start. The stats container is then
 * given the scroll width and a zero height, and a coroutine sets the final height a frame later.
 * Each row is an instance of the list item prefab, filled through its StatsPanelStatScript.
 */
using UnityEngine;
using System.Collections;

public class StatsPanelScript : PanelScript {

	public RectTransform panelScrollRect;
	public RectTransform descriptionRect;
	public RectTransform statsRect;
	public GameObject listItemPrefab;

	// Use this for initialization
	void Start () 
	{
		// Active time is divided by 60 and truncated before it replaces [XXX] in the localized
		// minutes string, so 125 gives 2.
		AddListItem(LocalizationModel.GetLocalizedString("TIME_PLAYED") + ":",                       GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("MINUTES"), "[XXX]",((int)(GHTime.totalActiveTime/60)).ToString()));
		AddListItem(LocalizationModel.GetLocalizedString("TOTAL_TAPS") + ":",                        Singleton<AchievementModel>.instance.statsTaps.ToString());
				
		// Prestige counts are joined with slashes. World1 is always shown, and World2 and World3
		// are added only when above zero, so counts 3, 1 and 0 give "3/1".
		string prestigeCount = "" + Singleton<CountryModel>.instance.GetPrestigeCountForWorld(WorldID.World1);
		if (Singleton<CountryModel>.instance.GetPrestigeCountForWorld(WorldID.World2) > 0) {
			prestigeCount += "/" + Singleton<CountryModel>.instance.GetPrestigeCountForWorld(WorldID.World2);
		}
		if (Singleton<CountryModel>.instance.GetPrestigeCountForWorld(WorldID.World3) > 0) {
			prestigeCount += "/" + Singleton<CountryModel>.instance.GetPrestigeCountForWorld(WorldID.World3);
		}
		AddListItem(LocalizationModel.GetLocalizedString("PRESTIGE_COUNT") + ":",                    prestigeCount);
		AddListItem(LocalizationModel.GetLocalizedString("MAX_NET_WORTH") + ":",                     GHTool.ShowDoubleInShortString(Singleton<AchievementModel>.instance.statsMaxNetworth));
		AddListItem(LocalizationModel.GetLocalizedString("MAX_BUSINESS_PPS") + ":",                  GHTool.ShowDoubleInShortString(Singleton<AchievementModel>.instance.statsMaxBusinessPPS));
		AddListItem(LocalizationModel.GetLocalizedString("TOTAL_PROFIT") + ":",                      GHTool.ShowDoubleInShortString(Singleton<AchievementModel>.instance.statsAccuCash));
		AddListItem(LocalizationModel.GetLocalizedString("TOTAL_ARMY_SENT") + ":",                   GHTool.ShowDoubleInShortString(Singleton<AchievementModel>.instance.statsTotalArmySent));
		AddListItem(LocalizationModel.GetLocalizedString("TOTAL_ROCKET_RECIEVED") + ":",             Singleton<AchievementModel>.instance.statsFairyClicked.ToString());
		
		// SkillID values 1 to 5 map to statsSkillCount indexes 0 to 4, so that array needs at
		// least five entries.
		for (int i = 1; i <= 5; ++i) {
			string skillString = Singleton<SkillModel>.instance.GetSkillName((SkillID)i);
			AddListItem(GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("SKILL_COUNT"), "[XXX]", skillString) + ":",			  
				Singleton<AchievementModel>.instance.statsSkillCount[i-1].ToString());			
		}		
		
		AddListItem(LocalizationModel.GetLocalizedString("TOTAL_CASH_STACK") + ":",                  Singleton<AchievementModel>.instance.statsAccuCritical.ToString());
		AddListItem(LocalizationModel.GetLocalizedString("TOTAL_TAP_UPGRADE") + ":",                 Singleton<AchievementModel>.instance.statsAccuPlayerUpgrades.ToString());
		AddListItem(LocalizationModel.GetLocalizedString("TOTAL_BUSINESS_UPGRADE") + ":",            Singleton<AchievementModel>.instance.statsAccuBusinessUpgrades.ToString());
		AddListItem(LocalizationModel.GetLocalizedString("TOTAL_BUSINESS_IMPROVEMENT") + ":",        Singleton<AchievementModel>.instance.statsAccuImprovements.ToString());
		AddListItem(LocalizationModel.GetLocalizedString("TOTAL_UNLOCKABLES") + ":",                 Singleton<AchievementModel>.instance.statsAccuUnlockables.ToString());
		AddListItem(LocalizationModel.GetLocalizedString("DAYS_SINCE_INSTALL") + ":",                Singleton<AchievementModel>.instance.GetDaysPlayed().ToString());
		
		// The width follows the scroll rect straight away, but the height stays zero until
		// SetHeight runs.
		statsRect.sizeDelta = new Vector2(panelScrollRect.sizeDelta.x,0);
		StartCoroutine(SetHeight());
	}
	
	IEnumerator SetHeight()
	{
		// Waiting one frame means the sizes below are read only after the rows added in Start have
		// been in place for a frame.
		yield return null;
		// The height is the description height plus the scroll rect height plus 50, so heights of
		// 200 and 1000 give 1250.
		float rectHeight = descriptionRect.sizeDelta.y + panelScrollRect.sizeDelta.y + 50;
		statsRect.sizeDelta = new Vector2(panelScrollRect.sizeDelta.x,rectHeight);
	}
	
	/// <summary>
	/// A row is activated, filled and parented only when the new instance carries a
	/// StatsPanelStatScript.
	/// </summary>
	void AddListItem(string statTitleString, string statString)
	{
		GameObject newListItem = (GameObject)GameObject.Instantiate(listItemPrefab);
		
		if (newListItem != null)
		{
			StatsPanelStatScript statsSciptComponent = newListItem.GetComponent<StatsPanelStatScript>();
			
			if (statsSciptComponent != null)
			{
				newListItem.SetActive (true);
				statsSciptComponent.SetText(statTitleString, statString);
				// Passing false keeps the prefab's local layout values, and each new child goes
				// last, so rows appear in the order AddListItem is called.
				newListItem.transform.SetParent(panelScrollRect, false);
			}
		}
	}
}
