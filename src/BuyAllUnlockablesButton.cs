/*
 * Shows a buy-all button for unlockables only once the prestige bonus reaches 10. It switches to
 * the disabled sprite when no unlockable is affordable, and rechecks on every money change and
 * after each click.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyAllUnlockablesButton : MonoBehaviour
{
    public Button buyButton;
    public Image buttonImage;
    public Sprite enabledSprite;
    public Sprite disabledSprite;
    /// <summary>
    /// Tracks which sprite is shown, so the image is swapped only when the state flips.
    /// </summary>
    bool isEnabled = true;

    public readonly double prestigeBonusThreshold = 10;

    void Awake()
    {
        buyButton.onClick.AddListener(OnBuyButtonClicked);
    }

    void Start()
    {
        PlayerModel.instance.SlowMoneyChangedDelegate += (money) => {
            Refresh();
        };

        CountryModel.instance.PrestigeBonusChangedDelegate += (oldVal, newVal) => {
            gameObject.SetActive(newVal >= prestigeBonusThreshold);
        };

        gameObject.SetActive(CountryModel.instance.prestigeBonus >= prestigeBonusThreshold);
        Refresh();
    }

    public void Refresh()
    {
        if (UnlockablesModel.instance.CanBuyAtLeastOneUnlockabe())
        {
            if (!isEnabled)
            {
                isEnabled = true;
                buttonImage.sprite = enabledSprite;
            }
        }
        else
        {
            if (isEnabled)
            {
                isEnabled = false;
                buttonImage.sprite = disabledSprite;
            }
        }
    }

    void OnBuyButtonClicked()
    {
        // A click while disabled buys nothing but still rechecks affordability.
        if (isEnabled)
        {
            AudioController.instance.PlaySound(SoundEnum.soundPurchase, null, 1.0f);

            UnlockablesModel.instance.BuyAllUnlockables();
        }

        Refresh();
    }
}
