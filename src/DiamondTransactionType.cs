/// <summary>
/// Tags a diamond transaction as local, achievement, net worth or server.
/// </summary>
public enum DiamondTransactionType {
	Local,
	Achievement,
	Networth,
	Server
}
