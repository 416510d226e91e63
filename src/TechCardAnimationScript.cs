/*
 * Plays the reveal of one or more tech cards in turn, driving two LWF sprites with the same clip
 * names and filling a card face from TechModel data. Clip completions reported by techCardSprite
 * move the sequence from Enter to CardOpen to CradReveal and then to a looping CardLoop. Taps on
 * touchButton either step through cardsToShow with CardSwitch or finish with Exit. After Exit, the
 * card ids go to the TechCardPanel under the HUD menu bar and the object destroys itself. Init
 * must follow Awake, which parks the object off screen and hooks up the delegate and the button.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TechCardAnimationScript : MonoBehaviour {
	
	// animation objects
	public LWFSprite techCardSprite;
	public LWFSprite playerLWF;
	
	// card objects
	public GameObject cardGO;
	public GameObject cardNormal;
	public GameObject cardGold;
	public Image cardIconSprite;
	public Text cardName;
	public Text cardDescriptionName;
	public Text cardDescription;
	public Text cardSetText;
	public Text cardLevel;
	public Text cardPerks;
	
	// touch
	public Button touchButton;
	
	// locked strip
	public GameObject LockedStripGO;
	
	// animation based
	public GameObject starburstImage;
	public ParticleSystem shimmerPS;
	public GameObject goldCardUnlockPS;
	private GameObject currentGoldPS;
	
	/// <summary>
	/// Holds the ids to show, in order; currentCard indexes into it and is advanced by each tap
	/// while waitingForInput is set.
	/// </summary>
	private int[] cardsToShow;
	private int  currentCard;
	private bool waitingForInput;
	/// <summary>
	/// Set by the no-animation path, so the tap after the last card destroys the object at once
	/// instead of playing Exit.
	/// </summary>
	private bool justClose;
	/// <summary>
	/// Written by SwitchCardSprite and read by the completion handler to decide whether to play the
	/// gold effects.
	/// </summary>
	private bool isGoldCard;
	
	private Vector3 offScreen = GHConst.POS_OFF_SCREEN;
	private Vector3 onScreen = Vector3.zero;
	
	private Color normalColor = new Color (0.4f, 0.38f, 0.34f);
	private Color goldColor = Color.white;
	
	private Color normalTitleColor = Color.white;
	private Color goldTitleColor = new Color (0.15f, 0.125f, 0.125f);
	
	private string normalPerkHighlight = "#c6e537";
	private string goldPerkHighlight = "#6ed54a";		
	
	// Use this for initialization
	void Awake () {
		// Both positions share y = 100. offScreen keeps the x and z of GHConst.POS_OFF_SCREEN,
		// while onScreen has zero x and z.
		offScreen.y = 100;
		onScreen.y = 100;
		techCardSprite.Stop();
		playerLWF.Stop();
		// Only techCardSprite reports completions, so it alone drives the sequence; OnDestroy
		// removes this handler.
		techCardSprite.animationCompleteDelegate += AnimationCompleteDelegate;
		touchButton.onClick.AddListener(TouchButtonHandler);
		cardGO.SetActive(false);
		shimmerPS.Stop();
		
		this.starburstImage.transform.localScale = Vector3.zero;
		this.starburstImage.SetActive(false);
		
		this.transform.position = offScreen;
		
		LockedStripGO.transform.localPosition = new Vector3(0,-152,0);
		LockedStripGO.SetActive(false);
	}
	
	void OnDestroy()
	{
		techCardSprite.animationCompleteDelegate -= AnimationCompleteDelegate;
	}
	
	void PlayAnimation(string animation, LWFAnimationClipType type = LWFAnimationClipType.PlayOnce)
	{
		// The same clip goes to both sprites so they stay in step.
		techCardSprite.PlayAnimation(animation, type);
		playerLWF.PlayAnimation(animation, type);
	}
	
	public void Init(int techCardId, bool showAnimation = true)
	{
		// A single id is wrapped in a one-element array so both overloads share the same sequence
		// logic.
		Init(new int[1]{techCardId}, showAnimation);
	}
	
	public void Init(int[] techCardIds, bool showAnimation = true)
	{
		this.cardsToShow = techCardIds;
		
		this.transform.position = onScreen;		
		
		float unitsPerPixel = 0.5625f;
		this.transform.localScale = Vector3.one;

		float aspect = Camera.main.aspect;

		// The scale is 0.5625 divided by the camera aspect, so an aspect of 0.5625 keeps a scale
		// of 1 and an aspect of 0.75 gives 0.75 on x and y.
		float valueToScale = unitsPerPixel/aspect;
		if (this.transform != null) 
		{
			this.transform.localScale = new Vector2(this.transform.localScale.x * valueToScale, this.transform.localScale.y * valueToScale);
		}

		
		if (showAnimation)
		{
			PlayAnimation ("Enter", LWFAnimationClipType.PlayOnce);
		}

		// no animation
		else 
		{						
			// Without animation, both sprites are hidden, the first card is shown without sound,
			// and input is accepted at once. With one id, the first tap takes currentCard to 1 and
			// destroys the object.
			playerLWF.Stop();
			playerLWF.gameObject.SetActive (false);
			techCardSprite.Stop();
			techCardSprite.gameObject.SetActive(false);
			
			SwitchCardSprite(techCardIds[0], showAnimation);
			cardGO.transform.localPosition = Vector3.zero;
			cardGO.SetActive(true);
			waitingForInput = true;
			this.justClose = true;
		}
	}
	
	private BusinessID GetBusinessIDFromBonusType(BonusType bonusType)
	{
		// Business1Profit to Business10Profit map to the matching business; any other bonus type
		// falls back to Business1.
		BusinessID ret = BusinessID.Business1;
		
		if (bonusType == BonusType.Business1Profit) {
			ret = BusinessID.Business1;
		}
		else if (bonusType == BonusType.Business2Profit) {
			ret = BusinessID.Business2;			
		}
		else if (bonusType == BonusType.Business3Profit) {
			ret = BusinessID.Business3;
		}
		else if (bonusType == BonusType.Business4Profit) {
			ret = BusinessID.Business4;
		}
		else if (bonusType == BonusType.Business5Profit) {
			ret = BusinessID.Business5;
		}
		else if (bonusType == BonusType.Business6Profit) {
			ret = BusinessID.Business6;
		}
		else if (bonusType == BonusType.Business7Profit) {
			ret = BusinessID.Business7;
		}
		else if (bonusType == BonusType.Business8Profit) {
			ret = BusinessID.Business8;
		}
		else if (bonusType == BonusType.Business9Profit) {
			ret = BusinessID.Business9;
		}
		else if (bonusType == BonusType.Business10Profit) {
			ret = BusinessID.Business10;
		}
		
		return ret;
	}
	
	private void SwitchCardSprite(int id, bool isAnimating = true)
	{
		TechInfo ti = Singleton<TechModel>.instance.GetTechInfo(id);
		
		if (ti != null)
		{	
			bool isGolden = ti.isGolden;
			
			// Leader cards use the gold face, colours and sound even when they are not golden.
			if (!isGolden && ti.isLeader) {
				isGolden = true;
			}
		
			if (isAnimating) {
				if (isGolden) {
					AudioController.instance.PlaySound(SoundEnum.soundUpgradedTechCard);
				}
				else {
					AudioController.instance.PlaySound(SoundEnum.soundRegularTechCard);
				}
			}
	
			cardGold.SetActive(isGolden);
			cardNormal.SetActive(!isGolden);
		
			cardName.text = ti.GetCardName();
			cardName.color = (isGolden) ? goldTitleColor : normalTitleColor ;
			
			cardDescriptionName.text = ti.GetDescriptionName();
			cardDescriptionName.color = (isGolden) ? goldColor : normalColor;
		
			cardDescription.text = ti.GetDescription();
			cardDescription.color = (isGolden) ? goldColor : normalColor;
			
			cardSetText.text = ti.GetSetName();		
			
			cardLevel.text = "Lv." + ti.level;
			
			// construct bonus text
			int numBonus = ti.numBonusTypes;
			
			// set default newline-based text 
			string newLine = "\n";
			
			// if we're showing 3 or more bonuses per card
		
			if (numBonus >= 3) 
			{
				// drop the extra line break between bonuses
				newLine = string.Empty;
			
				// set the preset line spacing to be tighter between the two lines
				// we're setting the line spacing here only, since the text is dynamic depending on how many bonuses are shown
				cardPerks.lineSpacing = 1.2f;
			}
			else
			{
				// else, set the spacing to the default value
				cardPerks.lineSpacing = 0.9f;
			}
			
			// setup the card perks container text string
			string cardPerkString = string.Empty;
			
			// loop through all the bonuses for this specific card
			for (int i = 0; i < numBonus; i++) 
			{
				// Bonuses are separated by "\n" plus newLine. That gives a blank line between them
				// for one or two bonuses, and a single break from three bonuses on.
				if (i > 0) {
					cardPerkString += "\n" + newLine;
				}
				cardPerkString += "<color=";
				
				// assign color to bonus level and bonus text
				if (isGolden) {				
					cardPerkString += goldPerkHighlight;					
				}
				else {
					cardPerkString += normalPerkHighlight;
				}
				// Each bonus reads as a coloured multiplier followed by the localized BONUS_ name,
				// so an amount of 2 on a normal card starts with "<color=#c6e537>x2</color> ".
				cardPerkString += ">x" + ti.amount[i] + "</color> " +
					LocalizationModel.GetLocalizedString("BONUS_" + ti.bonusType[i].ToString());
				
				// Leader cards add a line in which [XXX] becomes the base amount and [YYY] becomes
				// the localized name of the business mapped from the bonus type.
				if (ti.isLeader) {
					cardPerkString += "\n(+";
					string labelString = LocalizationModel.GetLocalizedString("TECHCARD_LEADERCARD_REWARD");
					labelString = GHTool.ReplaceStringInString(labelString, "[XXX]", ti.baseAmount[i].ToString());
					BusinessID businessID = GetBusinessIDFromBonusType(ti.bonusType[i]);
					labelString = GHTool.ReplaceStringInString(labelString, "[YYY]", LocalizationModel.GetLocalizedString("BUSINESS_NAME_" + businessID));
					cardPerkString += labelString + ")";
				}
			}
			
			// show the modified text string
			cardPerks.text = cardPerkString;
			
			// Icons are loaded by tech id, and the default icon is used when none is found.
			Sprite cardIconSprite = Resources.Load<Sprite>("Images/TechCards/iconTechCard" + ti.techID);
			
			if (cardIconSprite == null) {
				cardIconSprite = Resources.Load<Sprite>("Images/TechCards/iconTechCardDefault");
			}
			
			this.cardIconSprite.sprite = cardIconSprite;
			
			// Alpha and the locked strip are reset first because the same object may show a locked
			// card before an unlocked one.
			this.cardIconSprite.color = new Color(1,1,1,1);
			LockedStripGO.SetActive(false);
			
			// Level 0 means the card is not owned: the icon drops to 0.3 alpha and the locked
			// strip shows.
			if (ti.level == 0) {
				this.cardIconSprite.color = new Color(1,1,1,0.3f);
				LockedStripGO.SetActive(true);
			}
			// This is stored last so the completion handler sees the face of the card just filled
			// in.
			isGoldCard = isGolden;
		}
	}
	
	void AnimationCompleteDelegate(string animationName)
	{
		if (animationName.Equals("Enter")) {
			PlayAnimation ("CardOpen", LWFAnimationClipType.PlayOnce);
			
			
		} else if (animationName.Equals("CardOpen") || 
			animationName.Equals("CardSwitch")) {

			// CardOpen and CardSwitch both end by filling in the card at currentCard and playing
			// its reveal.
			SwitchCardSprite(cardsToShow[currentCard]);

			PlayAnimation ("CradReveal", LWFAnimationClipType.PlayOnce);

			cardGO.SetActive(true);
			
			// if it's a gold card play a particle effect and scale up the starburstImage
			if (isGoldCard) {
				
				if (this.goldCardUnlockPS != null) 
				{
					// The gold burst is placed 2 units above this object at z -1 and removed by
					// AutoDestroyObject after 4.5 seconds. A tap to the next card or to exit
					// destroys it earlier.
					this.currentGoldPS = Instantiate(this.goldCardUnlockPS, 
						new Vector3(0, transform.position.y+2.0f, -1), 
						Quaternion.identity) as GameObject;
					
					currentGoldPS.layer = 5;
					
					if (this.currentGoldPS != null)
					{
						AutoDestroyObject autoDestroy = this.currentGoldPS.AddComponent<AutoDestroyObject>();
						autoDestroy.destroyTime = 4.5f;
						autoDestroy.ResetDestroyTimer();
					}
				}

				this.starburstImage.SetActive(true);
				StartCoroutine("ScaleUpStarburst");
				
			}
			
		} else if (animationName.Equals("CradReveal")) {
			
			PlayAnimation("CardLoop", LWFAnimationClipType.Loop);
			// Taps advance only once the reveal has finished and the loop is playing.
			waitingForInput = true;
			
		} else if (animationName.Equals("Exit")) {
			TechCardPanel techCardPanelScript = 
				Singleton<HUD>.instance.menuBar.techPanel.GetComponent<TechCardPanel>();
			// The panel receives the full id list after Exit finishes, and then this object is
			// removed.
			techCardPanelScript.PlayNewCardAnimations(cardsToShow);
			Destroy(gameObject);
		}
	}
	
	void TouchButtonHandler()
	{
		AudioController.instance.PlaySound(SoundEnum.ButtonClick);
		if (waitingForInput) {
			// Advancing first means currentCard equals the array length after the last card, which
			// selects the closing branch.
			currentCard++;
			waitingForInput = false;
			if (currentCard < cardsToShow.Length) {
				// Before CardSwitch, the current face, shimmer, gold burst and starburst are
				// cleared so the next reveal starts from nothing.
				cardGO.SetActive(false);
				shimmerPS.Stop();
				
				PlayAnimation ("CardSwitch", LWFAnimationClipType.PlayOnce);
				
				if (this.currentGoldPS != null) 
				{
					Destroy(this.currentGoldPS);
					this.currentGoldPS = null;
				}
				
				StopCoroutine("ScaleUpStarburst");
				starburstImage.transform.localScale = Vector3.zero;
				this.starburstImage.SetActive(false);
				
			} else {
				// justClose skips the Exit clip, so PlayNewCardAnimations is not called on this
				// path.
				if (justClose) {
					Destroy(gameObject);
				}
				else {
					cardGO.SetActive(false);
					shimmerPS.Stop();
				
					if (this.currentGoldPS != null) 
					{
						Destroy(this.currentGoldPS);
						this.currentGoldPS = null;
					}
													
					StopCoroutine("ScaleUpStarburst");
					starburstImage.transform.localScale = Vector3.zero;
					this.starburstImage.SetActive(false);				
				
					PlayAnimation ("Exit", LWFAnimationClipType.PlayOnce);
				}
			}
		} else if (currentCard < cardsToShow.Length) {
			SwitchCardSprite(cardsToShow[currentCard]);
			cardGO.SetActive(true);
			
			PlayAnimation("CardLoop", LWFAnimationClipType.Loop);
			waitingForInput = true;
		}
	}
	
	IEnumerator ScaleUpStarburst()
	{
		Vector3 currentScale = Vector3.zero;
		const float scaleSpeed = 3.0f;
		
		float scale = 0;
		
		while (scale < 1)
		{
			// Scale rises by 3 per second, so it reaches 1 in about a third of a second (roughly
			// 20 frames at 60 fps) and may end slightly above 1; z stays 0.
			scale += scaleSpeed * Time.deltaTime;
			
			currentScale.x = currentScale.y = scale;
			
			starburstImage.transform.localScale = currentScale;
			
			yield return null;
		}
	}
}
