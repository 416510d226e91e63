/// <summary>
/// None comes first, so it is the value of any unset MoneyColor.
/// </summary>
public enum MoneyColor {
	None,
	Normal,
	Special
}
