/*
 * Panel announcing new technology cards. It closes the menu and cannot be closed by the player.
 * Its collect button reopens the tech tab forced open, plays the new-cards animation and destroys
 * the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewTechnologyPanelScript: PanelScript
{
    protected override void Awake()
    {
        base.Awake();
        Singleton<HUD>.instance.menuBar.SwitchTab(Tab.Closed, false);
        this.MakePanelNotClosable();
        this.collectButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnCollectButtonClicked));
    }

    private void OnCollectButtonClicked()
    {
        AudioController.instance.PlaySound(SoundEnum.ButtonClick, null, 1f);
        Singleton<HUD>.instance.menuBar.SwitchTab(Tab.Techs, true);
        Singleton<TechModel>.instance.ShowNewCardsAnimation();
        this.DestroyPanel();
    }

    private void ShowSoon()
    {
        Singleton<TechModel>.instance.ShowNewCardsAnimation();
        this.DestroyPanel();
    }

    public Button collectButton;
}
