/// <summary>
/// Touch phases that TouchController passes on; the mouse only gives Began, Moved and Ended.
/// </summary>
public enum TouchType {
	Began,
	Moved,
	Ended,
	Cancelled
}
