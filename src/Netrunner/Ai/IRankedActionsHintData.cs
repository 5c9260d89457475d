/*
 * Hint data for ranked actions, given three ways: as model-action pairs, as actions alone, and as
 * models alone.
 */
using System.Collections.Generic;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
	public interface IRankedActionsHintData : ICardStrategyHintData
	{
		List<(AvailableActionModel, AvailableAction)> RankedActionTuples { get; }
		List<AvailableAction> RankedActions { get; }
		List<AvailableActionModel> RankedActionModels { get; }
	}
}
