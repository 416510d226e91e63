/*
 * A button that cycles the upgrade quantity x1, x10, x100, max and back to x1. It shows the
 * matching label and stores the choice in GameModel. When the game-loaded event fires, the label
 * is set from the model's saved amount. Each click advances from the model's current value, not
 * from the label. Awake subscribes to GameController.instance, so that instance must exist by
 * then.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeToggleButton : MonoBehaviour
{
    public Button toggleButton;
    public Text toggleText;

    void Awake()
    {
        GameController.instance.GameLoadedDelegate += GameLoadedHandler;
        toggleButton.onClick.AddListener(OnButtonClicked);
    }

    void Update()
    {
    }

    void GameLoadedHandler(bool iNewGame, bool iNewWorld)
    {
        SetUpgradeAmount(GameModel.instance.upgradeAmount);
    }

    void OnButtonClicked()
    {
        SetUpgradeAmount(GetNextUpgradeAmount(GameModel.instance.upgradeAmount));
    }

    /// <summary>
    /// Any value not in the four cases falls back to Upgrade1.
    /// </summary>
    UpgradeAmount GetNextUpgradeAmount(UpgradeAmount iUpgradeAmount)
    {
        UpgradeAmount nextAmount = UpgradeAmount.Upgrade1;
        switch (iUpgradeAmount)
        {
            case UpgradeAmount.Upgrade1:
                nextAmount = UpgradeAmount.Upgrade10;
                break;
            case UpgradeAmount.Upgrade10:
                nextAmount = UpgradeAmount.Upgrade100;
                break;
            case UpgradeAmount.Upgrade100:
                nextAmount = UpgradeAmount.UpgradeMax;
                break;
            case UpgradeAmount.UpgradeMax:
                nextAmount = UpgradeAmount.Upgrade1;
                break;
        }

        return nextAmount;
    }

    void SetUpgradeAmount(UpgradeAmount iUpgradeAmount)
    {
        if (iUpgradeAmount == UpgradeAmount.Upgrade1)
        {
            toggleText.text = "x1";
        }
        else if (iUpgradeAmount == UpgradeAmount.Upgrade10)
        {
            toggleText.text = "x10";
        }
        else if (iUpgradeAmount == UpgradeAmount.Upgrade100)
        {
            toggleText.text = "x100";
        }
        else
        {
            // The max label is localized, except in test mode, where the fixed "xMAX" text
            // overrides it.
            toggleText.text = LocalizationModel.GetLocalizedString("UpgradeMax");

            if (GameModel.isTestMode)
            {
                toggleText.text = "xMAX";
            }
        }

        // The model is written even on load, when it gets back the value it already held.
        GameModel.instance.SetUpgradeAmount(iUpgradeAmount);
    }
}
