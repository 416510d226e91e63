/*
 * Loads the fairy bonus table once from the FairyInfo info document into allFairyBonusInfo, which
 * FairyController reads to build and weigh candidate bonuses. The initialized flag lets Awake and
 * LoadSaveDictGlobal trigger that load in either order without repeating it. The model also keeps
 * the separate fat cat video bonus state: a notification preference and four DateTime values saved
 * as ticks in the global save. Together these gate when the bonus can run and when a dismissed
 * offer returns.
 */
using UnityEngine;using System.Collections;using System;using System.Collections.Generic;
public class FairyModel : Singleton<FairyModel>, ISavableGlobal
{
	private bool initialized = false;

	public Dictionary<FairyBonusID, FairyBonusInfo> allFairyBonusInfo = new Dictionary<FairyBonusID, FairyBonusInfo>();
	
	// ---------------------------
	public SaveDict GetSaveDictGlobal()
	{
		SaveDict dict = new SaveDict();

		dict.Add("receiveFatCatNotification",receiveFatCatNotification);
		dict.Add("lastFatCatActivatedTime",lastFatCatActivatedTime.Ticks);
		dict.Add("nextFatCatActivatableTime",nextFatCatActivatableTime.Ticks);
		dict.Add("fatCatDismissedTime",fatCatDismissedTime.Ticks);
		dict.Add("fatCatdismissedReappearTime",fatCatdismissedReappearTime.Ticks);

		return dict;
	}
	
	// ---------------------------
	public void LoadSaveDictGlobal(SaveDict saveDict)
	{
		// A load can arrive before Awake, so the table and defaults are built here first if
		// needed.
		if(!initialized) InitializeFairyModel();

		receiveFatCatNotification = saveDict.GetValueOrDefault("receiveFatCatNotification",receiveFatCatNotification);
		// Each missing key falls back to the current value, which after initialization is the
		// InitializeFatCatModel default.
		long ticks = saveDict.GetValueOrDefault("lastFatCatActivatedTime",lastFatCatActivatedTime.Ticks);
		lastFatCatActivatedTime = new DateTime(ticks);
		ticks = saveDict.GetValueOrDefault("nextFatCatActivatableTime",nextFatCatActivatableTime.Ticks);
		nextFatCatActivatableTime = new DateTime(ticks);
		ticks = saveDict.GetValueOrDefault("fatCatDismissedTime",fatCatDismissedTime.Ticks);
		fatCatDismissedTime = new DateTime(ticks);
		ticks = saveDict.GetValueOrDefault("fatCatdismissedReappearTime",fatCatdismissedReappearTime.Ticks);
		fatCatdismissedReappearTime = new DateTime(ticks);
	}
	
	// ---------------------------
	void Awake()
	{		
		// A global save loaded before Awake has already initialized the model and set the preference.
		if(!initialized) receiveFatCatNotification = true;
		InitializeFairyModel();
	}
	
	// ---------------------------
	void InitializeFairyModel()
	{
		if(initialized) return;

		InitializeFatCatModel();

		InfoDoc fairyInfo = InfoDocs.GetInfoDoc("FairyInfo");
		for (int i = 0; i < fairyInfo.GetRowCount(); i++)
		{
			FairyBonusID fairyBonusID;
			// A row is added only when the ID and all five other cells parse; any failure skips
			// the row. Dictionary.Add throws if two rows share an ID.
			if (fairyInfo.TryGetCell<FairyBonusID>(i, "FairyBonusID", out fairyBonusID, false))
			{
				SkillID releventSkill;
				if (!fairyInfo.TryGetCell<SkillID>(i, "ReleventSkill", out releventSkill, false))
				{
					continue;
				}
				float magnitude;
				if (!fairyInfo.TryGetCell<float>(i, "Magnitude", out magnitude, false))
				{
					continue;
				}
				float duration;
				if (!fairyInfo.TryGetCell<float>(i, "Duration", out duration, false))
				{
					continue;
				}
				bool video;
				if (!fairyInfo.TryGetCell<bool>(i, "Video", out video, false))
				{
					continue;
				}
				float chance;
				if (!fairyInfo.TryGetCell<float>(i, "Chance", out chance, false))
				{
					continue;
				}
				allFairyBonusInfo.Add(fairyBonusID,new FairyBonusInfo(fairyBonusID,	releventSkill,duration,magnitude,video,chance));
			}
		}

		initialized = true;
	}

	// ------- FatCat Bonus Section

	// fat cat video bonus variables in fairymodel, they are totally separated from the fairies above
	public bool receiveFatCatNotification { get; private set; } // bool of whether player wants notifications - right now default on
	public DateTime lastFatCatActivatedTime { get; private set; } // time of last activation
	public DateTime nextFatCatActivatableTime { get; private set; } // calculated from the bonus skill cooldown
	public DateTime fatCatDismissedTime{get; private set; } // this is the the time player hit the dismiss on this
	public DateTime fatCatdismissedReappearTime{get; private set; } // time it shows up again

	void InitializeFatCatModel()
	{
		receiveFatCatNotification = true;

		lastFatCatActivatedTime = DateTime.MinValue;
		// Starting at the current time makes the bonus available at once on a fresh model.
		nextFatCatActivatableTime = DateTime.Now;
		fatCatDismissedTime = DateTime.MinValue;
		fatCatdismissedReappearTime = DateTime.MinValue;
	}

	public bool IsFatCatBonusAvailable()
	{
		// always for review
		if (GameController.instance.IsInReview()) return true;

		// Net worth is checked first, then time: the result is true once the current time reaches
		// nextFatCatActivatableTime.
		if (AchievementModel.instance.statsMaxNetworth < ServerVarsModel.networthToShowFatCat)
		{
			if (GameModel.isTestMode) Debug.Log("Net worth too low for fat cat");
			return false;
		}

		if (System.DateTime.Now >= nextFatCatActivatableTime)
		{
			if (GameModel.isTestMode) Debug.Log("fat cat available");
			return true;
		}
		if (GameModel.isTestMode) Debug.Log("fat cat not available");
		return false;
	}

	public void StartFatCatBonus()
	{
		lastFatCatActivatedTime = DateTime.Now;
		// Uses the DoubleProfitVideo skill's cooldown in seconds; a cooldown of 14400 allows the
		// next activation four hours later.
		nextFatCatActivatableTime = (System.DateTime.Now + System.TimeSpan.FromSeconds(SkillModel.instance.GetSkillInfo(SkillID.DoubleProfitVideo).cooldown));
		SkillModel.instance.ActivateSkill(SkillID.DoubleProfitVideo);
	}
	public void DismissFatCatBonus()
	{
		fatCatDismissedTime = DateTime.Now;
		// The offer returns after a random number of minutes between the server bounds, and
		// IsFatCatDimissed stays true until then.
		fatCatdismissedReappearTime = DateTime.Now + TimeSpan.FromMinutes(UnityEngine.Random.Range(ServerVarsModel.minFatCatComebackTime,ServerVarsModel.maxFatCatComebackTime));
	}

	public bool IsFatCatDimissed()
	{
		return fatCatdismissedReappearTime > System.DateTime.Now;
	}

	public void ToggleFatCatNotification()
	{
		receiveFatCatNotification = !receiveFatCatNotification;
		// Local notifications are registered only when the preference is switched on.
		if (receiveFatCatNotification) LocalNotificationController.instance.RegisterLocalNotification();
	}

	public void UndismissFatCatNow()
	{
		// MinValue puts the reappear time in the past, so IsFatCatDimissed turns false at once.
		fatCatDismissedTime = DateTime.MinValue;
		fatCatdismissedReappearTime = DateTime.MinValue;
	}
}
