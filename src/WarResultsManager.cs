/*
 * Runs the war-results cutscene. A news intro plays random screen and reporter clips and ends with
 * AnimWarResult, whose start opens the war screen and whose end zooms it in. The player's soldier
 * then charges while opponent soldiers run in from the right, one country at a time, walking the
 * leaderboard from the last entry upward. Each opponent reaching soldierEndX triggers an attack:
 * it dies and a faster-named but slower-moving next one spawns, or the battle ends. After the
 * battle ends, a five-second wait leads to ShutDown, and the ShutDown clip's completion opens the
 * results panel and destroys the prefab. InitWarData must supply the leaderboard before the battle
 * stage reads countryOrder.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public partial class WarResultsManager : MonoBehaviour 
{

	public WarNewsLWFSprite newsReport;
	public WarNewsLWFSprite newsScreen;
	public GameObject blocker;
	public GameObject warScreen;
	public UnityEngine.UI.Button backButton;
	public Transform soldierPosition;

	public float newscasterSoundDelayTime = 1.5f;
	public float preZoomTime = 0.2f;
	public float zoomTime = 1f;
	/// <summary>
	/// Base crossing time, in seconds, for an opponent; SetMoveSpeed adds a share of the next
	/// field.
	/// </summary>
	public float attackMoveTimeMin = 10f;
	/// <summary>
	/// Extra crossing time, scaled by a tenth-power curve of how far the fight has progressed.
	/// </summary>
	public float attackMoveTimeMaxDiff = 90f;
	public float soldierMoveFactor = 1f;
	public float totalTime = 5f;
	public List<WarScreenParallaxObject> parallaxObjects;
	public float soldierStartX;
	public float soldierEndX;
	public float moveSpeed;

	/// <summary>
	/// Count of numbered Anim clips the news screen can pick from.
	/// </summary>
	private int numScreenAnim = 3;
	/// <summary>
	/// How many screen clips to play; capped at numScreenAnim.
	/// </summary>
	private int numScreenAnimPlay = 3;
	/// <summary>
	/// Count of numbered Anim clips for the reporter.
	/// </summary>
	private int numReporterAnim = 3;

	private bool battleOver;
	private bool showingWar;

	/// <summary>
	/// Set in Start to soldierStartX minus soldierEndX; it is the distance an opponent covers.
	/// </summary>
	private float moveDistance = 1f;
	/// <summary>
	/// Reciprocal of numCountries, floored at one country, so the progress term in SetMoveSpeed
	/// reaches 1 at the last fight.
	/// </summary>
	private float numCountryMultiplier = 1f;
	private List<string> countryOrder;
	/// <summary>
	/// Index in countryOrder of the current opponent; it counts down toward 1.
	/// </summary>
	private int currentCountry;
	private int numCountries;
	private AudioSource newsSound;
	private AudioSource chargeSound;
	private GameObject soldierPrefab;
	private List<WarSoldierLWFSprite> recycledSoldierPrefabs;
	private WarSoldierLWFSprite soldierSelf;
	private WarSoldierLWFSprite soldierOther;
	private GameObject flagPrefab;
	private List<WarFlagScript> recycledFlagPrefabs;
	private Dictionary<string, object> serverData;
	private GameObject warParent;

	void Start()
	{
		newsReport.animationCompleteDelegate += NewAnimationCompleteHandler;
		newsReport.animationStartDelegate += NewAnimationStartHandler;

		backButton.onClick.AddListener(BackButtonClickedHandler);

		moveDistance = soldierStartX - soldierEndX;

		PlayNewsAnimaion();
		FadeInBlocker();

		recycledSoldierPrefabs = new List<WarSoldierLWFSprite>();
		recycledFlagPrefabs = new List<WarFlagScript>();
	}

	void Update()
	{
		// A nonzero speed means an opponent is advancing left. It is snapped to soldierEndX on
		// arrival and attacks, which may spawn the next opponent and set a new speed.
		if(moveSpeed != 0)
		{
			Vector3 otherPosition = soldierOther.gameObject.transform.localPosition;
			otherPosition.x -= moveSpeed * soldierMoveFactor * Time.deltaTime;

			if(otherPosition.x <= soldierEndX)
			{
				otherPosition.x = soldierEndX;
				soldierOther.gameObject.transform.localPosition = otherPosition;
				StartAttackSoldiers();
			}
			else
			{
				soldierOther.gameObject.transform.localPosition = otherPosition;
			}
		}
	}


	/// <summary>
	/// A null serverData destroys the prefab right away. Leaderboard entries that aren't
	/// dictionaries or lack "country_code" are skipped.
	/// </summary>
	public void InitWarData(Dictionary<string, object> serverData, GameObject parent)
	{
		warParent = parent;
		if(serverData != null)
		{
			this.serverData = serverData;
			if(this.serverData.ContainsKey("leaderboard"))
			{
				countryOrder = new List<string>();
				List<object> countries = this.serverData["leaderboard"] as List<object>;
				foreach(object country in countries)
				{
					Dictionary<string, object> currentCountry = country as Dictionary<string, object>;
					if(currentCountry != null)
					{
						if(currentCountry != null && currentCountry.ContainsKey("country_code"))
						{
							string code = currentCountry["country_code"].ToString();
							countryOrder.Add(code);
						}
					}
				}

				// currentCountry starts at the last list index, and the loop counts down from
				// there. Example: 5 codes gives numCountries 4 and a multiplier of 0.25; a single code
				// gives a multiplier of 1.
				numCountries = countryOrder.Count - 1;
				currentCountry = numCountries;
				numCountryMultiplier = 1f/Mathf.Max(numCountries, 1);
			}
		}
		else
		{
			DestroyWarPrefab();
		}
	}

	void FadeInBlocker()
	{
		blocker.SetActive(true);
	}

	void PlayNewsAnimaion()
	{
		newsReport.PlayAnimation(WarNewsAnimations.Enter, LWFAnimationClipType.PlayOnce);
		newsScreen.PlayAnimation(WarNewsAnimations.Enter, LWFAnimationClipType.PlayOnce);

		// Started by name so BackButtonClickedHandler can cancel it with StopCoroutine(string).
		StartCoroutine ("DelayWarSound");

		int randomScreenAnim = numScreenAnimPlay;

		if(randomScreenAnim > numScreenAnim)
		{
			randomScreenAnim = numScreenAnim;
		}
		List<int> uniqueRandAnim = new List<int>();

		for(int i=0;i<randomScreenAnim;i++)
		{
			int animCount = uniqueRandAnim.Count;
			// Draws from a range that shrinks by one per pick, then shifts past each earlier pick
			// below the draw, then steps past any collision, so picks stay distinct. For example,
			// with first pick 2, the second draw is 1..2; drawing 2 collides and becomes 3.
			int randInt = UnityEngine.Random.Range(1, numScreenAnim-(animCount)+1 );
			//Keep adjusting the anim count until its unique
			for(int a=0;a < animCount;a++)
			{
				if(uniqueRandAnim[a] < randInt)
				{
					randInt++;
				}
			}
			while(uniqueRandAnim.Contains(randInt))
			{
				randInt++;
			}
			uniqueRandAnim.Add(randInt);
		}
		

		for(int i=0;i<randomScreenAnim;i++)
		{
			WarNewsAnimations animscreen = (WarNewsAnimations)GHTool.GetEnum(typeof(WarNewsAnimations),"Anim"+uniqueRandAnim[i]);
			newsScreen.QueueAnimation(animscreen, LWFAnimationClipType.PlayOnce);

			// Reporter clips are drawn independently from 1..numReporterAnim, so repeats are
			// allowed.
			WarNewsAnimations animreport = (WarNewsAnimations)GHTool.GetEnum(typeof(WarNewsAnimations),"Anim"+ UnityEngine.Random.Range(1,numReporterAnim+1));
			newsReport.QueueAnimation(animreport, LWFAnimationClipType.PlayOnce);
		}

		// Queued last; its start handler opens the war screen and its completion starts
		// GetWarResults.
		newsReport.QueueAnimation(WarNewsAnimations.AnimWarResult, LWFAnimationClipType.PlayOnce);
	}

	IEnumerator DelayWarSound()
	{
		yield return new WaitForSeconds(newscasterSoundDelayTime);
		newsSound = AudioController.instance.PlaySound(SoundEnum.Newscaster, gameObject, 1f);
	}

	void NewAnimationCompleteHandler(string completedAnim)
	{
		// Clip names are compared as strings against the enum names.
		if(completedAnim == WarNewsAnimations.AnimWarResult.ToString())
		{
			StartCoroutine(GetWarResults());
		}
		else if(completedAnim == WarNewsAnimations.ShutDown.ToString())
		{
			// The panel receives the same server dictionary that InitWarData stored.
			Singleton<PanelModel>.instance.CreateWarResultsPanel(serverData);
			DestroyWarPrefab();
		}
	}

	void NewAnimationStartHandler(string startedAnim)
	{
		if(startedAnim == WarNewsAnimations.AnimWarResult.ToString())
		{
			// Once this is set, the back button closes the scene instead of skipping the intro.
			showingWar = true;
			backButton.gameObject.SetActive(false);
			warScreen.SetActive(true);

			//Get Soldier
			soldierSelf = GetSoldierLWF(true);
			soldierSelf.PlayAnimation(WarSoldierAnimations.Idle, LWFAnimationClipType.Loop);
		}
	}

	IEnumerator GetWarResults()
	{
		newsReport.PlayAnimation(WarNewsAnimations.AnimWarResultEnd, LWFAnimationClipType.PlayOnce);

		yield return new WaitForSeconds(preZoomTime);

		//Zoom the war screen
		LeanTween.moveLocal (warScreen, Vector2.zero, zoomTime);
		// The zoom runs alongside a move to the origin over the same zoomTime, and the code waits
		// that long before the fight.
		LeanTween.scale (warScreen, new Vector3 (0.166F, 0.166F, 1f), zoomTime);

		yield return new WaitForSeconds(zoomTime);
		
		backButton.gameObject.SetActive(true);
		//Get Opponent
		soldierOther =	GetSoldierLWF(false);
		soldierOther.PlayAnimation(WarSoldierAnimations.Idle, LWFAnimationClipType.Loop);
		Vector3 newPos = soldierOther.transform.localPosition;
		// The first opponent starts at local x 6, not soldierStartX; later ones use soldierStartX.
		newPos.x = 6f;
		soldierOther.transform.localPosition = newPos;
		newsReport.transform.localPosition = new Vector3(0,0,1f);

		//Show War
		soldierSelf.PlayAnimation(WarSoldierAnimations.Run_Init, LWFAnimationClipType.PlayOnce);
		// Run_Init's completion, seen by SoldierAnimationCompleteHandler, starts the charge sound
		// and opponent movement.
		soldierSelf.QueueAnimation(WarSoldierAnimations.Run, LWFAnimationClipType.Loop);
	}

	void StartMoveSoldiers(bool needToCreate)
	{
		if(needToCreate)
		{
			soldierOther = GetSoldierLWF(false);
			Vector3 otherPosition = soldierOther.gameObject.transform.localPosition;
			otherPosition.x = soldierStartX;
			soldierOther.gameObject.transform.localPosition = otherPosition;
		}

		soldierOther.PlayAnimation(WarSoldierAnimations.Run, LWFAnimationClipType.Loop);

		SetMoveSpeed();
	}

	void StartAttackSoldiers()
	{
		// The fight continues while the opponent isn't the player's country and the index isn't 1.
		// With five countries and the player at index 2, the opponents at indexes 4 and 3 die, and
		// index 2 ends the battle. Index 0 is never fought.
		if(countryOrder[currentCountry] != AccountModel.instance.countryCode && currentCountry != 1)
		{
			// Decremented before the next opponent spawns so SetMoveSpeed sees the new index.
			currentCountry--;
			soldierOther.PlayAnimation(WarSoldierAnimations.Death,LWFAnimationClipType.PlayOnce);
			AudioController.instance.PlaySound(SoundEnum.warImpact, null, 1f);
		}
		else
		{
			battleOver = true;
			if(chargeSound != null)
			{
				chargeSound.Stop();
			}
			AudioController.instance.PlaySound(SoundEnum.warCrowdCheer, gameObject, 1f);
			// With battleOver set, this zeroes the speed, which stops Update and the parallax
			// scroll.
			SetMoveSpeed();

			if(countryOrder[currentCountry] == AccountModel.instance.countryCode)
			{
				//We Won
				soldierOther.PlayAnimation(WarSoldierAnimations.Idle,LWFAnimationClipType.Loop);
				soldierSelf.PlayAnimation(WarSoldierAnimations.Win,LWFAnimationClipType.Loop);
			}
			else
			{
				//Another country won
				AudioController.instance.PlaySound(SoundEnum.warImpact, null, 1f);
				soldierOther.PlayAnimation(WarSoldierAnimations.Death,LWFAnimationClipType.PlayOnce);
				soldierSelf.PlayAnimation(WarSoldierAnimations.Win,LWFAnimationClipType.Loop);
			}
			StartCoroutine(ShutDownDelayed());
		}

		// A new opponent is spawned only while the battle goes on.
		if(!battleOver)
		{
			StartMoveSoldiers(true);
		}

	}

	void SoldierAnimationCompleteHandler(string completedAnim)
	{
		if(completedAnim == WarSoldierAnimations.Run_Init.ToString())
		{
			chargeSound = AudioController.instance.PlaySound(SoundEnum.warCharge, gameObject, 1f);
			StartMoveSoldiers(false);
		}
	}

	void BackButtonClickedHandler()
	{
		// Before the war screen opens, back skips straight to the AnimWarResult clip, cancels the
		// delayed newscaster sound and hides itself.
		if(!showingWar)
		{
			newsReport.PlayAnimation(WarNewsAnimations.AnimWarResult, LWFAnimationClipType.PlayOnce);
			StopCoroutine("DelayWarSound");
			if(newsSound != null)
			{
				newsSound.Stop();
			}
			backButton.gameObject.SetActive(false);
		}
		else
		{
			ShutDown();
		}
	}

	public void ShutDown()
	{
		backButton.gameObject.SetActive(false);
		// Acts only while the war screen is active, so a second call just hides the button again.
		if(warScreen.activeSelf)
		{
			warScreen.SetActive(false);
			newsScreen.gameObject.SetActive(false);
			newsReport.PlayAnimation(WarNewsAnimations.ShutDown, LWFAnimationClipType.PlayOnce);
		}
	}

	public IEnumerator ShutDownDelayed()
	{
		yield return new WaitForSeconds(5f);
		ShutDown();
	}

	void SetMoveSpeed()
	{
		if(battleOver)
		{
			moveSpeed = 0;
		}
		else
		{
			// Crossing time rises steeply with progress. With 4 as numCountries, the multiplier is
			// 0.25: at index 4 the term is 0.25^10, about 0, so the time is about 10 s with
			// defaults; at index 1 the term is 1^10 = 1, so the time is 10 + 90 = 100 s.
			float timeToCross = attackMoveTimeMin + Mathf.Pow((numCountries-currentCountry+1) * numCountryMultiplier, 10) * attackMoveTimeMaxDiff;
			moveSpeed = moveDistance/timeToCross;
		}

		for(int i=0;i<parallaxObjects.Count;i++)
		{
			parallaxObjects[i].ShowSide();
			// The parallax layers scroll at the same speed as the opponent and stop when it is
			// zero.
			parallaxObjects[i].moveAmount = moveSpeed;
		}
	}

	public WarFlagScript GetFlag()
	{
		// Reuses the most recently pooled flag still alive. Destroyed entries are skipped but left
		// in the list.
		for(int i=recycledFlagPrefabs.Count-1;i>=0;i--)
		{
			WarFlagScript flag = recycledFlagPrefabs[i];
			if(flag != null)
			{
				recycledFlagPrefabs.RemoveAt(i);
				flag.gameObject.SetActive(true);
				flag.gameObject.transform.localRotation = Quaternion.identity;

				return flag;
			}
		}

		WarFlagScript flagScript = null;
		
		bool needToInstantiate = flagPrefab == null;
		if(needToInstantiate)
		{
			// The prefab is loaded on first need and cached. A failed load or a missing component
			// returns null.
			flagPrefab = Resources.Load("Prefabs/WarFlagPrefab") as GameObject;
			needToInstantiate = flagPrefab == null;
		}
		
		if(!needToInstantiate)
		{
			GameObject newFlag = Instantiate (flagPrefab) as GameObject;

			if(newFlag != null)
			{
				flagScript = newFlag.GetComponent<WarFlagScript>();
			}
		}

		return flagScript;
	}

	public void RemoveWarFlag(WarFlagScript flagSprite)
	{
		if(flagSprite != null)
		{
			// Pooled flags are deactivated; GetFlag reactivates them and resets their rotation.
			recycledFlagPrefabs.Add(flagSprite);
			flagSprite.gameObject.SetActive(false);
		}
	}

	void DestroyWarPrefab()
	{
		if(warParent != null)
		{
			Destroy(warParent);
		}
		else
		{
			// Without a parent, only this component is destroyed, not its GameObject.
			Destroy(this);
		}
	}

}
