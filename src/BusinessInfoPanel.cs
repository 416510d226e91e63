/*
 * Fills an info panel for one business in a single pass: its icon, name, level, description and
 * profit text, plus two progress bars. The first bar tracks this business toward its next
 * improvement level. The second counts how many businesses have reached the improvement level that
 * follows the lowest business level. Values are read once and nothing is subscribed, so the panel
 * does not follow later changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class BusinessInfoPanel : PanelScript
{
	public Image iconImage;

	public Text nameText;

	public Text levelText;

	public Text profitText;

	public Text nextImprovementText;

	public RectTransform nextImprovementBarFillRect;

	public Text nextImprovementBarMaxText;

	public Text nextImprovementRewardText;

	public Text allBusinessBonusText;

	public RectTransform allBusinessBonusBarFillRect;

	public Text allBusinessBonusBarMaxText;

	public Text allBusinessBonusRewardText;

	public Text allBusinessBonusDescriptionText;

	private BusinessInfo businessInfo;

	public void Initialize(BusinessInfo businessInfo)
	{
		GHTool.ChangeSprite(iconImage, "Images/BusinessIcons/" + businessInfo.ID);
		int level = businessInfo.level;
		// The inherited panel title and the name text both show the business name.
		Text text = title;
		string businessName = BusinessModel.GetBusinessName(businessInfo.ID);
		nameText.text = businessName;
		text.text = businessName;
		levelText.text = level.ToString();
		description.text = BusinessModel.GetBusinessDescription(businessInfo.ID);
		profitText.text = businessInfo.GetProfitString();
		int nextImprovementLevel = BusinessModel.GetNextImprovementLevel(level);
		ImprovementInfo improvementInfo = Singleton<BusinessModel>.instance.GetImprovementInfo(nextImprovementLevel);
		nextImprovementText.text = string.Format(LocalizationModel.GetLocalizedString("NEXT_IMPROVEMENT_AT"), nextImprovementLevel);
		nextImprovementBarMaxText.text = "Lv. " + nextImprovementLevel;
		// Fill is the current level over the threshold. Example: level 30 with the next
		// improvement at 50 fills 0.6 of the bar.
		nextImprovementBarFillRect.anchorMax = new Vector2((float)level / (float)nextImprovementLevel, 1f);
		// Without an ImprovementInfo for that level, the reward text keeps whatever it already
		// held.
		if (improvementInfo != null)
		{
			nextImprovementRewardText.text = improvementInfo.GetSingleDescription(businessInfo.ID);
		}
		int lowestBusinessLevel = Singleton<BusinessModel>.instance.GetLowestBusinessLevel();
		// The shared bonus is keyed to the lowest business level. Its bar shows the count from
		// GetNumOfBusinessAboveLevel over all businesses; for example, 7 of 10 gives a fill of
		// 0.7.
		int nextImprovementLevel2 = BusinessModel.GetNextImprovementLevel(lowestBusinessLevel);
		ImprovementInfo improvementInfo2 = Singleton<BusinessModel>.instance.GetImprovementInfo(nextImprovementLevel2);
		allBusinessBonusText.text = string.Format(LocalizationModel.GetLocalizedString("NEXT_ALL_BUSINESS_BONUS_AT"), nextImprovementLevel2);
		int businessCount = Singleton<BusinessModel>.instance.GetBusinessCount();
		int numOfBusinessAboveLevel = Singleton<BusinessModel>.instance.GetNumOfBusinessAboveLevel(nextImprovementLevel2);
		allBusinessBonusBarMaxText.text = numOfBusinessAboveLevel + "/" + businessCount;
		allBusinessBonusBarFillRect.anchorMax = new Vector2((float)numOfBusinessAboveLevel / (float)businessCount, 1f);
		if (improvementInfo2 != null)
		{
			allBusinessBonusRewardText.text = improvementInfo2.GetCombinedDescription();
		}
		allBusinessBonusDescriptionText.text = string.Format(LocalizationModel.GetLocalizedString("ALL_BUSINESS_BONUS_DESCRIPTION"), nextImprovementLevel2);
	}
}
