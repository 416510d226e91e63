/// <summary>
/// Clip names of the war scene soldiers.
/// </summary>
public enum WarSoldierAnimations {
	Idle,
	Run_Init,
	Run,
	Death,
	Win
}
