using System.Collections.Generic;
using Netrunner.Engine;

namespace Netrunner.Ai
{
    /// <summary>
    /// What the game's history says about each server so far: how often the runner got at the
    /// ice protecting it and how often runs aimed at it succeeded. Servers are keyed by instance
    /// id, since the records come from earlier sessions' copies of the game.
    /// </summary>
    public class StrategyStateCache
    {
        private readonly Dictionary<int, int> mIcePassedByServerId = new Dictionary<int, int>();
        private readonly Dictionary<int, int> mSuccessfulRunsByInitialServerId = new Dictionary<int, int>();

        /// <summary>
        /// The number of turns taken in so far; the strategies add turns while the game's turn
        /// number is ahead of it.
        /// </summary>
        public int Turns { get; private set; }

        /// <summary>
        /// Takes in one finished turn's records; turns are added oldest first.
        /// </summary>
        public void AddTurn(History turnHistory)
        {
            foreach (IceEncounteredRecord record in turnHistory.OfType<IceEncounteredRecord>())
            {
                if (record.Ice?.Server != null)
                {
                    Increment(mIcePassedByServerId, record.Ice.Server.InstanceID);
                }
            }
            foreach (RunStartRecord record in turnHistory.OfType<RunStartRecord>())
            {
                if (record.Successful && record.InitialTarget != null)
                {
                    Increment(mSuccessfulRunsByInitialServerId, record.InitialTarget.InstanceID);
                }
            }
            Turns++;
        }

        public double GetCountIcePassedProtectingServer(Server server)
        {
            return mIcePassedByServerId.GetValueOrDefault(server.InstanceID);
        }

        public double GetSuccessfulRunsWithInitialServer(Server server)
        {
            return mSuccessfulRunsByInitialServerId.GetValueOrDefault(server.InstanceID);
        }

        private static void Increment(Dictionary<int, int> counts, int serverId)
        {
            counts[serverId] = counts.GetValueOrDefault(serverId) + 1;
        }
    }
}
