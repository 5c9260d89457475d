/// <summary>
/// How a match ended, and the mode in which the program starts, from in-process hosting to AI-only
/// matches.
/// </summary>
public enum MatchEndReason
{
	None,
	Draw,
	Concede,
	CorpWinViaFlatline,
	CorpWinViaAgendaPoints,
	CorpWinViaCardEffect,
	RunnerWinViaDeck,
	RunnerWinViaAgendaPoints,
	RunnerWinViaCardEffect
}

public enum StartupMode
{
	None,
	HostServerInProcess,
	HostServerWithCorpAI,
	HostServerWithRunnerAI,
	ConnectToLocalServer,
	ConnectToConfiguredServer,
	HeadToHeadAis,
	ObserverOnlyAis
}
