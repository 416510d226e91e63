/*
 * Turns taps, the auto-tap and make-it-rain skills, and prestige or world changes into dropped
 * money and choices for the player's animations. Taps pass a per-quarter-second rate limit.
 * DropMoney then credits PlayerModel, takes a money object from the pool and places it one frame
 * later. Each time the animation state machine reports a finished state, StateFinishedHandler
 * picks the next action in priority order: a pending prestige, a world unlock, a burst, a critical
 * bag, then ordinary money. Coroutines fade the white blocker sprite in or out around prestige
 * resets and world changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Player controller listens to tap input and game events and drives the player animation state machine.
/// </summary>
public class PlayerController : Singleton<PlayerController>
{
	enum PlayerState
	{
		Normal,
		CritBag,
		AutoTap,
		Prestige,
		Burst,
		NewWorld,
	}

	private const float tapCheckInterval = 0.25f;

	public TouchableButton tapButton;
	public PlayerAnimationStateMachine stateMachine;
	public MoneyQueue queue;
	public TapQueue tapQueue;
	public TapQueue criticalTapQueue;
	public ParticleSystemQueue smallCollectQueue;
	public ParticleSystemQueue mediumCollectQueue;
	public ParticleSystemQueue largeCollectQueue;

	public BoxCollider floor;
	public GameObject prestigeBlocker;
	public SpriteRenderer whiteSprite;

	/// <summary>
	/// Money objects handed out by DropMoney and not yet reported back by the queue's recycle
	/// event; StateFinishedHandler only looks for money to walk to while this is above zero.
	/// </summary>
	int moneyCount = 0;
	/// <summary>
	/// Last depth returned by NextMoneyZ, kept between calls so that successive drops get different
	/// z values.
	/// </summary>
	float moneyZ = 0f;
	//Get rid of rapid taps
	int tapsSinceLastCheck = 0;
	/// <summary>
	/// Taps accepted per 0.25 second window; TapButtonHandler ignores the rest until
	/// ClearTapsSinceLastCheckLoop resets the counter.
	/// </summary>
	private int tapsAllowedPerInterval;
	/// <summary>
	/// Critical bags waiting to be grabbed, in drop order; entries found collected or still
	/// spawning are thrown away when dequeued.
	/// </summary>
	Queue<DroppedMoneyScript> criticalMoneyQueue = new Queue<DroppedMoneyScript>();

	/// <summary>
	/// Wrap limit for NextMoneyZ; TapButtonHandler also uses it as the lowest tap y that is kept as
	/// is.
	/// </summary>
	private float maxMoneyZ = -0.2f;

	/// <summary>
	/// Pending player mode; StateFinishedHandler reads it when an animation ends and resets most
	/// values to Normal.
	/// </summary>
	PlayerState state = PlayerState.Normal;
	WorldID newWorldOnFinish = WorldID.World1;

	/// <summary>
	/// Cached position of the bag being grabbed; Vector3.zero means no bag is in progress.
	/// </summary>
	Vector3 currentCritBagPos = Vector3.zero;
	/// <summary>
	/// True when the targeted bag came from a critical tap; SetCollectCriticalBundle is not
	/// requested for those.
	/// </summary>
	bool currentCritTapped = false;

	/// <summary>
	/// Ordinary money the player is walking toward; it is collected when Idle finishes, or cleared
	/// if a slam collects it first.
	/// </summary>
	DroppedMoneyScript currentMoney = null;

	private static Vector3 flippedScale = new Vector3(-1,1,1); 

	void Awake()
	{
		Singleton<GameController>.instance.GameResetDelegate += ResetGameHandler;
		Singleton<GameController>.instance.GameLoadedDelegate += GameLoadedHandler;
		// For example, a server limit of 20 taps per second gives (int)(20 × 0.25) = 5 taps per
		// window; any limit below 4 truncates to 0, and then every tap is ignored.
		tapsAllowedPerInterval = (int)(ServerVarsModel.maxTapsPerSec*tapCheckInterval);
		// Reset the taps since last check every 0.25f seconds
		InvokeRepeating("ClearTapsSinceLastCheckLoop", 0f, tapCheckInterval);
	}

	// Use this for initialization
	void Start()
	{
		if (tapButton != null)
		{			
			tapButton.OnClick += TapButtonHandler;
		}
		prestigeBlocker.SetActive(false);
		queue.OnObjectRecycled += MoneyRecycledHandler;
		stateMachine.OnStateFinished += StateFinishedHandler;
		stateMachine.OnCollectMoney += CollectMoneyHandler;
		Singleton<SkillModel>.instance.skillStatusChangedDelegate += ActiveSkillChangedHandler;
	}

	void OnDestroy()
	{
		if (tapButton != null)
		{
			tapButton.OnClick -= TapButtonHandler;
		}
		queue.OnObjectRecycled -= MoneyRecycledHandler;
		stateMachine.OnStateFinished -= StateFinishedHandler;
		stateMachine.OnCollectMoney -= CollectMoneyHandler;
		Singleton<GameController>.instance.GameResetDelegate -= ResetGameHandler;
		Singleton<GameController>.instance.GameLoadedDelegate -= GameLoadedHandler;
		Singleton<SkillModel>.instance.skillStatusChangedDelegate -= ActiveSkillChangedHandler;
	}

	//Returns the critical amount if the money was critical
	double DropMoney(Vector3 spawnPosition, bool isCrit, float xVelocity = 0f, double overrideAmount = 0f, bool activeSkill = false)
	{
		// A positive overrideAmount replaces the model's critical amount, so skills can fix the
		// payout per bag.
		double critAmount = overrideAmount > 0 ? overrideAmount : Singleton<PlayerModel>.instance.GetCritialAmount();
		if (isCrit)
		{
			Singleton<PlayerModel>.instance.EarnTapMoney(critAmount);
			Singleton<AchievementModel>.instance.IncrementAccuCritical();
		}
		else
		{
			// Plain taps credit 0 here unless an override is given, yet the method returns
			// currentProfit for them, so the tap effect still shows the per-tap amount.
			Singleton<PlayerModel>.instance.EarnTapMoney(overrideAmount > 0 ? overrideAmount : 0);
		}

		// The model is credited before the pool is asked, so with an empty pool the money is still
		// earned but nothing is shown and moneyCount does not grow.
		DroppedMoneyScript money = queue.GetRecycled();
		if (money != null)
		{
			AudioController.instance.PlaySound(SoundEnum.MoneyTapSound);
			if (isCrit)
			{
				
				if (activeSkill)
				{
					money.SetCritical(critAmount);
				}
				else
				{
					money.SetTapCritical(critAmount);
				}

				// Critical bags ignore the incoming y and rest on top of the floor: the floor's
				// centre y, plus half its collider height, plus the bag's sphere radius.
				spawnPosition.y = floor.transform.position.y + floor.GetComponent<BoxCollider>().bounds.size.y / 2.0f + money.sphereCollider.radius;
				criticalMoneyQueue.Enqueue(money);
			}
			StartCoroutine(SpawnMoneyPosition(money, spawnPosition));
			moneyCount++;

			// Horizontal swipes faster than 20 units make plain money whoosh; a rightward swipe
			// mirrors it on x.
			if (Mathf.Abs(xVelocity) > 20 && !isCrit)
			{
				money.Whoosh();
				if(xVelocity > 0){
					money.transform.localScale = flippedScale;
				}else{
					money.transform.localScale = Vector3.one;
				}
			}
		
		}

		return isCrit ? critAmount : Singleton<PlayerModel>.instance.currentProfit;
	}

	/// <summary>
	/// Steps the depth by -0.01 and wraps it with the remainder by -0.2: 0, -0.01, … -0.19, and
	/// then about 0 again, so overlapping money cycles through twenty layers.
	/// </summary>
	float NextMoneyZ()
	{
		moneyZ = (moneyZ - 0.01f) % maxMoneyZ;
		return moneyZ;
	}

	void ClearTapsSinceLastCheckLoop()
	{
		// Called every tapCheckInterval by the InvokeRepeating set up in Awake.
		tapsSinceLastCheck = 0;
	}

	void TapButtonHandler(int touchIndex, TouchType type, Vector3 position)
	{
		//  Catch rapid taps here
		if (tapsSinceLastCheck >= tapsAllowedPerInterval)
		{
			// Over the limit, the tap is ignored entirely: no money, no effect and no tap
			// statistic.
			return;
		}
		else
		{
			tapsSinceLastCheck++;
		}

		Vector3 pos = position;
		pos.z = NextMoneyZ();

		//Make sure tap money doesn't spawn off screen
		if (pos.y <= maxMoneyZ)
		{
			// A tap at or below y = -0.2 gets a random height between 0.25 and 5.5 instead.
			pos.y = UnityEngine.Random.Range(0.25f, 5.5f);
		}
		// The swipe velocity of this touch decides, in DropMoney, whether the money whooshes and
		// which way it faces.
		float xVelocity = Singleton<TouchController>.instance.GetTouchVelocity(touchIndex).x;

		bool critical = Singleton<PlayerModel>.instance.IsTapMoneyCritical();
		double profit = DropMoney(pos, critical, xVelocity);

		// Critical taps draw from their own effect pool; if the pool is empty, the effect is
		// skipped.
		TapEffectScript tapEffect = critical ? criticalTapQueue.GetRecycled() : tapQueue.GetRecycled();


		//Display tap animation
		if (tapEffect != null)
		{
			tapEffect.transform.position = pos;
			tapEffect.SetCollectAmount(profit);
		}

		Singleton<AchievementModel>.instance.IncrementStatsTaps();


	}

	/// <summary>
	/// Waits one frame before positioning the pooled object. It then scatters the object up to 0.8
	/// units in x and y around the requested point and interrupts the idle animation.
	/// </summary>
	IEnumerator SpawnMoneyPosition(DroppedMoneyScript moneyScript, Vector3 position)
	{
		yield return null;
		float range = 0.8f;
		float randomX = Random.Range(-1f * range, range);
		float randomY = Random.Range(-1f * range, range);

		moneyScript.transform.position = position + new Vector3(randomX, randomY, 0);
		stateMachine.InterruptIdle();
	}

	//Plays the prestige animation once the current animation has finished
	public void DoPrestigeAnimation()
	{
		// Nothing plays here; StateFinishedHandler sees this state when the current animation ends
		// and queues the Prestige animation.
		state = PlayerState.Prestige;
	}

	public void PlayExpandWorldAnimation(WorldID newWorld)
	{
		newWorldOnFinish = newWorld;
		// When UnlockNewWorld finishes while the state is still NewWorld, StateFinishedHandler
		// sends GameController to newWorldOnFinish.
		stateMachine.SetNextState(PlayerAnimationStateMachine.States.UnlockNewWorld);
		state = PlayerState.NewWorld;
	}

	public void PlaySwitchWorldAnimation(WorldID newWorld)
	{
		newWorldOnFinish = newWorld;
		// The fade ends in GoToWorld; GameLoadedHandler then fades the blocker back out, because
		// the state is still NewWorld.
		StartCoroutine("FadeInThenSwitchWorlds",newWorld);
		state = PlayerState.NewWorld;
	}

	public void DoAutoTap(double amount, float duration)
	{
		StartCoroutine(AutoTapEnum(amount, duration));
	}

	IEnumerator AutoTapEnum(double amount, float duration)
	{
		const float spawnFrequency = 1f;
		// The duration is truncated to whole one-second rounds. For example, amount 2.5 and
		// duration 3.7 give 3 rounds of 3 drops each, since the int counter runs 0, 1, 2 while it
		// is below 2.5.
		int loops = (int)(duration);
		Vector3 spawnPosition = Vector3.zero;

		while (loops > 0)
		{
			int i = 0;
			while (i < amount)
			{
				spawnPosition.x = UnityEngine.Random.Range(-4f, 4f);
				spawnPosition.y = UnityEngine.Random.Range(3f, 6f);
				spawnPosition.z = NextMoneyZ();
				bool critical = Singleton<PlayerModel>.instance.IsTapMoneyCritical();
				double tapAmount = DropMoney(spawnPosition, critical);

				TapEffectScript tapEffect = critical ? criticalTapQueue.GetRecycled() : tapQueue.GetRecycled();

				//Display tap animation
				if (tapEffect != null)
				{
					tapEffect.transform.position = spawnPosition;
					tapEffect.SetCollectAmount(tapAmount);
				}
				
				i++;
			}

			yield return new WaitForSeconds(spawnFrequency);
			loops--;
		}
		yield return null;
	}

	public void DoMakeItRain(double amount, int bags)
	{
		StartCoroutine(MakeItRainEnum(amount, bags));
	}

	IEnumerator MakeItRainEnum(double amount, int bags)
	{
		const float timeBetweenDrops = 0.1f;
		int spawnBags = bags;
		Vector3 spawnPosition = Vector3.zero;
		while (spawnBags > 0)
		{
			spawnPosition.x = UnityEngine.Random.Range(-4f, 4f);
			spawnPosition.z = NextMoneyZ();
			// Every bag is critical with the fixed amount, so DropMoney sets it on the floor
			// whatever y holds; drops are 0.1 seconds apart, so 10 bags take about a second.
			DropMoney(spawnPosition, true, 0, amount,true);
			spawnBags--;
			yield return new WaitForSeconds(timeBetweenDrops);
		}
	}

	IEnumerator FadeInThenSwitchWorlds(WorldID newWorld)
	{
		// After half a second the blocker is shown, and the white sprite's alpha climbs from 0
		// toward 1 over 0.7 seconds before the world changes.
		yield return new WaitForSeconds(0.5f);

		prestigeBlocker.SetActive(true);

		const float fadeTime = 0.7f;
		float curFadeTime = fadeTime;
		Color curColor = Color.white;
		while(curFadeTime > 0)
		{
			curColor.a = 1f - (curFadeTime / fadeTime);
			if(curColor.a < 0)
			{
				curColor.a = 0;
			}
			whiteSprite.color = curColor;
			curFadeTime -= Time.deltaTime;
			yield return null;
		}

		Singleton<GameController>.instance.GoToWorld(newWorld);
	}


	IEnumerator FadeOutBlocker(float fadeTime)
	{
		yield return new WaitForSeconds(0.2f);

		prestigeBlocker.SetActive(true);

		float curFadeTime = fadeTime;
		Color curColor = Color.white;
		while(curFadeTime > 0)
		{
			// Mirror of the fade-in: alpha falls from 1 toward 0 over fadeTime, and then the
			// blocker is hidden.
			curColor.a = (curFadeTime / fadeTime);
			if(curColor.a < 0)
			{
				curColor.a = 0;
			}
			whiteSprite.color = curColor;
			curFadeTime -= Time.deltaTime;
			yield return null;
		}
		prestigeBlocker.SetActive(false);
	}



	void StateFinishedHandler(PlayerAnimationStateMachine.States finishedState)
	{
		// Checks run in priority order; a branch that returns stops every lower-priority choice
		// for this finished animation.
		if (state == PlayerState.Prestige)
		{
			stateMachine.SetNextState(PlayerAnimationStateMachine.States.Prestige);
			state = PlayerState.Normal;
			return;
		}
		if (finishedState == PlayerAnimationStateMachine.States.Prestige)
		{
			// The prestige animation has ended: the screen is held white while the reset coroutine
			// runs a two-second fade.
			prestigeBlocker.SetActive(true);
			whiteSprite.color = Color.white;
			StartCoroutine("ResetGameAndFadeWhiteBlocker", (float)2f);
		}
		if(finishedState == PlayerAnimationStateMachine.States.UnlockNewWorld && state == PlayerState.NewWorld)
		{
			prestigeBlocker.SetActive(true);
			whiteSprite.color = Color.white;
			Singleton<GameController>.instance.GoToWorld(newWorldOnFinish);
			// Cleared so that a later UnlockNewWorld finish does not reuse the world.
			newWorldOnFinish = WorldID.World1;
		}
		if (state == PlayerState.Burst)
		{
			stateMachine.SetNextState(PlayerAnimationStateMachine.States.BurstMoney);
			state = PlayerState.Normal;
			return;
		}
		// Finishing the grab, or landing while a bag was targeted, ends the bag run.
		if (finishedState == PlayerAnimationStateMachine.States.GrabBundle || (finishedState == PlayerAnimationStateMachine.States.Ground && currentCritBagPos != Vector3.zero))
		{
			state = PlayerState.Normal;
			currentCritBagPos = Vector3.zero;
		}

		if (state == PlayerState.CritBag)
		{
			// The finish that follows choosing a bag sends the player to the cached position
			// again, since the bag itself may already have been recycled.
			stateMachine.SetNextPosition(currentCritBagPos);
			if (!currentCritTapped)
			{
				stateMachine.SetCollectCriticalBundle();
			}
			currentCritTapped = false;
			state = PlayerState.Normal;
			currentCritBagPos = Vector3.zero;
			return;
		}

		//  Start grabbing critical bags here
		if (criticalMoneyQueue.Count > 0 && Random.value < 0.7f)
		{
			// While any bags are queued, one is chased on about 70 percent of finishes; stale
			// entries are dropped until a live bag turns up or the queue runs out.
			DroppedMoneyScript money = null;
			while (money == null && criticalMoneyQueue.Count > 0)
			{
				money = criticalMoneyQueue.Dequeue();
				if (money.state == DroppedMoneyScript.State.Spawned || money.state == DroppedMoneyScript.State.Collected)
				{
					money = null;
				}
			}

			//  Verify our money is still alive
			if (money != null)
			{
				//Cache off the position of the bag, because the bag might be recycled while being collected. 
				//The bag will be recycled when the player picks it up, or the position changes before moving to the bag. 
				stateMachine.SetNextPosition(money.transform.position);
				currentCritTapped = money.state == DroppedMoneyScript.State.SpawnedCriticalTap;
				if (!currentCritTapped)
				{
					stateMachine.SetCollectCriticalBundle();
				}
				currentCritBagPos = money.transform.position;
				state = PlayerState.CritBag;
				return;
			}
		}

		// Reaching Idle with a target means the player is standing at it, so that money is
		// collected here.
		if (currentMoney != null && finishedState == PlayerAnimationStateMachine.States.Idle)
		{
			currentMoney.Collect();
			currentMoney = null;
		}

		if (moneyCount > 0)
		{
			//fetch the next piece of money
			if (currentMoney == null || currentMoney.state == DroppedMoneyScript.State.Spawned || currentMoney.state == DroppedMoneyScript.State.Collected)
			{
				// A new target is drawn only when there is none, or when the old one is collected
				// or still spawning.
				currentMoney = queue.GetRandomSpawned();

			}
			if (currentMoney != null) stateMachine.SetNextPosition(currentMoney.transform.position);
		}
	}

	IEnumerator ResetGameAndFadeWhiteBlocker(float fadeTime)
	{
		
		// The country model is told first; after a half-second hold, the white screen clears over
		// fadeTime, which StateFinishedHandler passes as 2 seconds.
		CountryModel.instance.PrestigeAnimationFinishedHandler();
		yield return new WaitForSeconds(0.5f);
		float curFadeTime = fadeTime;
		Color curColor = Color.white;
		while (curFadeTime > 0)
		{
			curColor.a = curFadeTime / fadeTime;
			if (curColor.a < 0)
			{
				curColor.a = 0;
			}
			whiteSprite.color = curColor;
			curFadeTime -= Time.deltaTime;
			yield return null;
		}

		prestigeBlocker.SetActive(false);
	}
	
	void CollectMoneyHandler(Vector3 atPosition)
	{
		//Spherecast to find any recyclables
		RaycastHit[] sphereCastHits = Physics.SphereCastAll(atPosition, .6f, Vector3.forward, Mathf.Infinity, 512);

		int i = 0;

		var enumerator = sphereCastHits.GetEnumerator();
		while (enumerator.MoveNext())
		{
            // Each hit collider is expected to carry a DroppedMoneyScript; if the collected money
            // was the walking target, the target is cleared.
            DroppedMoneyScript money = ((RaycastHit)enumerator.Current).collider.GetComponent<DroppedMoneyScript>();
			money.Collect();

			if (money == currentMoney)
			{
				currentMoney = null;
			}
			i++;
		}

		ParticleSystemRecyclable slam = null;
		// The hit count picks the slam size: 8 or more hits is large, 4 to 7 is medium, and 3 or
		// fewer, including none, is small. For example, 5 hits give medium.
		if(i > 7)
		{
			slam = largeCollectQueue.GetRecycled();
		}
		else if(i > 3)
		{
			slam = mediumCollectQueue.GetRecycled();
		}
		else
		{
			slam = smallCollectQueue.GetRecycled();
		}

		if(slam != null)
		{
			atPosition.z = 0f;
			slam.transform.position = atPosition;
		}


		stateMachine.SetCollectedMoney(i);
	}

	void MoneyRecycledHandler(DroppedMoneyScript money)
	{
		// Balances the increment in DropMoney.
		moneyCount--;
	}

	void ResetGameHandler()
	{
		Singleton<MoneyStateController>.instance.ChangeColor(MoneyColor.Normal);
		queue.RecycleAll(true);
	}

	void GameLoadedHandler(bool newGame, bool newWorld)
	{
		// Every load, world switches included, replays the stage entry animation.
		stateMachine.SetNextState(PlayerAnimationStateMachine.States.EnterStage);
		stateMachine.Interrupt();
		if(state == PlayerState.NewWorld)
		{
			// Completes a world change that was started earlier by fading the white blocker away
			// over 0.7 seconds.
			StartCoroutine("FadeOutBlocker", (float)0.7f);
			state = PlayerState.Normal;
		}
	}
    
	void ActiveSkillChangedHandler(SkillID skill, SkillStatus status)
	{
		if(skill == SkillID.BurstCash || skill == SkillID.BurstCashFairy)
		{
			if(status == SkillStatus.Active)
			{
				// Either burst cash skill turning active sets Burst and interrupts the animation;
				// StateFinishedHandler then queues BurstMoney and returns to Normal.
				state = PlayerState.Burst;
				stateMachine.Interrupt();
			}
		}
	}

}
