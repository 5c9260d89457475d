/*
 * Steps of a run, each named as phase then step; RunnerEncountersIce, declared last, is the only
 * value outside that pattern.
 */
using Netrunner.Ai;

public enum RunState
{
	None,
	Initiation_Announce,
	ApproachIce_Trigger_ApproachIce,
	ApproachIce_Window_RezIce,
	Movement_Trigger_PassIce,
	Movement_PaidAbility1,
	Movement_JackOut,
	Movement_MoveToNextPosition,
	Movement_PaidAbility2,
	Movement_Trigger_ApproachServer,
	Success_DeclareSuccessfulRun,
	Success_Breach,
	Success_BreachReplacement,
	RunEnds_CloseWindows,
	RunEnds_LoseUnspentBadPubCredits,
	RunEnds_UnsuccessfulIfNecessary,
	RunEnds_Complete,
	RunnerEncountersIce
}
