/// <summary>
/// Multipliers kept by BonusModel. The TechInfo document names them by member name.
/// </summary>
public enum BonusType {
	AllProfit,
	AllBusinessProfit,
	AllBusinessSpeed,
	AllUpgradeCost,
	TapCost,
	TapProfit,
	CritAmount,
	CritChance,
	Business1Profit,
	Business2Profit,
	Business3Profit,
	Business4Profit,
	Business5Profit,
	Business6Profit,
	Business7Profit,
	Business8Profit,
	Business9Profit,
	Business10Profit
}
