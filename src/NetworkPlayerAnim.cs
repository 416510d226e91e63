/// <summary>
/// Clip names of the net worth title player animation.
/// </summary>
public enum NetworkPlayerAnim {
	Start,
	End
}
