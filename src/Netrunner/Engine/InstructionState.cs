using Netrunner.Ai;
using Netrunner.Protocol;

namespace Netrunner.Engine
{
	/// <summary>
	/// Stages of an instruction, declared from Dormant through Resolved.
	/// </summary>
	public enum InstructionState
	{
		Dormant,
		AwaitingTargets,
		AwaitingChoices,
		Imminent,
		AwaitingCheckpoint,
		Checkpoint,
		Resolved
	}
}
