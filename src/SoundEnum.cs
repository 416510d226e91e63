/// <summary>
/// Every sound the game plays through AudioController.PlaySound and PlayUISound.
/// </summary>
public enum SoundEnum {
	ButtonClick,
	TapButton2,
	MoneyTapSound,
	MoneyBagDrop,
	DiamondSound,
	FairyTap,
	FairyBoxOpen,
	Newscaster,
	soundPurchase,
	soundRegularTechCard,
	soundUpgradedTechCard,
	warCharge,
	warCrowdCheer,
	warImpact
}
