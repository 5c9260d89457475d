/*
 * Enumerations for a run: the jack-out choice, its success state, and its phase.
 */
using Netrunner.Ai;

public enum JackOutDecision
{
	None,
	JackOut,
	Continue
}

public enum RunSuccessState
{
	Undetermined,
	Unsuccessful,
	Successful        
}

public enum RunPhase
{
	None,
	Initiation,
	ApproachIce,
	EncounterIce,
	Movement,
	Success,
	RunEnds
}
