/*
 * Hint data that adds the invocation data of one ability.
 */
using Netrunner.Engine;

namespace Netrunner.Ai
{
	public interface IAbilityHintData : ICardStrategyHintData
	{
		AbilityInvocationData AbilityInvocationData { get; }
	}
}
