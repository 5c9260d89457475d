/// <summary>
/// Enumerations for the stages of a breach, an ice encounter, a single access, and psi and trace
/// contests, plus the access action and the next access source.
/// </summary>
public enum BreachState
{
	None,
	ChooseCard,
	WhenBreachCheckpoint,
	AccessingSingleCard
}

public enum EncounterState
{
	None,
	EncounterIceTrigger,
	EncounteredIcePaidAbility,
	ResolveUnbrokenSubroutines
}

public enum IndividualAccessState
{
	None,
	WhenAccessIndividualCheckpoint,
	ChooseAction,
	ChooseActionCheckpoint
}

public enum AccessAction
{
	Steal,
	Trash,
	Return
}

public enum NextAccessChoiceType
{
	NextHQ,
	NextRnD,
	KnownCard
}

public enum PsiState
{
	None,
	CorpDeclare,
	RunnerDeclare,
	CorpPay,
	RunnerPay,
	Success,
	Fail
}

/// <summary>
/// Unlike PsiState, the Corp's pay step comes before the Runner's declare.
/// </summary>
public enum TraceState
{
	None,
	CorpDeclare,
	CorpPay,
	RunnerDeclare,
	RunnerPay,
	Success,
	Fail
}
