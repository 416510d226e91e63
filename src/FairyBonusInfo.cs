/*
 * Immutable description of one fairy bonus: which skill it relates to, its duration, magnitude,
 * chance and whether it involves a video. Every value is fixed by the constructor.
 */
using UnityEngine;

public class FairyBonusInfo {
	public FairyBonusInfo(FairyBonusID fairyBonusID, SkillID releventSkill, float duration, float magnitude, bool video, float chance) {
		this.fairyBonusID = fairyBonusID;
		this.releventSkill = releventSkill;
		this.duration = duration;
		this.magnitude = magnitude;
		this.video = video;
		this.chance = chance;
	}

	public FairyBonusID fairyBonusID {get; private set;}
	public SkillID releventSkill {get; private set;}
	public float duration {get; private set;}
	public float magnitude {get; private set;}
	public bool video {get; private set;}
	public float chance {get; private set;}
}
