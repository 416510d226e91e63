/// <summary>
/// The bonuses a fairy chest can hold; the FairyInfo document names them by member name.
/// </summary>
public enum FairyBonusID {
	Diamond,
	BusinessDuration,
	BurstCash,
	AutoTap,
	CritChance,
	MakeItRainVideo,
	DiamondVideo,
	MoneyVideo
}
