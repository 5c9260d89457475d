/*
 * Hint data naming a single server.
 */
using Netrunner.Engine;

namespace Netrunner.Ai
{
	public interface IServerHintData : ICardStrategyHintData
	{
		Server Server { get; }
	}
}
