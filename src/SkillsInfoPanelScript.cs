using UnityEngine;

/// <summary>
/// Lists the five player skills, a SkillItemScript row each.
/// </summary>
public class SkillsInfoPanelScript : PanelScript
{
	public RectTransform panelScrollRect;
	public GameObject listItemPrefab;

	public void InitSkillsInfoPanelScript()
	{
		// Skill IDs 1 to 5 are the player skills.
		for (int i = 1; i <= 5; i++)
		{
			GameObject listItem = Instantiate(listItemPrefab) as GameObject;
			listItem.transform.SetParent(panelScrollRect, false);
			listItem.GetComponent<SkillItemScript>().InitSkillItem((SkillID)i);
		}
	}
}
