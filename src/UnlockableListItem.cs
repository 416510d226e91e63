/*
 * One row of the unlockables list, bound by Init to a position in
 * UnlockablesModel.currentUnlockables. Refresh reads that entry's info to show its icon, name,
 * description and cost, and picks the buy button sprite by whether the player's money covers the
 * cost. It reruns on each slow money change while the row exists. The buy button asks the model to
 * buy the entry at that position and plays a purchase or click sound depending on the result.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockableListItem : MonoBehaviour
{
	public Image icon;
	public Text nameText;
	public Text descriptionText;
	public Text costText;
	public Button buyButton;
	public Image upgradeButtonImage;
	public Sprite buttonSpriteEnabled;
	public Sprite buttonSpriteDisabled;
	public Sprite buttonSpriteEnabledGold;
	
	
	private int index;
	bool isEnabled;
	
	#region Unity Methods
	private void Awake()
	{
		this.buyButton.onClick.AddListener(OnBuyButtonClicked);
	}
	
	private void Start()
	{
		// Subscribed in Start and removed in OnDestroy, so a destroyed row stops refreshing.
		PlayerModel.instance.SlowMoneyChangedDelegate += MoneyChangedHandler;
	}
	
	private void OnDestroy()
	{
		PlayerModel.instance.SlowMoneyChangedDelegate -= MoneyChangedHandler;
	}
	#endregion
	
	#region Actions
	private void OnBuyButtonClicked()
	{
		// The purchase sound plays only when the model reports success; otherwise the plain click
		// sound plays.
		if (UnlockablesModel.instance.BuyUnlockable(this.index, true) == true)
		{
			AudioController.instance.PlayUISound(SoundEnum.soundPurchase, 1f);
		}
		else
		{
			AudioController.instance.PlayUISound(SoundEnum.ButtonClick, 1f);
		}
	}
	#endregion
	
	#region Public
	public void Init(int iIndex)
	{
		this.index = iIndex;
		
		this.Refresh();
	}
	
	public void Refresh()
	{
		// not enough casted items
		if (this.index >= UnlockablesModel.instance.currentUnlockables.Count)
		{
			// A position past the end of the list hides the row, e.g. index 5 with 5 current
			// unlockables; a later Refresh shows it again once the list has grown.
			this.gameObject.SetActive(false);
			return;
		}
		this.gameObject.SetActive(true);
		
		UnlockableInfo info = UnlockablesModel.instance.GetUnlockablesInfo(UnlockablesModel.instance.currentUnlockables[this.index]);
		
		this.icon.sprite		= info.GetIcon();
		this.nameText.text		= info.GetName();
		this.descriptionText.text	= info.GetDescription();
		double cost	= info.cost;
		
		this.costText.text		= "$" + GHTool.ShowDoubleInShortString(cost);
		
		// Affordable rows get the gold sprite for UnlockSkill and the normal enabled sprite
		// otherwise; isEnabled stores the same check for IsUnlockable.
		if (PlayerModel.instance.money >= cost)
		{
			if (info.unlockableType == UnlockableType.UnlockSkill)
			{
				this.upgradeButtonImage.sprite = this.buttonSpriteEnabledGold;
			}
			else
			{
				this.upgradeButtonImage.sprite = this.buttonSpriteEnabled;
			}
			this.isEnabled	= true;
		}
		else
		{
			this.upgradeButtonImage.sprite = this.buttonSpriteDisabled;
			this.isEnabled	= false;
		}
	}
	
	public bool IsUnlockable()
	{
		return this.isEnabled;
	}
	
	private void MoneyChangedHandler(double iMoney)
	{
		this.Refresh();
	}
	#endregion
}
