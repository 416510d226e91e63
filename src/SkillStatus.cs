/// <summary>
/// A skill's phase: Locked at level 0, then Ready, Active, OnCooldown, and Ready again.
/// </summary>
public enum SkillStatus {
	Locked,
	Ready,
	Active,
	OnCooldown
}
