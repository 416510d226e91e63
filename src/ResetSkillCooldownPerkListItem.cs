/*
 * A perk list item that resets all active skill cooldowns. While the Perks tab is open, its price
 * and button sprite refresh every second and on each skill status change. The inherited Refresh is
 * overridden to do nothing, so RefreshDescription alone updates the cost text. Buying activates
 * skillID after the diamond cost is spent.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ResetSkillCooldownPerkListItem : PerkListItem {

	bool isEnabled;

	protected override void Start() {
		base.Start();
		// Polls once a second, starting immediately; the tab check inside skips the work on other
		// tabs.
		InvokeRepeating("RefreshDescription", 0f, 1f);
	}

	public override void Refresh() { }

	void RefreshDescription() {
		if(Singleton<HUD>.instance.menuBar.GetActiveTab() == Tab.Perks) {
			cost = Singleton<SkillModel>.instance.GetCostForResetAllActiveSkillCooldowns();
			costText.text = cost.ToString();
			// A cost of zero shows the disabled sprite.
			if(cost > 0){
				buyButtonImage.sprite = buttonSpriteEnabled;
				isEnabled = true;
			}else{
				buyButtonImage.sprite = buttonSpriteDisabled;
				isEnabled = false;
			}
		}
	}	

	protected override void OnBuyButtonClicked() {
		if(Singleton<SkillModel>.instance.GetSkillInfo(skillID).status == SkillStatus.Ready) {
			// The price charged comes from GetResetCooldownCost, not from the displayed cost.
			// Nothing happens unless the skill is Ready.
			cost = Singleton<SkillModel>.instance.GetResetCooldownCost();
			if(Singleton<IAPModel>.instance.CheckEnoughDiamondThenSpend(cost, DiamondTransactionType.Local, true)) {
				if(cost > 0){
					AudioController.instance.PlaySound(SoundEnum.soundPurchase);
				}
				Singleton<SkillModel>.instance.ActivateSkill(skillID);
			}
			else {
				AudioController.instance.PlaySound(SoundEnum.ButtonClick);
			}
		}
	}

	protected override void SkillStatusChangedHandler(SkillID skillID, SkillStatus skillStatus) {
		RefreshDescription();
	}

}
