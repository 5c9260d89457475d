/// <summary>
/// Enumerations for the state of a match: its overall phase, the step within a Corp or Runner turn,
/// who holds priority, which side something belongs to, the kind of action a player takes, and why
/// input is awaited. Integer values follow declaration order, so reordering any of these changes
/// stored values.
/// </summary>
public enum MatchState
{
	None,
	Waiting,
	StartOfTheGame,
	Mulligan,
	NEW_CorpMulligan,
	NEW_RunnerMulligan,
	BeforeFirstCorpTurn,
	InProgress,
	Ended
}

/// <summary>
/// All Corp steps are declared before all Runner steps, and each side's block opens with an
/// Initialize value and closes with its end-of-turn value.
/// </summary>
public enum TurnState
{
	None,
	CorpTurnInitialize,
	CorpPreTurnBeginsWindow,
	CorpTurnBeginsCheckpoint,
	CorpDrawCheckpoint,
	CorpActionPhaseTimingWindow,
	CorpAction,
	CorpEndActionPhaseCheckpoint,
	CorpDiscardAndCheckpoint,
	CorpPreEndOfTurnWindow,
	CorpEndOfTurnCheckpoint,
	RunnerTurnInitialize,
	RunnerPreTurnBeginsWindow,
	RunnerTurnBegins,
	RunnerActionPhaseTimingWindow,
	RunnerAction,
	RunnerEndActionPhaseCheckpoint,
	RunnerDiscard,
	RunnerPreEndOfTurnWindow,
	RunnerEndOfTurn
}

public enum PriorityState
{
	None,
	ActiveOpen,
	InactiveOpen,
	ActiveClosed,
	InactiveClosed
}

public enum PlayerSide
{
	None,
	Corporation,
	Runner,
	Both
}

public enum PlayerActionType
{
	None,
	ClickToDraw,
	ClickForCredit,
	PlayEventOrOp,
	Advance,
	Purge,
	TagTrash,
	InstallRunner,
	InstallCorp,
	Run,
	ShakeTag,
	PassPriority,
	PassPrevention,
	Activate,
	Rez,
	Score,
	BasicAccessTrash,
	StealAccessedCard,
	ReturnAccessedCard,
	SelectTrigger,
	Wish,
	AutoPump,
	AutoBreak,
	AutoPumpAndBreak
}

/// <summary>
/// There is no None here, so Mulligan is 0 and is what an unset field holds.
/// </summary>
public enum WaitReason
{
	Mulligan,
	Psi,
	Trace,
	EffectChoice,
	PreventionWindow,
	TimingWindow,
	ReactionWindow,
	NestedCostDecision,
	PayNestedCost,
	PickTargets,
	JackOut,
	ChooseAccess,
	AccessAction,
	Click,
	Discard,
	InstallTrash,
	PayCosts,
	RTA_OLD,
	RTA_NEW,
	Search
}
