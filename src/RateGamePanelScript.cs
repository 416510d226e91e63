/*
 * Runs a five-star rating panel. Tapping star N makes stars 1 to N opaque and the rest
 * half-transparent, and the rate button acts on the chosen count. InitRateGamePanel must run
 * first: it clears the selection, dims every star, and wires the five star handlers and the rate
 * button. With no star chosen, the rate button only shows the prompt text. Five stars opens the
 * rating page through AdsModel. Fewer stars opens a feedback alert through PanelModel. The panel
 * destroys itself in both of those cases.
 */
using UnityEngine;
using UnityEngine.UI;

public class RateGamePanelScript : PanelScript {

	public Button[] starButtons;
	public Button rateButton;
	public Text tapStartText;
	public Image highlighterImage;

	/// <summary>
	/// -1 means no star has been chosen; otherwise the value is the star count from 1 to 5.
	/// </summary>
	int currentStar;
	float offset = 75f;
	/// <summary>
	/// Alpha used for stars that are not selected.
	/// </summary>
	float semiTrans = 0.5f;

	public void InitRateGamePanel() {
		currentStar = -1;

		tapStartText.text = LocalizationModel.GetLocalizedString("RATE_GAME_SELECT_STAR");

		tapStartText.gameObject.SetActive(false);

		for(int i = 0; i < starButtons.Length; i++){
			starButtons[i].GetComponent<Image>().color = new Color(1f,1f,1f,semiTrans);
		}

		// The handlers are bound by index, so starButtons needs at least five entries.
		starButtons[0].onClick.AddListener(Star1Handler);
		starButtons[1].onClick.AddListener(Star2Handler);
		starButtons[2].onClick.AddListener(Star3Handler);
		starButtons[3].onClick.AddListener(Star4Handler);
		starButtons[4].onClick.AddListener(Star5Handler);

		rateButton.onClick.AddListener(RateButtonHandler);
	}

	void Star1Handler(){
		currentStar = 1;

		starButtons[0].GetComponent<Image>().color = new Color(1f,1f,1f,1f);

		// The loop starts at index 1, so it dims stars 2 to 5. For example, choosing 4 and then 1
		// leaves only the first star opaque.
		for(int i = currentStar; i<starButtons.Length; i++){
			starButtons[i].GetComponent<Image>().color = new Color(1f,1f,1f,semiTrans);
		}

	}

	void Star2Handler(){
		currentStar = 2;

		for(int i = 0; i<currentStar; i++){
			starButtons[i].GetComponent<Image>().color = new Color(1f,1f,1f,1f);
		}

		// For example, after choosing star 2, indices 0 and 1 are opaque and indices 2 to 4 are
		// dimmed.
		for(int i = currentStar; i<starButtons.Length; i++){
			starButtons[i].GetComponent<Image>().color = new Color(1f,1f,1f,semiTrans);
		}
	}

	void Star3Handler(){
		currentStar = 3;

		for(int i = 0; i<currentStar; i++){
			starButtons[i].GetComponent<Image>().color = new Color(1f,1f,1f,1f);
		}

		for(int i = currentStar; i<starButtons.Length; i++){
			starButtons[i].GetComponent<Image>().color = new Color(1f,1f,1f,semiTrans);
		}
	}

	void Star4Handler(){
		currentStar = 4;

		for(int i = 0; i<currentStar; i++){
			starButtons[i].GetComponent<Image>().color = new Color(1f,1f,1f,1f);
		}

		for(int i = currentStar; i<starButtons.Length; i++){
			starButtons[i].GetComponent<Image>().color = new Color(1f,1f,1f,semiTrans);
		}
	}

	void Star5Handler(){
		currentStar = 5;

		// With five buttons every star is lit, so no dimming loop follows.
		for(int i = 0; i<currentStar; i++){
			starButtons[i].GetComponent<Image>().color = new Color(1f,1f,1f,1f);
		}
	}

	void RateButtonHandler(){
		if(currentStar == -1){
			tapStartText.gameObject.SetActive(true);
		}else if(currentStar == 5){
			// Send to App Store
			Debug.LogError("Bring them to AppStore");
			Singleton<AdsModel>.instance.ShowRateGamePage();
			Destroy(gameObject);
		}else{
			Debug.LogError("Show Feedback panel");
			Singleton<PanelModel>.instance.CreateAlertPanel("RATE_NOT_FIVE_STAR", "RATE_GAME_TITLE");
			Destroy(gameObject);
		}	
	}
}
