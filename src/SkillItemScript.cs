/*
 * Fills one skill entry from SkillModel each time InitSkillItem is called. It sets an icon loaded
 * from a path built from the skill ID, a "Lv." level label, the name and details text, and a
 * cooldown line. That line combines a localized label and a formatted time in two rich-text
 * colors.
 */
using UnityEngine;
using UnityEngine.UI;

//==========================================
// SKILL ITEM SCRIPT
//==========================================
public class SkillItemScript : MonoBehaviour 
{
	//
	// Fields
	//
	private SkillID skillID;

	public Image skillIcon;
	public Text skillLevelText;
	public Text skillNameText;
	public Text skillDescriptionText;
	public Text skillCooldownText;
	public void InitSkillItem(SkillID iSkillID)
	{
		skillID = iSkillID;
		SkillInfo skillInfo = SkillModel.instance.GetSkillInfo (iSkillID);

		GHTool.ChangeSprite (skillIcon, "Images/UnlockableIcons/UnlockSkill_" + iSkillID);

		skillLevelText.text = "Lv." + skillInfo.level;
		skillNameText.text = SkillModel.instance.GetSkillName (skillID);
		skillDescriptionText.text = SkillModel.instance.GetSkillDetails (skillID);
		string cooldownText = "<color='#544F45'>" + LocalizationModel.GetLocalizedString ("COOLDOWN") + ": </color>";
		cooldownText += "<color='#FF4168'>" + GHTool.ShowTimeIn_HHh_MMm (SkillModel.instance.GetCurrentSkillCooldown (skillID)) + "</color>";
		skillCooldownText.text = cooldownText;
	}
}
