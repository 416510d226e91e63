/// <summary>
/// The platform the game runs on. Declared in the global namespace, so it hides UnityEngine.DeviceType.
/// </summary>
public enum DeviceType {
	android,
	iOS
}
