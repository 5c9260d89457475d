/// <summary>
/// Enumerations for cards: the zone holding one, how it moved, its rez or face state, counter and
/// damage kinds, non-card locations, trash and ice cleanup reasons, and deck legality results.
/// </summary>
public enum CardInstanceZoneType
{
	None,
	CorpId,
	HQ,
	RnD,
	Archives,
	CorpInstalled,
	RunnerId,
	Grip,
	Stack,
	Heap,
	Rig,
	EventOpPlayZone,
	CorpScorePile,
	RunnerScorePile,
	CorpExile,
	RunnerExile,
	HostedConditionCounter,
	ColdStorage,
	SetAside,
	NonInstalledHosted
}

public enum CardMoveType
{
	None,
	Install,
	Play,
	Steal,
	Trash,
	Draw,
	Score,
	Forfeit,
	Move
}

public enum CardState
{
	None,
	Unrezzed,
	Rezzed,
	FaceDown,
	FaceUp
}

public enum CounterType
{
	None,
	Virus,
	Power,
	Agenda,
	Advancement,
	BadPublicity
}

/// <summary>
/// There is no None value, so Net is 0 and is what an unset field holds.
/// </summary>
public enum DamageType
{
	Net,
	Meat,
	Core
}

public enum NonCardObject
{
	None,
	RnD,
	Archives,
	EmptyRemote,
	Stack,
	Heap
}

public enum TrashReason
{
	None,
	CorpInstall,
	RunnerInstall,
	Damage,
	Cost,
	Access,
	IllegalHost,
	EventOrOpFinished,
	CorpTrashesResource,
	UniquenessViolation,
	CurrentExpired,
	LockdownExpired,
	SingleConsoleRestriction
}

public enum IceCleanupReason
{
	Uninstalled,
	Moved,
	SwappedOut,
	Derezzed
}

/// <summary>
/// IdentityMissing is 0 and so the default, and three separate values, LegalDeck, RotationLegalDeck
/// and MostWantedListLegalDeck, each describe a legal deck.
/// </summary>
public enum DeckLegalityResult
{
	IdentityMissing,
	IllegalDeck,
	DeckUnderMinimumSize,
	CorpCardInRunnerDeck,
	RunnerCardInCorpDeck,
	OutOfFactionAgenda,
	TooManyIdentities,
	TooManyCopiesOfACard,
	OverInfluenceLimit,
	InsufficientAgendas,
	LegalDeck,
	RotationLegalDeck,
	MostWantedListLegalDeck,
	DeckValidationCalledOnNonPlayer
}
