/// <summary>
/// Clip names of the net worth title effect animation.
/// </summary>
public enum NetworkEffectAnim {
	Start,
	End
}
