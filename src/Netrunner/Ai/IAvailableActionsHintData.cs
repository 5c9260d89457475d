/*
 * Hint data for a set of available actions, given three ways: as model-action pairs, as actions
 * alone, and as models alone.
 */
using System.Collections.Generic;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
	public interface IAvailableActionsHintData : ICardStrategyHintData
	{
		List<(AvailableActionModel, AvailableAction)> AvailableActionTuples { get; }
		List<AvailableAction> AvailableActions { get; }
		List<AvailableActionModel> AvailableActionModels { get; }
	}
}
