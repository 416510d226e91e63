/*
 * Perk list row that rebuilds its description every ten seconds, starting at once, to append the
 * current make-it-rain amount. The text is only changed while the perks tab is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class MakeItRainPerkListItem: PerkListItem
{
    public MakeItRainPerkListItem()
    {
    }

    protected override void Init()
    {
        base.Init();
        base.InvokeRepeating("RefreshDescription", 0f, 10f);
    }

    private void RefreshDescription()
    {
        if (Singleton<HUD>.instance.menuBar.GetActiveTab() == Tab.Perks)
        {
            string str = LocalizationModel.GetLocalizedString("PERK_DESCRIPTION_" + this.skillID.ToString());
            str = str + ": $" + GHTool.ShowDoubleInShortString(Singleton<SkillModel>.instance.GetMakeItRainAmount(false));
            this.descriptionText.text = str;
        }
    }
}
