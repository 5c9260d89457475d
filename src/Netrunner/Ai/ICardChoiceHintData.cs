/*
 * Hint data listing the card instances a choice is made among.
 */
using System.Collections.Generic;
using Netrunner.Engine;

namespace Netrunner.Ai
{
	public interface ICardChoiceHintData : ICardStrategyHintData
	{
		List<CardInstance> CardInstances { get; }
	}
}
