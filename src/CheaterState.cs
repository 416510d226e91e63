/// <summary>
/// A player's cheater status, either not a cheater or caught.
/// </summary>
public enum CheaterState {
	NotCheater,
	Caught
}
