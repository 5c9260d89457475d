/// <summary>
/// Enumerations for card effects: the game events an effect can react to, whether a trigger fires
/// once or repeatedly, how long a rule lasts, the steps an automatic trigger may take, the stages
/// of paying for and resolving an action, and the kind of spending taking place. None is 0 where
/// present, so it is what an unset field holds.
/// </summary>
public enum EventTrigger
{
	None,
	OnShuffle,
	OnStartTheGame,
	OnBeforeFirstCorpTurn,
	OnCorpTurnBegin,
	OnRunnerTurnBegin,
	OnCorpTurnEnd,
	OnRunnerTurnEnd,
	OnCorpActionPhaseEnd,
	OnRunnerActionPhaseEnd,
	OnPlay,
	OnOtherPlayed,
	OnInstall,
	OnOtherInstalled,
	OnOtherCorpCardInstalled,
	OnServerCreated,
	OnScore,
	OnOtherScored,
	OnRunBegin,
	OnStolen,
	OnOtherStolen,
	/// <summary>
	/// A plain event and its OnOther form are separate values, so a check for OnRez does not match
	/// OnOtherRezzed.
	/// </summary>
	OnRez,
	OnOtherRezzed,
	OnDerez,
	OnOtherDerezzed,
	OnApproached,
	OnOtherApproached,
	OnEncounter,
	OnOtherEncountered,
	OnEncounterEnd,
	OnOtherEncounterEnded,
	OnIcePassed,
	OnAllIcePassed,
	OnServerApproached,
	OnAccessed,
	OnOtherAccessed,
	OnTrashed,
	OnOtherTrashed,
	OnGroupTrashed,
	OnSuccessfulRun,
	OnOptionalAccessReplacement,
	OnRunEnded,
	OnSuccessfulRunEnded,
	OnTrace,
	OnTraceSuccessful,
	OnTagsGained,
	OnTagsRemoved,
	OnPsiRevealed,
	OnDamage,
	OnExposed,
	OnAdvancingCard,
	OnAdvancementPlaced,
	OnBadPublicity,
	OnPurgeVirus,
	OnUnsuccessfulRunEnded,
	OnClickSpent,
	OnBreach,
	OnBreachEnd,
	OnSubroutineBroken,
	OnTraceResult,
	OnCardsRevealed,
	OnCardsDrawn,
	OnCardUninstalled,
	OnSubroutineResolved,
	OnCreditsSpent,
	OnCreditsSpentFromCard,
	OnAbilityUsed,
	OnIceBypassed,
	OnActionFinished,
	OnCreditsGained,
	OnCreditsLost,
	OnOtherForfeited,
	OnForfeit
}

public enum TriggerPersistence
{
	FireOnce,
	FireMultipleTimes
}

public enum RulesScope
{
	None,
	Encounter,
	Breach,
	Run,
	Turn,
	NextCorpTurn,
	NextRunnerTurn,
	Intrinsic
}

public enum AutoTriggerStep
{
	None,
	Information,
	LoseCredits,
	GainCredits,
	AccumulateCreditsAndCounters,
	NeedCredits,
	SpendExternalCounters,
	RemoveCounters,
	TakeTags,
	RemoveTags,
	Noninteractive
}

/// <summary>
/// The integer values follow declaration order, from AwaitingTrash through EventOrOpCheckpoint, so
/// a change of order changes any comparison that relies on them.
/// </summary>
public enum ActionProcedureState
{
	None,
	AwaitingTrash,
	AwaitingCosts,
	CostsPaidCheckpoint,
	Resolving,
	EventOrOpCheckpoint
}

public enum SpendingType
{
	None,
	Play,
	Install,
	Advance,
	Run,
	Jackout,
	Rez,
	Use,
	Access,
	Steal,
	Score,
	TrashCorp,
	TrashRunner,
	Trace,
	RemoveTag,
	Psi
}
