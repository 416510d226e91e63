using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The world picker over the screen, opened and closed by the HUD's world button. It shows a button
/// for each unlocked world other than the current one, and the expand button once the best net
/// worth has passed the requirement for unlocking the next world.
/// </summary>
public class WorldSwitchMaskScript : MonoBehaviour
{
	public Button world1Button;
	public Button world2Button;
	public Button world3Button;
	public Button expandButton;
	public Button closeButton;

	/// <summary>
	/// HUD.worldSwitchMask is not set in the scene, so the mask hands itself over. It must start
	/// active for this to run, and hides itself.
	/// </summary>
	void Awake()
	{
		Singleton<HUD>.instance.worldSwitchMask = this;
		world1Button.onClick.AddListener(() => SwitchWorld(WorldID.World1));
		world2Button.onClick.AddListener(() => SwitchWorld(WorldID.World2));
		world3Button.onClick.AddListener(() => SwitchWorld(WorldID.World3));
		expandButton.onClick.AddListener(OnExpandButtonClicked);
		closeButton.onClick.AddListener(ToggleVisible);
		gameObject.SetActive(false);
	}

	public void ToggleVisible()
	{
		gameObject.SetActive(!gameObject.activeSelf);
		if (gameObject.activeSelf)
		{
			Refresh();
		}
	}

	void Refresh()
	{
		WorldID currentWorld = Singleton<GameModel>.instance.currentWorld;
		bool world2Unlocked = Singleton<CountryModel>.instance.world2Unlocked;
		bool world3Unlocked = Singleton<CountryModel>.instance.world3Unlocked;
		world1Button.gameObject.SetActive(currentWorld != WorldID.World1);
		world2Button.gameObject.SetActive(currentWorld != WorldID.World2 && world2Unlocked);
		world3Button.gameObject.SetActive(currentWorld != WorldID.World3 && world3Unlocked);

		bool nextWorldLocked = (currentWorld == WorldID.World1 && !world2Unlocked) || (currentWorld == WorldID.World2 && !world3Unlocked);
		expandButton.gameObject.SetActive(nextWorldLocked &&
			Singleton<AchievementModel>.instance.statsMaxNetworth > Singleton<CountryModel>.instance.GetUnlockWorldNetWorthReq(currentWorld));
	}

	void SwitchWorld(WorldID worldID)
	{
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
		ToggleVisible();
		Singleton<PlayerController>.instance.PlaySwitchWorldAnimation(worldID);
	}

	void OnExpandButtonClicked()
	{
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
		ToggleVisible();
		Singleton<CountryModel>.instance.Expand(Singleton<GameModel>.instance.currentWorld);
	}
}
