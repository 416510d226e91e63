/// <summary>
/// Worlds index arrays of length 3, name the save files and are sent to the server as ints.
/// </summary>
public enum WorldID {
	World1 = 0,
	World2 = 1,
	World3 = 2
}
