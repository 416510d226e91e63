/*
 * Sets a tutorial panel's title, description and yes-button text from fixed keys.
 */
using UnityEngine;

public class TechCardTutorialPanelScript : PanelScript
{
	public void InitializeTechCardTutorialPanel()
	{
		SetTitle("TECH_CARD_TUTORIAL_TITLE");
		SetDescription("TECH_CARD_TUTORIAL_DESCRIPTION");
		
		SetYesButtonText("OKAY");
	}
}
