/// <summary>
/// The fixed choices hold their level count as the value; UpgradeMax buys as many as affordable.
/// </summary>
public enum UpgradeAmount {
	Upgrade1 = 1,
	Upgrade10 = 10,
	Upgrade100 = 100,
	UpgradeMax = 101
}
