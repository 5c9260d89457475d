/*
 * Hint data listing the servers a choice is made among.
 */
using System.Collections.Generic;
using Netrunner.Engine;

namespace Netrunner.Ai
{
	public interface IServerChoiceHintData : ICardStrategyHintData
	{
		List<Server> Servers { get; }
	}
}
