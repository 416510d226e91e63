/// <summary>
/// Clip names of the player animation, played by PlayerAnimationStateMachine.
/// </summary>
public enum PlayerAnimations {
	Idle,
	Walk,
	Run,
	Collect,
	GrabBundle,
	Ground,
	BurstMoney,
	Prestige,
	UnlockNewWorld,
	EnterStage
}
