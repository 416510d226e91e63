/// <summary>
/// The ten businesses, numbered from 1. Callers loop 1..10, cast ints and index arrays with ID-1.
/// </summary>
public enum BusinessID {
	Business1 = 1,
	Business2 = 2,
	Business3 = 3,
	Business4 = 4,
	Business5 = 5,
	Business6 = 6,
	Business7 = 7,
	Business8 = 8,
	Business9 = 9,
	Business10 = 10
}
