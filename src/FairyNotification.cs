/*
 * Shows one notification row for a fairy bonus or an active skill: it builds the message, sets or
 * drops the icon, and places the icon left of the text. A row tied to a skill then polls that
 * skill's active timer as a countdown, while other rows are scheduled to vanish after a delay.
 * Both paths end in a one-second icon fade and destruction of the row. rewardTextString keeps the
 * base message so each countdown tick can rebuild the text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class FairyNotification : MonoBehaviour
{
	public Text rewardText;
	public Image rewardIcon;

	string rewardTextString = string.Empty;
	
	public void InitWithFairyText(FairyBonusInfo fairyBonusInfo, float iDestroyTime = 5)
	{
		string message = string.Empty;
		
		// Branch order matters: BurstCash, then MakeItRainFairy, then any other skill through a
		// FAIRY_ key, then diamond IDs with the magnitude truncated to int (25.7 shows 25).
		// MoneyVideo leaves the message empty; any other ID shows its enum name.
		if (fairyBonusInfo.fairyBonusID == FairyBonusID.BurstCash)
		{
			double burstMoneyAmount = SkillModel.instance.GetCurrentSkillAmount(SkillID.BurstCashFairy)*60*BusinessModel.instance.currentTotalBusinessPPS;
			message = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("RECEIVED_MONEY"),"[XXX]", GHTool.ShowDoubleInShortString(burstMoneyAmount));
		}
		else if (fairyBonusInfo.releventSkill == SkillID.MakeItRainFairy)
		{
			double CashAmount = SkillModel.instance.GetMakeItRainAmount(true);
			message = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("RECEIVED_MONEY"),"[XXX]", GHTool.ShowDoubleInShortString(CashAmount));
		}
		else if (fairyBonusInfo.releventSkill != SkillID.none)
		{
			message = LocalizationModel.GetLocalizedString("FAIRY_"+fairyBonusInfo.releventSkill);
		}
		else if (fairyBonusInfo.fairyBonusID == FairyBonusID.Diamond || fairyBonusInfo.fairyBonusID == FairyBonusID.DiamondVideo)
		{
			message = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("RECEIVED_DIAMOND"),"[XXX]", ((int)fairyBonusInfo.magnitude).ToString());
		}
		else if (fairyBonusInfo.fairyBonusID != FairyBonusID.MoneyVideo)
		{
			message = fairyBonusInfo.fairyBonusID.ToString();
		}
		
		SetText(message);
		PositionIcon();
		
		Sprite icon = FairyController.instance.GetFairyNotificationIcon(fairyBonusInfo.fairyBonusID);
		if (icon != null)
		{
			rewardIcon.sprite = icon;	
		}
		else
		{
			Destroy(rewardIcon.gameObject);
		}
		
		if (fairyBonusInfo.releventSkill!=SkillID.none)
		{
			StartCoroutine(MonitorSkill(fairyBonusInfo.releventSkill));
		}
		else
		{
			Invoke("DestroySoon",iDestroyTime);
		}
	}

	public void InitWithActiveSkillText(SkillID iSkillID, float iDestroyTime = 5)
	{
		if (iSkillID != SkillID.BurstCash
			&& iSkillID != SkillID.AutoTap
			&& iSkillID != SkillID.BusinessDuration
			&& iSkillID != SkillID.CritChance
			&& iSkillID != SkillID.SuperTap)
		{
			Debug.LogError("MUST init with one of the 5 active skill! B");
			return;
		}

		string message = string.Empty;
		
		if (iSkillID == SkillID.BurstCash)
		{
			double burstMoneyAmount = SkillModel.instance.GetCurrentSkillAmount(SkillID.BurstCash)*60*BusinessModel.instance.currentTotalBusinessPPS;
			message = SkillModel.instance.GetSkillName(iSkillID) + ": $" + GHTool.ShowDoubleInShortString(burstMoneyAmount);
		}
		else
		{
			message = SkillModel.instance.GetSkillName(iSkillID);
		}

		GHTool.ChangeSprite(this.rewardIcon,"Images/UnlockableIcons/UnlockSkill_"+iSkillID);

		SetText(message);
		PositionIcon();
		
		// BurstCash uses the timed destroy; the other four follow their skill timer.
		if (iSkillID != SkillID.BurstCash)
		{
			StartCoroutine(MonitorSkill(iSkillID));
		}
		else
		{
			Invoke("DestroySoon",iDestroyTime);
		}
	}
	
	void SetText(string iText)
	{
		rewardTextString = iText;
		rewardText.text = iText;
	}
	
	void PositionIcon()
	{		
		RectTransform iconTransform = rewardIcon.GetComponent<RectTransform>();
		
		// Wide text pins the icon at fixed offsets. Otherwise it sits left of the text centre by
		// half the text width, half the icon width and an 18 gap: text width 400 and icon width 60
		// give 0 - 200 - 30 - 18 = -248.
		if (rewardText.preferredWidth > 1040)
		{
			iconTransform.anchoredPosition = new Vector2(-488,iconTransform.anchoredPosition.y);
		}
		else if (rewardText.preferredWidth > 900)
		{
			iconTransform.anchoredPosition = new Vector2(-460,iconTransform.anchoredPosition.y);
		}
		else
		{
			float xPos = rewardText.rectTransform.anchoredPosition.x-rewardText.preferredWidth/2-rewardIcon.rectTransform.sizeDelta.x/2-18;
			iconTransform.anchoredPosition = new Vector2(xPos,iconTransform.anchoredPosition.y);
		}
	}
	
	IEnumerator MonitorSkill (SkillID iSkillID)
	{
		SkillID releventSkill = iSkillID;
		// Re-reads activeTimer every 0.8 s; 11.2 seconds left shows as 12s after the base message.
		float timeLeft = SkillModel.instance.GetSkillInfo(releventSkill).activeTimer;
		SetTimerText(timeLeft);
		PositionIcon();
		while (timeLeft>0)
		{			
			SetTimerText(timeLeft);
			yield return new WaitForSeconds(.8f);
			timeLeft = SkillModel.instance.GetSkillInfo(releventSkill).activeTimer;
		}
		timeLeft = 0;
		SetTimerText(timeLeft);
		DestroySoon();
	}
	
	void SetTimerText(float timeLeft)
	{
		// Zero or less leaves the text unchanged, so the final call keeps the last countdown text
		// during the fade.
		if (timeLeft>0)
		{
			string timerString = " "+Mathf.Ceil(timeLeft)+"s";
			rewardText.text = rewardTextString + ": " + timerString;
		}
	}
	
	void DestroySoon()
	{
		StartCoroutine(FadeAndDestroy());
	}
	
	IEnumerator FadeAndDestroy()
	{
		float fadeTime = 1;
		float fadeTimer = fadeTime;
		
		while (fadeTimer>0)
		{
			fadeTimer-=Time.deltaTime;
			float percent = fadeTimer/fadeTime;
			// The icon was destroyed during init when no sprite was found.
			if (rewardIcon!= null)
			{
				Color newCol = rewardIcon.color;
				newCol.a = percent;
				rewardIcon.color = newCol;
			}
			yield return null;
		}
		// Destroy takes effect only at the end of the frame, so unparenting first drops the row
		// from the panel's child count at once.
		transform.parent = null;
		Destroy(this.gameObject);
	}
}
