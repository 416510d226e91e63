/*
 * A perk list entry that, once a second while the Perks tab is active, hides its buy button during
 * cooldown and shows the remaining cooldown time.
 */
using UnityEngine;

public class DoubleProfitPerkListItem : PerkListItem {
	public GameObject activatedTextGO;
	public UnityEngine.UI.Text activatedTimerText;
	
	protected override void Init() {
		base.Init();
		InvokeRepeating("RefreshDescription", 0f, 1f);
	}
	
	private void RefreshDescription() {
		// Skips the refresh when another tab is showing, though the repeating call keeps running.
		if (HUD.instance.menuBar.GetActiveTab() == Tab.Perks) {
			SkillInfo skillInfo = SkillModel.instance.GetSkillInfo(skillID);
			if (skillInfo.status == SkillStatus.OnCooldown) {
				buyButton.gameObject.SetActive(false);
				activatedTimerText.text = GHTool.ShowTimeSpanHoursMinutesSeconds((System.TimeSpan.FromSeconds(skillInfo.cooldownTimer)));
			}
			else {
				buyButton.gameObject.SetActive(true);
			}
		}
	}
}
