/// <summary>
/// The menu bar tabs. MenuBar indexes its arrays with value-1 and saves the value as the last
/// panel index, so Closed is 0.
/// </summary>
public enum Tab {
	Closed = 0,
	Businesses = 1,
	Tap = 2,
	Techs = 3,
	Perks = 4
}
