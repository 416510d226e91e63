using UnityEngine;
using System;

/// <summary>
/// Lists the achievements, a row each: its name, the progress toward its target (or that it is
/// done) and its diamond reward. The rows are a snapshot taken in Start.
/// </summary>
public class AchievementPanel : PanelScript
{
	public RectTransform panelScrollRect;
	/// <summary>
	/// A row carrying StatsPanelStatScript.
	/// </summary>
	public GameObject listItemPrefab;

	void Start()
	{
		SetTitle("ACHIEVEMENTS");
		string diamonds = LocalizationModel.GetLocalizedString("DIAMONDS");
		foreach (AchievementInfo achievement in Singleton<AchievementModel>.instance.achievements)
		{
			string state = achievement.claimed ? LocalizationModel.GetLocalizedString("ACHIEVEMENT_DONE") :
				GHTool.ShowDoubleInShortString(Math.Min(achievement.progress, achievement.target)) + "/" + GHTool.ShowDoubleInShortString(achievement.target);
			AddListItem(achievement.GetName(), state + "  +" + achievement.rewardDiamonds + " " + diamonds);
		}
	}

	void AddListItem(string title, string text)
	{
		GameObject listItem = Instantiate(listItemPrefab) as GameObject;
		listItem.GetComponent<StatsPanelStatScript>().SetText(title, text);
		listItem.transform.SetParent(panelScrollRect, false);
	}
}
