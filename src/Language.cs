/// <summary>
/// Saved as an int. The member names are the column names of the localization documents.
/// </summary>
public enum Language {
	English = 0,
	ChineseTrad = 1,
	ChineseSimp = 2,
	Japanese = 3,
	Korean = 4,
	Danish = 5,
	Dutch = 6,
	French = 7,
	German = 8,
	Italian = 9,
	Norwegian = 10,
	Russian = 11,
	Spanish = 12,
	Swedish = 13,
	Turkish = 14,
	Portuguese = 15
}
