/*
 * A plain data holder with integer counters and a list of MCSTNode that callers fill in; only
 * CardsRezzedThisTurn is taken from the game state at construction.
 */
using System.Collections.Generic;
using Netrunner.Engine;

namespace Netrunner.Ai
{

    public class RunPath
    {
        public int CardsRezzedThisTurn;
        public int ModificationToCorpCredits;
        public int ModificationToRunnerCredits;
        public int RequiredStartingTrashBudget;
        public int RequiredStartingGripCount;
        public List<MCSTNode> MCSTNodes;

        public int Damage;
        public int RunnerClickChange;
        public int RunnerCreditChange;
        public int TagChange;

        public RunPath(CGameState gameState)
        {
            // Counts the RezRecord entries in the game state's turn history; the node list starts
            // empty and the counters start at zero.
            CardsRezzedThisTurn = gameState.TurnHistory.CountWhere<RezRecord>();
            MCSTNodes = new List<MCSTNode>();
            Damage = 0;
            RunnerClickChange = 0;
            RunnerCreditChange = 0;
            TagChange = 0;
        }
    }
}
