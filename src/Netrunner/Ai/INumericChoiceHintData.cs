/*
 * Hint data for choosing a number between a minimum and a maximum.
 */
using Netrunner.Engine;

namespace Netrunner.Ai
{
	public interface INumericChoiceHintData : ICardStrategyHintData
	{
		int Minimum { get; }
		int Maximum { get; }
		int MaxRunnerLinkIfTracing { get; }
	}
}
