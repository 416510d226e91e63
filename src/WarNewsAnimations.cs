/// <summary>
/// Clip names of the war news report and screen. The screen clips Anim1..Anim3 are looked up by
/// name.
/// </summary>
public enum WarNewsAnimations {
	Enter,
	Anim1,
	Anim2,
	Anim3,
	AnimWarResult,
	AnimWarResultEnd,
	ShutDown
}
