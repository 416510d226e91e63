/// <summary>
/// Seconds in a minute and in an hour, for converting durations.
/// </summary>
public static class Constant {
	public const int SECOND_IN_MINUTE = 60;
	public const int SECOND_IN_HOUR = 3600;
}
