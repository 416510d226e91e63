using UnityEngine;

/// <summary>
/// One skill's level, status and timers. SkillModel owns these and changes them; the UI keeps a
/// reference and reads them. Both timers start at activation: activeTimer counts down the effect,
/// cooldownTimer the time until the skill can be used again, so the OnCooldown phase lasts
/// cooldown minus duration.
/// </summary>
public class SkillInfo
{
	public SkillID ID { get; private set; }
	public int level { get; private set; }
	public SkillStatus status { get; private set; }

	/// <summary>
	/// Seconds of effect left while Active.
	/// </summary>
	public float activeTimer { get; private set; }
	public float duration { get; private set; }

	/// <summary>
	/// Seconds left until Ready again, counted from activation.
	/// </summary>
	public float cooldownTimer { get; private set; }
	public float cooldown { get; private set; }

	/// <summary>
	/// The skill's strength at its level; what it means depends on the skill (see SkillModel).
	/// </summary>
	public float amount { get; private set; }

	public SkillInfo(SkillID iSkillID)
	{
		ID = iSkillID;
		status = SkillStatus.Locked;
	}

	public override string ToString()
	{
		return "skill:" + ID + ", level:" + level + ", status:" + status + ", amount:" + amount + ", activeTimer:" + activeTimer + "/" + duration + ", cooldownTimer:" + cooldownTimer + "/" + cooldown;
	}

	/// <summary>
	/// A skill is Locked at level 0 and becomes Ready when it gets its first level.
	/// </summary>
	public void SetLevel(int iLevel, float iAmount, float iDuration, float iCooldown)
	{
		level = iLevel;
		amount = iAmount;
		duration = iDuration;
		cooldown = iCooldown;

		if (level <= 0)
		{
			SetState(SkillStatus.Locked, 0, 0);
		}
		else if (status == SkillStatus.Locked)
		{
			status = SkillStatus.Ready;
		}
	}

	/// <summary>
	/// Restores a saved state. Timers that have run out fall through to the next status.
	/// </summary>
	public void SetState(SkillStatus iStatus, float iActiveTimer, float iCooldownTimer)
	{
		status = iStatus;
		activeTimer = Mathf.Max(iActiveTimer, 0);
		cooldownTimer = Mathf.Max(iCooldownTimer, 0);

		if (level <= 0)
		{
			status = SkillStatus.Locked;
			activeTimer = 0;
			cooldownTimer = 0;
		}
		else if (status == SkillStatus.Locked)
		{
			status = SkillStatus.Ready;
		}
		else if (status == SkillStatus.Active && activeTimer <= 0)
		{
			status = cooldownTimer > 0 ? SkillStatus.OnCooldown : SkillStatus.Ready;
		}
		else if (status == SkillStatus.OnCooldown && cooldownTimer <= 0)
		{
			status = SkillStatus.Ready;
		}

		if (status == SkillStatus.Ready)
		{
			activeTimer = 0;
			cooldownTimer = 0;
		}
	}

	public void Activate()
	{
		status = SkillStatus.Active;
		activeTimer = duration;
		cooldownTimer = cooldown;
	}

	/// <summary>
	/// Ends the effect: on to OnCooldown, or straight to Ready when the cooldown is already over.
	/// </summary>
	public void Deactivate()
	{
		activeTimer = 0;
		status = cooldownTimer > 0 ? SkillStatus.OnCooldown : SkillStatus.Ready;
	}

	/// <summary>
	/// Runs both timers down. Returns true when an Active skill's effect has run out (the caller
	/// then ends it) or when a skill on cooldown has become Ready.
	/// </summary>
	public bool AdvanceTimers(float seconds)
	{
		if (status == SkillStatus.Active)
		{
			activeTimer = Mathf.Max(activeTimer - seconds, 0);
			cooldownTimer = Mathf.Max(cooldownTimer - seconds, 0);
			return activeTimer <= 0;
		}
		if (status == SkillStatus.OnCooldown)
		{
			cooldownTimer = Mathf.Max(cooldownTimer - seconds, 0);
			if (cooldownTimer <= 0)
			{
				status = SkillStatus.Ready;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Clears the cooldown. A skill on cooldown is Ready at once; an Active one keeps its effect and
	/// is Ready when it ends.
	/// </summary>
	public void ResetCooldown()
	{
		cooldownTimer = 0;
		if (status == SkillStatus.OnCooldown)
		{
			status = SkillStatus.Ready;
		}
	}
}
