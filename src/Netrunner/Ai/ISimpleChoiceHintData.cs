/*
 * Hint data for a choice among options, each an integer paired with text.
 */
using System.Collections.Generic;
using Netrunner.Engine;

namespace Netrunner.Ai
{
	public interface ISimpleChoiceHintData : ICardStrategyHintData
	{
		List<(int, string)> SimpleOptions { get; }
	}
}
