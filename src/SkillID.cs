/// <summary>
/// 1 to 5 are the five player skills (stats and tutorials loop over them). Unlockables cast their
/// ItemID to this, and the FairyInfo document names the relevant skill by member name.
/// </summary>
public enum SkillID {
	none = 0,
	BurstCash = 1,
	AutoTap = 2,
	BusinessDuration = 3,
	CritChance = 4,
	SuperTap = 5,
	MakeItRain = 6,
	ResetSkillCooldown = 7,
	BurstCashFairy = 8,
	AutoTapFairy = 9,
	BusinessDurationFairy = 10,
	CritChanceFairy = 11,
	MakeItRainFairy = 12,
	DoubleProfitVideo = 13
}
