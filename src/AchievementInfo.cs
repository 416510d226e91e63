/// <summary>
/// One achievement: reach the target in its type's progress and receive its diamonds. AchievementModel
/// checks them in RefreshAchievement and marks them claimed once the reward is granted.
/// </summary>
public class AchievementInfo
{
	public AchievementType type { get; private set; }

	/// <summary>
	/// The achievement's rank within its type, from 0 (the easiest).
	/// </summary>
	public int tier { get; private set; }
	public double target { get; private set; }
	public int rewardDiamonds { get; private set; }
	public bool claimed { get; private set; }

	/// <summary>
	/// Localization key of the name; it takes the target as {0}.
	/// </summary>
	public string nameKey
	{
		get { return "ACHIEVEMENT_NAME_" + type; }
	}

	/// <summary>
	/// The current value of the type's measure (see AchievementModel.GetAchievementProgress).
	/// </summary>
	public double progress
	{
		get { return Singleton<AchievementModel>.instance.GetAchievementProgress(type); }
	}

	public AchievementInfo(AchievementType iType, int iTier, double iTarget, int iRewardDiamonds)
	{
		type = iType;
		tier = iTier;
		target = iTarget;
		rewardDiamonds = iRewardDiamonds;
	}

	public string GetName()
	{
		return string.Format(LocalizationModel.GetLocalizedString(nameKey), target);
	}

	public bool IsReached()
	{
		return progress >= target;
	}

	public void SetClaimed(bool iClaimed)
	{
		claimed = iClaimed;
	}
}
