/// <summary>
/// The options cycle through these levels, wrapping by their count.
/// </summary>
public enum SoundLevel {
	Off = 0,
	Low = 1,
	Medium = 2,
	High = 3
}
