using UnityEngine;
using System;

/// <summary>
/// Drives the player's sprite: each state plays the PlayerAnimations clip of its name. When a state
/// ends (its clip ends; Walk and Run end on reaching the target; Interrupt ends any state at once)
/// OnStateFinished reports it, and then the next state is picked, in this order: a state set with
/// SetNextState; the rest of a move (after walking or running there, the Ground landing, or
/// GrabBundle when SetCollectCriticalBundle came with the position; after the landing, Collect if
/// it collected money); a move to the position set with SetNextPosition; else Idle again.
/// </summary>
public class PlayerAnimationStateMachine : MonoBehaviour
{
	public enum States
	{
		Idle,
		Walk,
		Run,
		Collect,
		GrabBundle,
		Ground,
		BurstMoney,
		Prestige,
		UnlockNewWorld,
		EnterStage,
	}

	/// <summary>
	/// The event the landing clips (Ground, GrabBundle) carry on the frame the player hits the
	/// ground; OnCollectMoney is raised there, at the target.
	/// </summary>
	private const string SLAM_EVENT = "Slam";

	public PlayerLWFSprite playerSprite;
	public float walkSpeed = 3f;
	public float runSpeed = 8f;
	/// <summary>
	/// Targets farther away than this are run to, nearer ones walked to.
	/// </summary>
	public float runDistance = 3f;

	public Action<States> OnStateFinished;
	public Action<Vector3> OnCollectMoney;

	private States currentState = States.Idle;
	private bool hasStarted;

	private bool hasNextState;
	private States nextState;

	private bool hasNextPosition;
	private Vector3 nextPosition;
	private bool nextCollectCriticalBundle;

	private Vector3 targetPosition;
	private bool collectCriticalBundle;
	private int collectedMoney;
	private bool isFinishing;

	void Awake()
	{
		playerSprite.animationCompleteDelegate += AnimationCompleteHandler;
		playerSprite.animationEventDelegate += AnimationEventHandler;
	}

	void Start()
	{
		// The game loading may already have started a state through Interrupt.
		if (!hasStarted)
		{
			PlayState(States.Idle);
		}
	}

	void OnDestroy()
	{
		playerSprite.animationCompleteDelegate -= AnimationCompleteHandler;
		playerSprite.animationEventDelegate -= AnimationEventHandler;
	}

	/// <summary>
	/// Only the x position moves; the player stays on the ground.
	/// </summary>
	void Update()
	{
		if (currentState == States.Walk || currentState == States.Run)
		{
			float speed = currentState == States.Run ? runSpeed : walkSpeed;
			Vector3 position = transform.position;
			position.x = Mathf.MoveTowards(position.x, targetPosition.x, speed * Time.deltaTime);
			transform.position = position;
			if (position.x == targetPosition.x)
			{
				FinishState();
			}
		}
	}

	public void SetNextState(States iState)
	{
		nextState = iState;
		hasNextState = true;
	}

	/// <summary>
	/// Replaces any position set before that has not been moved to yet.
	/// </summary>
	public void SetNextPosition(Vector3 iPosition)
	{
		nextPosition = iPosition;
		hasNextPosition = true;
		nextCollectCriticalBundle = false;
	}

	/// <summary>
	/// The move to the position set last ends with GrabBundle instead of the Ground landing.
	/// </summary>
	public void SetCollectCriticalBundle()
	{
		nextCollectCriticalBundle = true;
	}

	/// <summary>
	/// How many pieces the current landing collected.
	/// </summary>
	public void SetCollectedMoney(int iCount)
	{
		collectedMoney = iCount;
	}

	public void Interrupt()
	{
		FinishState();
	}

	/// <summary>
	/// Interrupts only an idling player, so a new drop is gone after without waiting.
	/// </summary>
	public void InterruptIdle()
	{
		if (currentState == States.Idle)
		{
			Interrupt();
		}
	}

	private void FinishState()
	{
		// A listener that interrupts again (the game reloading at the end of a prestige or world
		// unlock) only leaves its next state: this state is already finishing.
		if (isFinishing)
		{
			return;
		}
		isFinishing = true;
		States finishedState = currentState;
		if (OnStateFinished != null)
		{
			OnStateFinished(finishedState);
		}
		isFinishing = false;
		PlayState(GetNextState(finishedState));
	}

	private States GetNextState(States finishedState)
	{
		if (hasNextState)
		{
			hasNextState = false;
			return nextState;
		}
		if (finishedState == States.Walk || finishedState == States.Run)
		{
			return collectCriticalBundle ? States.GrabBundle : States.Ground;
		}
		if ((finishedState == States.Ground || finishedState == States.GrabBundle) && collectedMoney > 0)
		{
			return States.Collect;
		}
		if (hasNextPosition)
		{
			hasNextPosition = false;
			targetPosition = nextPosition;
			collectCriticalBundle = nextCollectCriticalBundle;
			return Mathf.Abs(targetPosition.x - transform.position.x) > runDistance ? States.Run : States.Walk;
		}
		return States.Idle;
	}

	private void PlayState(States state)
	{
		hasStarted = true;
		currentState = state;
		if (state == States.Ground || state == States.GrabBundle)
		{
			collectedMoney = 0;
		}
		// The moves loop until the target is reached; every other clip plays once and ends its state.
		LWFAnimationClipType clipType = (state == States.Walk || state == States.Run) ? LWFAnimationClipType.Loop : LWFAnimationClipType.PlayOnce;
		playerSprite.PlayAnimation(state.ToString(), clipType);
	}

	private void AnimationCompleteHandler(string animation)
	{
		if (animation == currentState.ToString())
		{
			FinishState();
		}
	}

	private void AnimationEventHandler(string eventID)
	{
		if (eventID == SLAM_EVENT && (currentState == States.Ground || currentState == States.GrabBundle) && OnCollectMoney != null)
		{
			OnCollectMoney(targetPosition);
		}
	}
}
