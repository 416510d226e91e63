/*
 * Lets the player choose how many levels one upgrade buys. The main button opens or closes a frame
 * of four toggles by tweening its X scale between 0 and 1. Turning a toggle on stores the matching
 * UpgradeAmount in GameModel, updates the label and closes the frame. On enable and after each
 * game load, the toggles are set from the value stored in GameModel.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyMultiplierButton : MonoBehaviour
{
    public Button buyMultiplierButton;
    public GameObject multipliersFrame;
    public Toggle x1Toggle;
    public Toggle x10Toggle;
    public Toggle x100Toggle;
    public Toggle maxToggle;
    public Text buttonText;

    bool frameOpen;

    void Awake()
    {
        buyMultiplierButton.onClick.AddListener(OnBuyMultiplierButtonClicked);
        // Each listener acts only when its toggle turns on, so the toggles switched off during a
        // change do nothing.
        x1Toggle.onValueChanged.AddListener((on) => { if (on) SetUpgradeAmount(UpgradeAmount.Upgrade1); });
        x10Toggle.onValueChanged.AddListener((on) => { if (on) SetUpgradeAmount(UpgradeAmount.Upgrade10); });
        x100Toggle.onValueChanged.AddListener((on) => { if (on) SetUpgradeAmount(UpgradeAmount.Upgrade100); });
        maxToggle.onValueChanged.AddListener((on) => { if (on) SetUpgradeAmount(UpgradeAmount.UpgradeMax); });
        GameController.instance.GameLoadedDelegate += (isNewGame, isNewLocalWorld) => {
            UpdateToggleState(GameModel.instance.upgradeAmount);
        };
        frameOpen = false;
    }

    void OnEnable()
    {
        UpdateToggleState(GameModel.instance.upgradeAmount);
    }

    void OnBuyMultiplierButtonClicked() {
        AudioController.instance.PlaySound(SoundEnum.ButtonClick, null, 1);

        frameOpen = !frameOpen;
        // Cancels any running tween first, so quick repeated clicks do not leave two tweens
        // fighting over the scale.
        LeanTween.cancel(multipliersFrame);
        LeanTween.scaleX(multipliersFrame, frameOpen ? 1f : 0f, 0.2f).setEase(LeanTweenType.easeInOutBounce);
    }

    void UpdateToggleState(UpgradeAmount upgradeAmount) {
        // Clears all toggles, then sets one. Setting isOn to true fires that toggle's listener, so
        // SetUpgradeAmount runs again with the same value and closes the frame.
        x1Toggle.isOn = x10Toggle.isOn = x100Toggle.isOn = maxToggle.isOn = false;
        switch (upgradeAmount) {
            case UpgradeAmount.Upgrade1:
                x1Toggle.isOn = true;
                break;
            case UpgradeAmount.Upgrade10:
                x10Toggle.isOn = true;
                break;
            case UpgradeAmount.Upgrade100:
                x100Toggle.isOn = true;
                break;
            case UpgradeAmount.UpgradeMax:
                maxToggle.isOn = true;
                break;
        }
        UpdateButtonText(upgradeAmount);
    }

    void UpdateButtonText(UpgradeAmount upgradeAmount) {
        buttonText.text = "Buy: " + GetUpgradeAmountString(upgradeAmount);
    }

    public static string GetUpgradeAmountString(UpgradeAmount upgradeAmount) {
        // Uses the enum's integer value as the count, except UpgradeMax, which reads MAX.
        string s = "x" + (int)upgradeAmount;
        if (upgradeAmount == UpgradeAmount.UpgradeMax) {
            s = "MAX";
        }
        return s;
    }

    void SetUpgradeAmount(UpgradeAmount upgradeAmount) {
        UpdateButtonText(upgradeAmount);
        GameModel.instance.SetUpgradeAmount(upgradeAmount);
        frameOpen = false;
        LeanTween.scaleX(multipliersFrame, 0f, 0.2f).setEase(LeanTweenType.easeInOutBounce);
    }
}
