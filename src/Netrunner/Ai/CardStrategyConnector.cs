/*
 * Holds, for each strategy hint key, one registered corp strategy and one registered runner
 * strategy, plus an in-use flag for each side, in static dictionaries shared by all callers. Setup
 * registers a strategy under a key once per side. BeginUsingCorp or BeginUsingRunner then hands
 * the strategy out and blocks new MonteCarloSearchTree trees for that key. The matching End call
 * clears the flag and allows new trees again once the other side is no longer in use.
 */
using System;
using System.Collections.Generic;
using Netrunner.Engine;

namespace Netrunner.Ai
{
    public class CardStrategyConnector
    {
        /// <summary>
        /// Registrations and in-use flags share the same hint key; a key registered for one side
        /// only has no entries for the other side.
        /// </summary>
        private static readonly Dictionary<CardStrategyHints, CorpStrategy> mCorpStrategy = new Dictionary<CardStrategyHints, CorpStrategy>();
        private static readonly Dictionary<CardStrategyHints, bool> mUsingCorp = new Dictionary<CardStrategyHints, bool>();
        private static readonly Dictionary<CardStrategyHints, RunnerStrategy> mRunnerStrategy = new Dictionary<CardStrategyHints, RunnerStrategy>();
        private static readonly Dictionary<CardStrategyHints, bool> mUsingRunner = new Dictionary<CardStrategyHints, bool>();

        public static void Setup(CardStrategyHints csh, IStrategy strategy)
        {
            // The strategy is checked against both types in turn, so registering one side leaves
            // the other side's registration untouched; a second registration for the same side and
            // key throws.
            if (strategy is CorpStrategy corpStrategy)
            {
                if (mCorpStrategy.ContainsKey(csh))
                {
                    throw new Exception("Corp connector is already set");
                }
                mCorpStrategy[csh] = corpStrategy;
                mUsingCorp[csh] = false;
            }

            if (strategy is RunnerStrategy runnerStrategy)
            {
                if (mRunnerStrategy.ContainsKey(csh))
                {
                    throw new Exception("Runner connector is already set");
                }
                mRunnerStrategy[csh] = runnerStrategy;
                mUsingRunner[csh] = false;
            }
        }

        public static CorpStrategy BeginUsingCorp(CardStrategyHints csh)
        {
            // A key never passed to Setup for this side has no flag, so the dictionary lookup
            // throws.
            if (mUsingCorp[csh])
            {
                throw new Exception("Already using Corp connector, call EndUsingCorp first");
            }
            // New search trees are blocked for this key while the strategy is in use and allowed
            // again once neither side uses it, so Begin and End must be paired.
            MonteCarloSearchTree.PreventNewTrees(csh);
            mUsingCorp[csh] = true;
            return mCorpStrategy[csh];
        }

        public static void EndUsingCorp(CardStrategyHints csh)
        {
            if (!mUsingCorp[csh])
            {
                throw new Exception("Not using Corp connector, call BeginUsingCorp first");
            }
            // GetValueOrDefault treats a key with no runner registration as not in use, so new
            // trees are allowed again.
            if (!mUsingRunner.GetValueOrDefault(csh))
            {
                MonteCarloSearchTree.AllowNewTrees(csh);
            }
            mUsingCorp[csh] = false;
        }

        public static RunnerStrategy BeginUsingRunner(CardStrategyHints csh)
        {
            if (mUsingRunner[csh])
            {
                throw new Exception("Already using Runner connector, call EndUsingRunner first");
            }
            // Shares the key with the corp side, so ending one side allows new trees again only
            // when the other is not in use.
            MonteCarloSearchTree.PreventNewTrees(csh);
            mUsingRunner[csh] = true;
            return mRunnerStrategy[csh];
        }

        public static void EndUsingRunner(CardStrategyHints csh)
        {
            if (!mUsingRunner[csh])
            {
                throw new Exception("Not using Runner connector, call BeginUsingRunner first");
            }
            if (!mUsingCorp.GetValueOrDefault(csh))
            {
                MonteCarloSearchTree.AllowNewTrees(csh);
            }
            mUsingRunner[csh] = false;
        }
    }
}
