using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A Perks tab row that activates its skill for diamonds. The skill and the cost are set on the
/// row.
/// </summary>
public class PerkListItem : MonoBehaviour
{
	public SkillID skillID;
	public int cost;

	public Text descriptionText;
	public Text costText;
	public Button buyButton;
	public Image buyButtonImage;
	public Sprite buttonSpriteEnabled;
	public Sprite buttonSpriteDisabled;

	protected virtual void Start()
	{
		Init();
		Refresh();
	}

	protected virtual void OnDestroy()
	{
		Singleton<SkillModel>.instance.skillStatusChangedDelegate -= SkillStatusChangedHandler;
	}

	protected virtual void Init()
	{
		descriptionText.text = LocalizationModel.GetLocalizedString("PERK_DESCRIPTION_" + skillID);
		buyButton.onClick.AddListener(OnBuyButtonClicked);
		Singleton<SkillModel>.instance.skillStatusChangedDelegate += SkillStatusChangedHandler;
	}

	/// <summary>
	/// The buy button looks enabled only while the skill is ready.
	/// </summary>
	public virtual void Refresh()
	{
		costText.text = cost.ToString();
		bool isReady = Singleton<SkillModel>.instance.GetSkillInfo(skillID).status == SkillStatus.Ready;
		buyButtonImage.sprite = isReady ? buttonSpriteEnabled : buttonSpriteDisabled;
	}

	protected virtual void OnBuyButtonClicked()
	{
		if (Singleton<SkillModel>.instance.GetSkillInfo(skillID).status == SkillStatus.Ready)
		{
			// Spends nothing and opens the funding panel when the diamonds are short.
			if (Singleton<IAPModel>.instance.CheckEnoughDiamondThenSpend(cost, DiamondTransactionType.Local, true))
			{
				AudioController.instance.PlaySound(SoundEnum.soundPurchase);
				Singleton<SkillModel>.instance.ActivateSkill(skillID);
			}
			else
			{
				AudioController.instance.PlaySound(SoundEnum.ButtonClick);
			}
		}
	}

	protected virtual void SkillStatusChangedHandler(SkillID iSkillID, SkillStatus iSkillStatus)
	{
		if (iSkillID == skillID)
		{
			Refresh();
		}
	}
}
