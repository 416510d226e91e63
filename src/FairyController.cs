/*
 * Spawns fairies on a randomized timer and, when one is activated, picks a weighted random bonus
 * from those the player currently qualifies for. Instant bonuses are applied at once and
 * announced. Video bonuses go to a panel, whose WatchVideo call shows an ad and waits in a
 * coroutine for the watched event or a timeout. Spawned fairies and registered chests share
 * activeFairyObjects, which a game reset empties and a repeating sweep prunes. Start must run
 * first, because it caches the HUD notification panel, its resting position and the row height
 * that the notification methods use.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class FairyController : Singleton<FairyController>
{
	public List<FairyNotificationIDSpritePair> fairyNotificationIcons;
	public GameObject fairyPrefab;
	public GameObject fairyNotificationPrefab;
	
	VerticalLayoutGroup fairyNotificationScrollPanel;
	Vector3 fairyNotifcationContainerDefaultPosition;
	
	/// <summary>
	/// Height of one notification row, read from the prefab's LayoutElement minHeight;
	/// RefreshNotifcationsContainer lifts the panel by this much per extra row.
	/// </summary>
	float fairyNotificationSpacing = 0;
	float spawnFairyTimer = 10f;
	/// <summary>
	/// Holds spawned fairies and chests from AddChestToFairyController, so that ResetGameHandler
	/// can destroy them together.
	/// </summary>
	List<GameObject> activeFairyObjects;
	
	// Use this for initialization
	void Start ()
	{
		spawnFairyTimer = Random.Range(ServerVarsModel.minFairySeconds,ServerVarsModel.maxFairySeconds);
		fairyNotificationScrollPanel = HUD.instance.fairyNotificationScrollList.GetComponent<VerticalLayoutGroup>();
		fairyNotifcationContainerDefaultPosition = fairyNotificationScrollPanel.transform.localPosition;
		fairyNotificationSpacing = fairyNotificationPrefab.GetComponent<LayoutElement>().minHeight;
		activeFairyObjects = new List<GameObject>();
		
		//setup listener for game reset
		GameController.instance.GameResetDelegate+=ResetGameHandler;
		
		//clean out list of empty fairies in case game did not reset
		InvokeRepeating("CleanUpFairyList",120,120);
		
		// listen for watched ads
		AdsModel.instance.VideoWatchedDelegate+=VideoWatchedHandler;
		
	}

	void OnDestroy() {
		AdsModel.instance.VideoWatchedDelegate-=VideoWatchedHandler;
	}
	
	// Update is called once per frame
	void Update ()
	{
		spawnFairyTimer -= Time.deltaTime;
		if (spawnFairyTimer <= 0)
		{
			CreateAndMoveFairy();
			// The timer is re-rolled even when CreateAndMoveFairy returns early for low net worth,
			// so that spawn slot is simply skipped.
			spawnFairyTimer = Random.Range(ServerVarsModel.minFairySeconds,ServerVarsModel.maxFairySeconds);
		}
	}
	
	void ResetGameHandler()
	{
		// Entries that Unity has already destroyed compare equal to null and are skipped; the list
		// is then emptied in one step.
		for (int i = activeFairyObjects.Count-1;i>=0;i--)
		{
			if (activeFairyObjects[i] != null)
			{
				Destroy(activeFairyObjects[i]);
			}
		}
		activeFairyObjects.Clear();
	}
	
	void CleanUpFairyList()
	{
		// Backward iteration keeps the remaining indices valid while RemoveAt shifts later items
		// down. Start schedules this every 120 seconds.
		for (int i = activeFairyObjects.Count-1;i>=0;i--)
		{
			if(activeFairyObjects[i] == null)
			{
				activeFairyObjects.RemoveAt(i);
			}
		}
	}
	
	void CreateAndMoveFairy()
	{
		// Fairies appear only once the best net worth reached passes the server threshold.
		if (AchievementModel.instance.statsMaxNetworth < ServerVarsModel.networthToShowFairies){
			if (GameModel.isTestMode) Debug.Log("net worth too low for fairies");
			return;
		}
		AudioController.instance.PlaySound(SoundEnum.TapButton2);
		
		GameObject newFairy = Instantiate(fairyPrefab) as GameObject;
		if (newFairy != null)
		{
			FairyScript fairscript = newFairy.GetComponent<FairyScript>();
			if (fairscript != null)
			{
				//position on top of screen, either side of screen
				float camOrthogoOC = Camera.main.orthographicSize;
				float camOrthoAspectWidthOC = Camera.main.aspect * camOrthogoOC;
				
				// With orthographicSize 5 and aspect 1.6 this gives (8, 7): the right edge of a
				// camera centred on the origin, 2 units above its top. The coin flip mirrors it to
				// x = -8.
				Vector3 objectPosition = new Vector3(camOrthoAspectWidthOC,camOrthogoOC+2);
				if (Random.value>.5f) objectPosition.x*=-1;
				newFairy.transform.position = objectPosition;
				
				fairscript.MoveInFairy();
			}
		}	
		activeFairyObjects.Add(newFairy);
	}
	
	public void AddChestToFairyController(GameObject chest){
		activeFairyObjects.Add(chest);
	}
	
	public void ActivateRandomFairy()
	{
		List<FairyBonusInfo> AvailableBonuses = new List<FairyBonusInfo>();
		
		// Video bonuses need a server-synced account, net worth above the video threshold and the
		// player's video option turned on.
		bool hasVideoFairies = 
			AccountModel.instance.IsSyncedToServer()
			&& AchievementModel.instance.statsMaxNetworth > ServerVarsModel.networthToShowVideoFairies 
			&& GameModel.instance.optionFairyVideoOn;

		
		if (IAPModel.instance.LocalDiamondsToCollect() > 0) 
		{
			AvailableBonuses.Add(FairyModel.instance.allFairyBonusInfo[FairyBonusID.Diamond]);
		}
		// A timed bonus is offered only when neither the regular skill nor its fairy variant is
		// running, so the same effect is not stacked.
		if(!SkillModel.instance.IsSkillActive(SkillID.BusinessDuration) && !SkillModel.instance.IsSkillActive(SkillID.BusinessDurationFairy)){
			AvailableBonuses.Add(FairyModel.instance.allFairyBonusInfo[FairyBonusID.BusinessDuration]);
		}
		AvailableBonuses.Add(FairyModel.instance.allFairyBonusInfo[FairyBonusID.BurstCash]);

		if(!SkillModel.instance.IsSkillActive(SkillID.AutoTap) && !SkillModel.instance.IsSkillActive(SkillID.AutoTapFairy))
		{
			AvailableBonuses.Add(FairyModel.instance.allFairyBonusInfo[FairyBonusID.AutoTap]);
		}
		if(!SkillModel.instance.IsSkillActive(SkillID.CritChance) && !SkillModel.instance.IsSkillActive(SkillID.CritChanceFairy))
		{
			AvailableBonuses.Add(FairyModel.instance.allFairyBonusInfo[FairyBonusID.CritChance]);
		}
		if (hasVideoFairies) 
		{
			AvailableBonuses.Add(FairyModel.instance.allFairyBonusInfo[FairyBonusID.MakeItRainVideo]);
			// The diamond video is offered only if the locally collectable diamond count covers
			// its magnitude.
			if (IAPModel.instance.LocalDiamondsToCollect() >= FairyModel.instance.allFairyBonusInfo[FairyBonusID.DiamondVideo].magnitude)
			{
				AvailableBonuses.Add(FairyModel.instance.allFairyBonusInfo[FairyBonusID.DiamondVideo]);
			}
		}
		
		if (AvailableBonuses.Count <= 0)
		{
			Debug.Log ("Player does not meet conditions for any fairy!");
			return;
		}

		// Weighted pick: with chances Diamond 10, BurstCash 30 and AutoTap 60, the total is 100. A
		// roll of 35 passes the running sum 10, then falls within 40, so BurstCash is chosen.
		float totalChance = 0;
		foreach (FairyBonusInfo bonus in AvailableBonuses)
		{
			totalChance += bonus.chance;
		}
		float randomChance = Random.Range(0,totalChance);
		totalChance=0;
		
		FairyBonusInfo selectedBonus = null;
		foreach (FairyBonusInfo bonus in AvailableBonuses)
		{
			totalChance += bonus.chance;
			if (randomChance <= totalChance)
			{
				selectedBonus = bonus;
				break;
			}
		}
		
		if (selectedBonus.video){
			
			PanelModel.instance.CreateFairyVideoPanel(selectedBonus);
		}
		else{
			if (selectedBonus.fairyBonusID == FairyBonusID.BurstCash){
				// Fairy skill amount times currentTotalBusinessPPS times 60; an amount of 2 with
				// 50 gives 6000.
				double burstMoneyAmount = SkillModel.instance.GetCurrentSkillAmount(SkillID.BurstCashFairy)*BusinessModel.instance.currentTotalBusinessPPS*60;
				PlayerModel.instance.AddMoney(burstMoneyAmount);
			}
			else if (selectedBonus.releventSkill != SkillID.none){
				SkillModel.instance.ActivateSkill(selectedBonus.releventSkill);
			}
			else if (selectedBonus.fairyBonusID == FairyBonusID.Diamond)
			{
				DiamondDisplay.Show(5f);
				IAPModel.instance.AddDiamondsWithAnimation((int)selectedBonus.magnitude, DiamondTransactionType.Local);
			}
			CreateFairyNotification(selectedBonus);
		}
	}
	
	public void CreateFairyNotification(FairyBonusInfo fairyBonusInfo)
	{
		FairyNotification notification = Instantiate(fairyNotificationPrefab).GetComponent<FairyNotification>();
		notification.name = "FAIRY_" + fairyBonusInfo.fairyBonusID;
		notification.InitWithFairyText(fairyBonusInfo);
		
		// Passing false keeps the prefab's local layout values. SetAsFirstSibling puts the newest
		// notification at the top of the vertical layout.
		notification.transform.SetParent(fairyNotificationScrollPanel.transform,false);
		notification.transform.SetAsFirstSibling();
	}
	
	public void CreateActiveSkillNotification(SkillID iSkillID)
	{
		// Only these five IDs are accepted, the same check
		// FairyNotification.InitWithActiveSkillText makes; any other ID logs an error and creates
		// nothing.
		if (iSkillID != SkillID.BurstCash
			&& iSkillID != SkillID.AutoTap
			&& iSkillID != SkillID.BusinessDuration
			&& iSkillID != SkillID.CritChance
			&& iSkillID != SkillID.SuperTap)
		{
			Debug.LogError("MUST init with one of the 5 active skill!");
			return;
		}
		
		FairyNotification notification = Instantiate(fairyNotificationPrefab).GetComponent<FairyNotification>();
		notification.name = "SKILL_" + iSkillID;
		notification.InitWithActiveSkillText(iSkillID);
		
		notification.transform.SetParent(fairyNotificationScrollPanel.transform,false);
		notification.transform.SetAsFirstSibling();
	}
	
	public void RefreshNotifcationsContainer()
	{
		// With one row or none, the panel sits at its default position. Each further row lifts it
		// by one row height, so 3 children with spacing 100 move it up 200.
		if (fairyNotificationScrollPanel.transform.childCount <= 1){
			fairyNotificationScrollPanel.transform.localPosition = fairyNotifcationContainerDefaultPosition;
		}
		else{
			fairyNotificationScrollPanel.transform.localPosition = fairyNotifcationContainerDefaultPosition + (fairyNotificationScrollPanel.transform.childCount-1)*fairyNotificationSpacing*Vector3.up;
		}
	}
	
	public Sprite GetFairyNotificationIcon(FairyBonusID id)
	{
		foreach (FairyNotificationIDSpritePair item in fairyNotificationIcons)
		{
			if (id == item.fairyBonusID)
			{
				return item.fairyBonusIcon;
			}
		}
		return null;
	}
	
	public void WatchVideo(FairyBonusInfo fairyBonusInfo, FairyVideoPanel sender)
	{
		StartCoroutine(WaitForVideoFinished(fairyBonusInfo,sender));
	}
	
	/// <summary>
	/// Polls once a second under a screen blocker. With videoWaitTime 30 and no watched event, the
	/// loop ends after 31 waits. A watched event and a timeout both lead into the same branch
	/// below.
	/// </summary>
	IEnumerator WaitForVideoFinished(FairyBonusInfo fairyBonusInfo, FairyVideoPanel sender)
	{
		// Cleared before starting the video, so a watched event raised at once inside
		// ShowFairyVideo is kept.
		adsWatched = false;
		AdsModel.instance.ShowFairyVideo();
		var screenID = ScreenBlocker.Add(ServerVarsModel.videoWaitTime, true);
		float currentTime =0;
		while ( currentTime <= ServerVarsModel.videoWaitTime && !adsWatched)
		{
			yield return new WaitForSeconds(1);
			currentTime+=1;

		}
		ScreenBlocker.Remove(screenID);

		// If the panel still exists it switches to its collect state; otherwise the reward is
		// granted here.
		if (sender != null)
		{
			sender.ChangeToCollectPanel();
		}
		else
		{
			RewardVideoBonus(fairyBonusInfo);
		}
	}

	bool adsWatched;


	private void VideoWatchedHandler()
	{
		adsWatched = true;
	}
	
	/// <summary>
	/// MakeItRainVideo and DiamondVideo are handled explicitly; any other bonus activates its
	/// related skill if it has one. A notification follows in every case.
	/// </summary>
	public void RewardVideoBonus(FairyBonusInfo fairyBonusInfo)
	{
		if (fairyBonusInfo.fairyBonusID == FairyBonusID.MakeItRainVideo)
		{
			AudioController.instance.PlaySound(SoundEnum.MoneyBagDrop);
			SkillModel.instance.ActivateSkill(SkillID.MakeItRainFairy);
		}
		else if (fairyBonusInfo.fairyBonusID == FairyBonusID.DiamondVideo)
		{
			AudioController.instance.PlaySound(SoundEnum.DiamondSound);
			DiamondDisplay.Show(5f);
			IAPModel.instance.AddDiamondsWithAnimation((int)fairyBonusInfo.magnitude, DiamondTransactionType.Local);
		}
		else if (fairyBonusInfo.releventSkill != SkillID.none){
			Debug.Log("Fairy "+fairyBonusInfo.fairyBonusID+" activate skill "+fairyBonusInfo.releventSkill);
			SkillModel.instance.ActivateSkill(fairyBonusInfo.releventSkill);
		}

		CreateFairyNotification(fairyBonusInfo);
	}
	
	public void TEST_DONT_USE_CreateAndMoveFairy()
	{
		CreateAndMoveFairy();
	}
	
	/// <summary>
	/// This structure combines a fairybonus id with a sprite object for tables that allow us to alter the fairy icon sprites
	/// </summary>
	[System.Serializable]
	public struct FairyNotificationIDSpritePair
	{
		public FairyBonusID fairyBonusID;
		public Sprite fairyBonusIcon;
	}
}
