// Stand-in for the game's rules engine and server: what happened in one turn (the plain game, no card abilities).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    /// <summary>
    /// The records of one turn, oldest first.
    /// </summary>
    public class History
    {
        private readonly List<HistoricalRecord> mRecords = new List<HistoricalRecord>();

        internal void Add(HistoricalRecord record)
        {
            mRecords.Add(record);
        }

        public List<T> OfType<T>() where T : HistoricalRecord
        {
            return mRecords.OfType<T>().ToList();
        }

        public int CountWhere<T>() where T : HistoricalRecord
        {
            return mRecords.OfType<T>().Count();
        }

        public T LastOfTypeOrNull<T>() where T : HistoricalRecord
        {
            return mRecords.OfType<T>().LastOrDefault();
        }

        public bool Any<T>(Func<T, bool> predicate) where T : HistoricalRecord
        {
            return mRecords.OfType<T>().Any(predicate);
        }

        public bool None<T>(Func<T, bool> predicate) where T : HistoricalRecord
        {
            return !Any(predicate);
        }

        public bool SuccessfulRun()
        {
            return mRecords.OfType<RunStartRecord>().Any(r => r.Successful);
        }

        public RunStartRecord GetMostRecentRunStart()
        {
            return LastOfTypeOrNull<RunStartRecord>();
        }
    }

    public class HistoricalRecord
    {
    }

    public class RezRecord : HistoricalRecord
    {
        public CardInstance Card;
    }

    public class DamageRecord : HistoricalRecord
    {
        public DamageType Type;
        public int AmountSuccessful;
        public List<CardInstance> CardsTrashed = new List<CardInstance>();
    }

    public class AbilityUsedRecord : HistoricalRecord
    {
        public CardInstance Card;
        public Ability AbilityUsed;
    }

    public class TrashRecord : HistoricalRecord
    {
        public CardInstance TrashedCard;
        public TrashReason Reason;
    }

    public class IceEncounteredRecord : HistoricalRecord
    {
        public CardInstance Ice;
    }

    public class RunStartRecord : HistoricalRecord
    {
        public Server InitialTarget;
        /// <summary>
        /// Set when this run reaches its breach.
        /// </summary>
        public bool Successful;
    }
}
