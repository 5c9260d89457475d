/*
 * Hint data for one available action, also given paired with its model.
 */
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
	public interface IAvailableActionHintData : ICardStrategyHintData
	{
		(AvailableActionModel, AvailableAction) AvailableActionTuple { get; }
		AvailableAction AvailableAction { get; }
	}
}
