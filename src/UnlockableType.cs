/// <summary>
/// Rows of the UnlockablesInfo document without a Type (None) are skipped.
/// </summary>
public enum UnlockableType {
	None = 0,
	BuildingAutoCollect,
	ThisBuildingCost,
	ThisBuildingEarning,
	UnlockSkill,
	UpgradeSkill,
	AllProfit,
	TapProfit,
	TapCost
}
