/// <summary>
/// The two kinds of achievement: prestige bonus and tech cards.
/// </summary>
public enum AchievementType {
	PrestigeBonus,
	TechCards
}
