/*
 * Fills an entry of the all-tech panel with a tech card's icon and level, and opens that card's
 * info when tapped.
 */
using UnityEngine;
using UnityEngine.UI;

public class TechCardItemForAllTechPanel : MonoBehaviour {
	
	public Button techCardButton;
	public Image iconImage;
	public Text levelText;
	
	private int techID;
	
	public void InitTechCardItemForAllTechScript(int iTechID)
	{
		techID = iTechID;
		
		TechInfo ti = Singleton<TechModel>.instance.GetTechInfo(techID);
		
		GHTool.ChangeSprite(iconImage, "Images/TechCards/iconTechCard" + techID);
		// Cards at level 0 or below are dimmed to 0.2 alpha, and the level number shows only above
		// level 1.
		if (ti.level <= 0) {
			iconImage.color = new Color(1,1,1,0.2f);
		} else {
			iconImage.color = new Color(1,1,1,1);
		}
		
		levelText.text = "";
		if (ti.level > 1) {
			levelText.text = ti.level + "";
		}
		
		techCardButton.onClick.AddListener(TechCardItemClicked);
	}
	
	void TechCardItemClicked()
	{
		AudioController.instance.PlayUISound(SoundEnum.ButtonClick);
		Singleton<TechModel>.instance.ShowCardInfo(techID);
	}

}
