/*
 * Hint data tied to one card instance, exposed as ThisCard.
 */
using Netrunner.Engine;

namespace Netrunner.Ai
{
	public interface ICardSpecificHintData : ICardStrategyHintData
	{
		CardInstance ThisCard { get; }
	}
}
