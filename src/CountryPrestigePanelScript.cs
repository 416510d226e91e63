/// <summary>
/// The country prestige panel: a plain panel with the prestige title PanelModel gives it.
/// </summary>
public class CountryPrestigePanelScript : PanelScript
{
}
