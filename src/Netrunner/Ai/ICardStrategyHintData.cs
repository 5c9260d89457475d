/*
 * Base hint data, the game state plus a list of purposes, extended by the other hint interfaces.
 */
using Netrunner.Engine;
using System.Collections.Generic;

namespace Netrunner.Ai
{
	public interface ICardStrategyHintData
	{
		CGameState GameState { get; }
		List<CardStrategyHints.For> ForPurposes { get; }
	}
}
