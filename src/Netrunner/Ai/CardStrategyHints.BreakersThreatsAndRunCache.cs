/*
 * Answers strategy questions for the AI about unique copies, what the Runner knows, ice threat,
 * breaker compatibility, hand pressure and card reveals, and keeps a per-server cache of planned
 * Runner runs. Static members work only from their arguments, while instance members also ask
 * mAiKnowledgeStream what the Runner knows, so their answers depend on that knowledge. Breaker
 * matching goes through IsCompatibleBreakerForIce, which prefers a registered hint and otherwise
 * falls back to subtype rules. IsCompatibleBreakerInstalled, GetIceThreatScore and
 * GetIceComparisonScore all build on that result. The cached getters read RunnerPathCache,
 * ServerList and CorpCachedProtectionScores, and they return a caller-supplied fallback when a
 * server has no entry.
 */
using Netrunner.Engine;
using Netrunner.Protocol;

using Newtonsoft.Json;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        /// <summary>
        /// Non-unique cards give false at once. For a unique card, the result is true when another
        /// installed card on the card's own side has the same title; the card itself is skipped by
        /// reference, so it never counts as its own copy.
        /// </summary>
        public static bool IsUniqueCopyAlreadyInstalled(CGameState gameState, CardInstance card)
        {
            if (!card.Info.IsUnique)
                return false;

            // Any side value other than Runner reads the Corp's installed cards.
            IEnumerable<CardInstance> foundInstalled = card.Info.Side == PlayerSide.Runner ? gameState.GetInstalledRunnerCards() : gameState.GetInstalledCorpCards();
            foreach (CardInstance copy in foundInstalled)
            {
                if (copy == card)
                    continue;
                if (copy.Info.Title == card.Info.Title)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike IsUniqueCopyAlreadyInstalled, uniqueness is read from the installed copy rather
        /// than from a given card, and no instance is excluded, so an installed unique card matches
        /// its own title.
        /// </summary>
        public static bool IsUniqueAndCopyInstalled(CGameState gameState, string cardTitle)
        {
            IEnumerable<CardInstance> foundCards = gameState.GetInstalledCards();
            foreach (CardInstance copy in foundCards)
            {
                if (copy.Info.Title == cardTitle && copy.Info.IsUnique)
                    return true;
            }
            return false;
        }

        public bool IsCardKnownToRunner(CardInstance card)
        {
            return mAiKnowledgeStream.IsCardKnown(card);
        }

        /// <summary>
        /// Returns false at the first unknown ice or root card. A server with no ice and no root
        /// cards counts as fully known.
        /// </summary>
        public bool IsServerProtectionKnown(Server server)
        {
            foreach (var card in server.Ice)
            {
                if (!IsCardKnownToRunner(card)) return false;
            }
            foreach (var card in server.Root)
            {
                if (!IsCardKnownToRunner(card)) return false;
            }
            return true;
        }

        /// <summary>
        /// A null server yields an empty list rather than null, and each call builds a new list, so
        /// callers may change it freely.
        /// </summary>
        public static List<CardInstance> GetUnrezzedIce(Server server)
        {
            List<CardInstance> result = new List<CardInstance>();

            if (server == null) return result;

            foreach (var card in server.Ice)
            {
                if (!card.IsRezzed) result.Add(card);
            }
            return result;
        }

        /// <summary>
        /// Mirrors GetUnrezzedIce with the opposite filter; a null server again gives an empty
        /// list.
        /// </summary>
        public static List<CardInstance> GetRezzedIce(Server server)
        {
            List<CardInstance> result = new List<CardInstance>();

            if (server == null) return result;

            foreach (var card in server.Ice)
            {
                if (card.IsRezzed) result.Add(card);
            }
            return result;
        }

        /// <summary>
        /// Estimates how many extra accesses a breach needs to be worth it, and returns 0 unless
        /// something accessible is unknown to the Runner. For example, a remote holding one unknown
        /// unadvanced card while the Corp has 5 credits scores 3: that card is not a known upgrade,
        /// so the detection flag is set and the credit test passes, and the +1 at the end needs
        /// more than one root card.
        /// </summary>
        public int GetRequiredExtraCardsAtBreach(CGameState gameState, Server server)
        {
            int result = 0;
            
            // There are three triggers: an unknown root card, an unknown card in HQ when breaching
            // HQ, or an unknown top card of a non-empty R&D when breaching R&D.
            if (server.Root.Any(c => !IsCardKnownToRunner(c)) || (server is HQ && gameState.HQ.Hand.Any(c => !IsCardKnownToRunner(c))) || (server is RnD && gameState.RnD.Deck.Count > 0 && !IsCardKnownToRunner(gameState.RnDTop(1)[0])))
            {
                // Central servers keep this list empty, so their known non-upgrade root cards drop
                // into unknownRootCards below.
                List<CardInstance> knownInstalledNonUpgrades = server is CentralServer ? new List<CardInstance>() : server.Root.Where(c => c.Info.Type != CardType.Upgrade && IsCardKnownToRunner(c)).ToList();
                List<CardInstance> knownInstalledUpgrades = server.Root.Where(c => c.Info.Type == CardType.Upgrade && IsCardKnownToRunner(c)).ToList();
                List<CardInstance> unknownRootCards = server.Root.Where(c => !knownInstalledNonUpgrades.Contains(c) && !knownInstalledUpgrades.Contains(c)).ToList();
                // Set only for remotes where at least one root card is not a known upgrade.
                bool unknownRootUpgradeAlreadyDetected = server is RemoteServer && (knownInstalledUpgrades.Count < server.Root.Count || knownInstalledNonUpgrades.Count > 0);

                List<CardInstance> advancedCards = unknownRootCards.Where(c => c.AdvancementTokens > 0).ToList();
                List<CardInstance> unadvancedCards = unknownRootCards.Where(c => c.AdvancementTokens == 0).ToList();
                

                if (unknownRootUpgradeAlreadyDetected || server is HQ || server is RnD)
                {
                    // The credit test is strict, so a Corp with exactly 3 credits fails it and
                    // falls to the advanced-card branch.
                    if ((unadvancedCards.Count > 0 || server is HQ || server is RnD) && gameState.CorpCredits > 3)
                    {
                        result += 3;
                    }
                    else if (advancedCards.Count > 0 && server is RemoteServer)
                    {
                        // Two plus the highest advancement count: unknown remote cards advanced 2
                        // and 3 with no unadvanced card give 2 + 3 = 5.
                        result += 2 + advancedCards.Select(c => c.AdvancementTokens).Max();
                    }
                }

                // Adds one when the root holds several cards and unknown ones outnumber known
                // non-upgrades; two unknown root cards against none known gives 2 > 0.
                if (server.Root.Count > 1 && unknownRootCards.Count > knownInstalledNonUpgrades.Count)
                {
                    result++;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Bad publicity is added only while no run is in progress, on top of what the Runner can
        /// spend on trashing Corp cards.
        /// </summary>
        public static int GetRunTrashBudget(CGameState gameState)
        {
            var result = gameState.GetTotalCreditsForExpenditure(PlayerSide.Runner, SpendingType.TrashCorp);
            if (gameState.HACK_GetTimingEngine().GetRunState() == RunState.None)
            {
                result += gameState.GetTotalBadPublicity();
            }
            return result;
        }

        /// <summary>
        /// Allows drawing past hand size by clicks beyond two, and only with some credits: 4 clicks
        /// and 1 credit give 2, while 2 clicks or 0 credits give 0.
        /// </summary>
        public static int GetMaxOverDraw(CGameState gameState, PlayerSide playerSide)
        {
            int clicksRemaining = gameState.GetRemainingClicks(playerSide);
            int creditsRemaining = gameState.GetBaseCreditPoolForPlayer(playerSide);

            return (clicksRemaining > 2 && creditsRemaining > 0) ? clicksRemaining - 2 : 0;
        }

        /// <summary>
        /// Hand count minus hand size, so a grip of 7 against a hand size of 5 gives 2. The value
        /// is negative when the hand is below its limit, and any side other than the two named
        /// gives 0.
        /// </summary>
        public static int GetCurrentOverDraw(CGameState gameState, PlayerSide playerSide)
        {
            if (playerSide == PlayerSide.Runner)
                return gameState.Grip.Count - gameState.GetHandSize(PlayerSide.Runner);
            else if (playerSide == PlayerSide.Corporation)
                return gameState.HQ.Hand.Count - gameState.GetHandSize(PlayerSide.Corporation);
            return 0;
        }

        /// <summary>
        /// Walks back through earlier sessions by InstanceID until a state shows the card outside
        /// CorpInstalled, then returns that state's TurnNumber. It throws if the card is not
        /// installed now, if the ID is missing in an earlier state, or if the history ends first.
        /// </summary>
        static int GetTurnCorpCardWasInstalled(CGameState gameState, CardInstance card)
        {
            if (card.Zone != CardInstanceZoneType.CorpInstalled)
                throw new Exception(card.Info.Title + " is not installed");
            int cardId = card.InstanceID;

            GameSession gameSessionLookBack = gameState.HACK_GetGameSession();
            int lookBackCount = 0;
            while (gameSessionLookBack != null)
            {
                // Steps back before checking, so the current session, already known to hold the
                // card installed, is never examined.
                gameSessionLookBack = gameSessionLookBack?.GetPreviousSession();
                if (gameSessionLookBack != null)
                {
                    CardInstance lookBackCard = gameSessionLookBack.GameState.GetInstanceFromId(cardId);
                    if (lookBackCard != null)
                    {
                        if (lookBackCard.Zone != CardInstanceZoneType.CorpInstalled)
                        {
                            return gameSessionLookBack.GameState.TurnNumber;
                        }
                    }
                    else throw new NotImplementedException("Handle ID changes between session states");
                }
                // Also counts the final pass that found no earlier session, and that count appears
                // in the exception text.
                lookBackCount++;
            }
            
            throw new Exception($"{card.Info.Title} was always installed? (explored back through {lookBackCount} sessions)");
        }

        /// <summary>
        /// Counts HQ agendas, skipping any in ignoreCards; a null ignoreCards is treated as an
        /// empty list.
        /// </summary>
        static int GetCountAgendasInHand(CGameState gameState, List<CardInstance> ignoreCards = null)
        {
            if (ignoreCards == null)
                ignoreCards = new List<CardInstance>();

            int countAgenda = 0;
            foreach (var card in gameState.HQ.Hand)
            {
                if (card.Info.Type == CardType.Agenda && !ignoreCards.Contains(card))
                    countAgenda++;
            }
            return countAgenda;
        }

        /// <summary>
        /// True only when the rez cost lists at least one effect cost; a null or empty EffectCosts
        /// gives false.
        /// </summary>
        public static bool IsCardWithNonCreditRezCost(CGameState gameState, CardInstance card)
        {
            if (card == null) throw new Exception("Don't call this function with null CardInstance");

            var rezCost = gameState.GetRezCost(card);
            var effectCosts = rezCost.EffectCosts;

            if (effectCosts == null)
                return false;
            if (effectCosts.Count > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Rule-based fallback for breaker matching. For a Runner-side check, unknown ice fails
        /// unless the breaker has the AI subtype. Non-icebreakers fail. Icebreakers with no
        /// Decoder, Killer or Fracter subtype, or with a subtype mix no branch covers, pass for any
        /// ice.
        /// </summary>
        bool IsProbablyCompatibleBreakerForIce(CGameState gameState, CardInstance breakerCard, CardInstance iceCard, PlayerSide checkingPlayer = PlayerSide.Runner)
        {
            if (checkingPlayer == PlayerSide.Runner && !breakerCard.GetFinalSubtypes().Contains(Subtype.AI) && !IsCardKnownToRunner(iceCard))
                return false;

            var breakerSubtypes = breakerCard.GetFinalSubtypes();
            if (breakerSubtypes.Contains(Subtype.Icebreaker))
            {
                var iceSubtypes = iceCard.GetFinalSubtypes();
                if (breakerSubtypes.Contains(Subtype.Decoder))
                {
                    // With Icebreaker, Decoder and Cloud, the count is 1 and Cloud matches, so
                    // only code gates pass; adding Fracter instead lets barriers pass too.
                    int typeSpecializeCount = breakerSubtypes.Count - 2; // 2 for Icebreaker + Decoder
                    if (typeSpecializeCount == 0 || (typeSpecializeCount == 1 && (breakerSubtypes.Contains(Subtype.Cloud) || breakerSubtypes.Contains(Subtype.Weapon))))
                    {
                        if (!iceSubtypes.Contains(Subtype.CodeGate))
                            return false;
                    }
                    else if (typeSpecializeCount == 1 && breakerSubtypes.Contains(Subtype.Fracter))
                    {
                        if (!iceSubtypes.Contains(Subtype.CodeGate) && !iceSubtypes.Contains(Subtype.Barrier))
                            return false;
                    }
                    else if (typeSpecializeCount == 1 && breakerSubtypes.Contains(Subtype.Killer))
                    {
                        if (!iceSubtypes.Contains(Subtype.Sentry) && !iceSubtypes.Contains(Subtype.CodeGate))
                            return false;
                    }
                }
                else if (breakerSubtypes.Contains(Subtype.Killer))
                {
                    int typeSpecializeCount = breakerSubtypes.Count - 2; // 2 for Icebreaker + Killer
                    if (typeSpecializeCount == 0 || (typeSpecializeCount == 1 && (breakerSubtypes.Contains(Subtype.Cloud) || breakerSubtypes.Contains(Subtype.Virus) || breakerSubtypes.Contains(Subtype.Weapon))))
                    {
                        if (!iceSubtypes.Contains(Subtype.Sentry))
                            return false;
                    }
                    else if (typeSpecializeCount == 1 && breakerSubtypes.Contains(Subtype.Fracter))
                    {
                        if (!iceSubtypes.Contains(Subtype.Barrier) && !iceSubtypes.Contains(Subtype.Sentry))
                            return false;
                    }
                    else if (typeSpecializeCount == 1 && breakerSubtypes.Contains(Subtype.Trojan))
                    {
                        // This Killer variant needs Barrier ice and must be hosted on this exact
                        // ice card.
                        if (!iceSubtypes.Contains(Subtype.Barrier) || breakerCard.HostParent != iceCard)
                            return false;
                    }
                }
                else if (breakerSubtypes.Contains(Subtype.Fracter))
                {
                    int typeSpecializeCount = breakerSubtypes.Count - 2; // 2 for Icebreaker + Fracter
                    if (typeSpecializeCount == 0 || (typeSpecializeCount == 1 && (breakerSubtypes.Contains(Subtype.Cloud) || breakerSubtypes.Contains(Subtype.Virus) || breakerSubtypes.Contains(Subtype.Weapon))))
                    {
                        if (!iceSubtypes.Contains(Subtype.Barrier))
                            return false;
                    }
                    // Note: If "Trojan: Fracter" exists, this function needs handling for that case (Assume with Barrier is fine)
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false when a state effect forbids breaking any one subroutine of the ice.
        /// Otherwise a single hint result decides, and with no hint the subtype fallback decides.
        /// </summary>
        public bool IsCompatibleBreakerForIce(CGameState gameState, CardInstance breakerCard, CardInstance iceCard, PlayerSide checkingPlayer = PlayerSide.Runner)
        {
            bool result = false;

            // Check if breaking this ice's subroutines is somehow prohibited
            // Note that our approach here is to assume a subroutine will be successfully prevented during usage
            // To get more complex results would probably require an unreasonably difficult implementation
            var iceSubroutines = iceCard.GetFinalSubroutines();
            var stateEffects = gameState.GetStateEffects();
            foreach (Ability sub in iceSubroutines)
            {
                if (stateEffects.Any(effect => effect.ProhibitSubroutineBreak(iceCard, breakerCard, sub)))
                {
                    return false;
                }
            }


            

            // Note: this flag is relevant to card abilities which may reference this function
            var currentlyChecking = (breakerCard, iceCard);
            // Hint logic may call back into this method for the same pair, so a pair already under
            // check reports false and the recursion stops.
            if (mCheckingCompatibility.Contains(currentlyChecking))
            {
                return false;
            }

            // The pair stays registered only while the hints and fallback run, and it is removed
            // before returning.
            mCheckingCompatibility.Add(currentlyChecking);
            var hintData = new IcebreakerIceHintData(gameState, breakerCard, iceCard);
            var hintResults = GetHintResults(hintData, CardStrategyHints.For.CompatibleIcebreaker);
            // A single boolean is expected, so two or more hint results throw rather than pick
            // one.
            if (hintResults.Count > 1)
                throw new NotImplementedException("No way to handle multiple hints when single value expected");
            if (hintResults.Count == 1)
                result = hintResults[0].BooleanValue;
            else
                result = IsProbablyCompatibleBreakerForIce(gameState, breakerCard, iceCard, checkingPlayer);
            mCheckingCompatibility.Remove(currentlyChecking);

            return result;
        }

        /// <summary>
        /// Returns 0 outside a run; during a run it counts the ice still ahead that this breaker
        /// matches.
        /// </summary>
        public int GetCountUpcomingIceCardIsCompatibleBreakerFor(CGameState gameState, CardInstance breakerCard, PlayerSide checkingPlayer)
        {
            if (gameState.RunState == RunState.None)
            {
                return 0;
            }
            int countMatched = 0;
            // Takes the first IceRemainingInRun entries of the current server's ice list as the
            // ice still to pass.
            foreach (var iceCard in gameState.CurrentServer.Ice.GetRange(0, gameState.IceRemainingInRun))
            {
                if (IsCompatibleBreakerForIce(gameState, breakerCard, iceCard, checkingPlayer: checkingPlayer))
                {
                    countMatched++;
                }
            }
            return countMatched;
        }

        /// <summary>
        /// Only active installed Runner cards not in icebreakersToIgnore are tried, and the first
        /// match returns true. Known ice that counts as a breaker for itself also returns true.
        /// </summary>
        public bool IsCompatibleBreakerInstalled(CGameState gameState, CardInstance iceCard, List<CardInstance> icebreakersToIgnore = null, PlayerSide checkingPlayer = PlayerSide.Runner)
        {
            if (icebreakersToIgnore == null) icebreakersToIgnore = new List<CardInstance>();

            foreach (var card in gameState.GetInstalledRunnerCards())
            {
                if (!card.IsActive) continue;
                if (icebreakersToIgnore.Contains(card)) continue;
                if (IsCompatibleBreakerForIce(gameState, card, iceCard, checkingPlayer: checkingPlayer))
                    return true;
            }

            // Account for Deus X/Baba rossa 4
            // If this is a program that can break its own ice, it would be a planned install
            if (IsCardKnownToRunner(iceCard) && IsCompatibleBreakerForIce(gameState, iceCard, iceCard, checkingPlayer: checkingPlayer))
                return true;
            
            return false;
        }

        /// <summary>
        /// Score how threatening ice is (i.e. how much it can pay)
        /// <para>
        /// Base: Cost of proteting the server
        /// </para>
        /// <para>
        /// * 0 If Corp can't afford to rez
        /// </para>
        /// <para>
        /// * 0 - 1 (scaled) If Runner expects an Icebreaker
        /// </para>
        /// </summary>
        public double GetIceThreatScore(CGameState gameState, CardInstance iceCard, List<CardInstance> icebreakersToIgnore = null, bool assumeInfiniteCorpCredits = false)
        {
            // Unknown ice starts from 3; known ice uses its printed cost instead.
            double threatScore = 3;

            if (icebreakersToIgnore == null) icebreakersToIgnore = new List<CardInstance>();

            if (IsCardKnownToRunner(iceCard))
            {
                threatScore = iceCard.Info.Cost;

                // Unrezzed known ice that the Corp cannot pay to rez scores 0, unless
                // assumeInfiniteCorpCredits skips the test.
                if (!assumeInfiniteCorpCredits && !iceCard.IsRezzed && !gameState.CanPayCosts(iceCard, gameState.GetRezCost(iceCard), SpendingType.Rez, PlayerSide.Corporation))
                {
                    return 0;
                }

                if (IsCompatibleBreakerInstalled(gameState, iceCard, icebreakersToIgnore))
                {
                    // A matching breaker cuts the threat to a fifth, so ice costing 5 scores 1.0.
                    threatScore *= 0.2;
                }               
            }
            else if (!assumeInfiniteCorpCredits)
            {
                // Unknown unrezzed ice is capped at the Corp's base credits; with 2 credits the
                // default 3 becomes 2.
                double corpCredits = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation);
                if (!iceCard.IsRezzed && threatScore > corpCredits)
                    threatScore = corpCredits; // Subsidy, etc. in the future may need us to disable this
            }

            return threatScore;
        }

        /// <summary>
        /// Sorts ascending by a type score: agenda 5 plus its points, ambush or hostile asset or
        /// upgrade 4, other assets and upgrades 3, programs 2, listed other types 2 with a trash
        /// cost and 1 without, and any other type 0. OrderBy keeps ties in input order. For
        /// example, [2-point agenda, hostile asset, event without trash cost] becomes event, asset,
        /// agenda.
        /// </summary>
        public static List<CardInstance> GetRankedRevealPriorities(List<CardInstance> cardInstances)
        {
            // Lists shorter than two come back as the same instance, not a sorted copy.
            if (cardInstances.Count < 2)
                return cardInstances;
            return cardInstances.OrderBy(card =>
            {
                switch (card.Info.Type)
                {
                    case CardType.Agenda:
                        return 5 + card.Info.AgendaPoints;
                    case CardType.Upgrade:
                    case CardType.Asset:
                        return card.GetFinalSubtypes().Any(st => st == Subtype.Ambush || st == Subtype.Hostile) ? 4 : 3;
                    case CardType.Program:
                        return 2;
                    case CardType.Operation:
                    case CardType.ICE:
                    case CardType.Hardware:
                    case CardType.Resource:
                    case CardType.Event:
                        if (card.Info.TrashCost != null)
                            return 2;
                        return 1;
                    default:
                        return 0;
                }


            }
            ).ToList();
        }

        public static CardInstance GetBestCardToReveal(List<CardInstance> cardInstances)
        {
            // Takes the lowest-scored card, so cheap information is revealed first; an empty list
            // gives null.
            return GetRankedRevealPriorities(cardInstances).FirstOrDefault();
        }

        public static CardInstance GetBestCardToConceal(List<CardInstance> cardInstances)
        {
            // Takes the highest-scored card, such as a high-point agenda; an empty list gives
            // null.
            return GetRankedRevealPriorities(cardInstances).LastOrDefault();
        }

        public bool IsRunnerCreditPoolLow(CGameState gameState)
        {
            return !IsSufficientEconomy(gameState, PlayerSide.Runner, true, 0);
        }

        public bool IsRunPotentialHigh()
        {
            // The test is strict, so a potential of exactly 1.5 is not high.
            return RunPlanning.Potential > 1.5;
        }

        /// <summary>
        /// True when the Runner's grip holds fewer than 3 cards.
        /// </summary>
        public static bool IsCardDrawNeeded(CGameState gameState)
        {
            return gameState.Grip.Count < 3;
        }


        public bool IsMidRun(CGameState gameState)
        {
            return gameState.HACK_GetTimingEngine().GetRunState() != RunState.None;
        }

        /// <summary>
        /// An expired cache entry is rebuilt only when the current request offers a Run action on
        /// this server. Otherwise the old entry, or its absence, decides the result.
        /// </summary>
        public bool IsCachedRunPossibleForServer(CGameState gameState, Server server)
        {
            var serverId = server.InstanceID;

            if (ExpiredRunnerPathCaches.Contains(serverId))
            {
                DecisionRequest request = gameState.HACK_GetGameSession().GetCurrentRequest();
                AvailableActionsRequest availableActionsRequest = request as AvailableActionsRequest;

                if (availableActionsRequest != null && availableActionsRequest.Actions.Any(a => a.Type == PlayerActionType.Run && a.ServerId == server.InstanceID))
                {
                    // The run choice is submitted on a copy, so the simulation starts inside the
                    // run and the live session is left unchanged.
                    GameSession lastSession = gameState.HACK_GetGameSession().CreateCopy();
                    lastSession.SubmitResponse(new AvailableActionsResponse()
                    {
                        ChosenAction = availableActionsRequest.Actions.First(a => a.Type == PlayerActionType.Run && a.ServerId == server.InstanceID)
                    });

                    Utilities.Log($"AI strategy cached run possibility check requested for {server} but expired; recalculating...");
                    // Drops the stale path and every expiry mark for this server before
                    // recalculating.
                    RunnerPathCache.Remove(serverId);
                    ExpiredRunnerPathCaches.RemoveAll(i => i == serverId);

                    // RunPlanning is set to this server with its cached potential (0 if none) and
                    // not a tax run, so CalculateRun plans for this server; the caller's plan is
                    // restored afterwards.
                    var previousPotential = RunPlanning.Potential;
                    var previousServer = RunPlanning.Server;
                    var previousIsRunToTax = RunPlanning.IsRunToTax;
                    RunPlanning.Potential = GetCachedServerPotentialOrFallback(server, 0);
                    RunPlanning.Server = server;
                    RunPlanning.IsRunToTax = false;
                    
                    RunnerPathCache[serverId] = RunnerStrategy.CalculateRun(lastSession, mCardDatabase, this, mAiKnowledgeStream, mProgressFunc, default(RunnerStrategy.RunCalculatorFlags), PlayerActionType.None, (string msg) => { Utilities.Log("  " + msg); });

                    RunPlanning.Potential = previousPotential;
                    RunPlanning.Server = previousServer;
                    RunPlanning.IsRunToTax = previousIsRunToTax;
                }
            }

            // Possible only when a cache entry exists, has at least one MCSTNodes entry, and its
            // last node's Value meets RUN_PATH_VALUE_THRESHOLD.
            return RunnerPathCache.ContainsKey(serverId) && RunnerPathCache[serverId].MCSTNodes.Count > 0 && RunnerPathCache[serverId].MCSTNodes[^1].Value >= RunnerStrategy.RUN_PATH_VALUE_THRESHOLD;
        }

        public static bool HasServerBeenSuccessfullyRunThisTurn(CGameState gameState, Server server)
        {
            // Matches any RunStartRecord in TurnHistory whose InitialTarget is this server.
            return gameState.TurnHistory.Any((RunStartRecord rsr) => rsr.InitialTarget == server);
        }

        /// <summary>
        /// This and the following getters return the fallback for a null server or one without a
        /// cache entry.
        /// </summary>
        public int GetCachedRunDamageOrFallback(Server server, int fallback = 0)
        {
            if (server == null) return fallback;
            var serverId = server.InstanceID;
            return RunnerPathCache.ContainsKey(serverId) ? RunnerPathCache[serverId].Damage : fallback;
        }
        public int GetCachedRunnerClickChangeOrFallback(Server server, int fallback = 0)
        {
            if (server == null) return fallback;
            var serverId = server.InstanceID;
            return RunnerPathCache.ContainsKey(serverId) ? RunnerPathCache[serverId].RunnerClickChange : fallback;
        }
        /// <summary>
        /// Unlike its neighbours, this getter has no default fallback, so callers must pass one.
        /// </summary>
        public int GetCachedRunnerCreditChangeOrFallback(Server server, int fallback)
        {
            if (server == null) return fallback;
            var serverId = server.InstanceID;
            return RunnerPathCache.ContainsKey(serverId) ? RunnerPathCache[serverId].RunnerCreditChange : fallback;
        }
        public int GetCachedTagChangeOrFallback(Server server, int fallback = 0)
        {
            if (server == null) return fallback;
            var serverId = server.InstanceID;
            return RunnerPathCache.ContainsKey(serverId) ? RunnerPathCache[serverId].TagChange : fallback;
        }
        /// <summary>
        /// Reads Potential from ServerList, a different cache from RunnerPathCache.
        /// </summary>
        public double GetCachedServerPotentialOrFallback(Server server, double fallback)
        {
            if (server == null) return fallback;
            var result = fallback;
            if (ServerList.ContainsKey(server))
                result = ServerList[server].Potential;
            return result;
        }

        /// <summary>
        /// Keyed by the server's string form, and a null server looks up the key "null" instead of
        /// returning the fallback directly.
        /// </summary>
        public double GetCachedServerProtectionOrFallback(Server server, double fallback = 0)
        {
            var result = fallback;
            if (CorpCachedProtectionScores.ContainsKey(server?.ToString() ?? "null"))
                result = CorpCachedProtectionScores[server?.ToString() ?? "null"];
            return result;
        }

        public int GetCachedServerExtraAccessOrFallback(Server server, int fallback = 0)
        {
            if (server == null) return fallback;
            var result = fallback;
            if (ServerList.ContainsKey(server))
                result = ServerList[server].ExtraAccesses;
            return result;
        }

        /// <summary>
        /// Returns null for a null server or one missing from ServerList.
        /// </summary>
        public AvailableActionModel GetCachedServerRunActionOrNull(Server server)
        {
            if (server != null && ServerList.ContainsKey(server))
                return ServerList[server].BestAction;
            else
                return null;
        }

        public double GetIceComparisonScore(CGameState gameState, CardInstance iceCard)
        {
            // Multiplies server potential (0.5 when not cached) by threat with no ignored breakers
            // and unlimited Corp credits, so affordability never zeroes it. For example, potential
            // 2 times known ice costing 4 that has a matching breaker (4 × 0.2) gives 1.6.
            return GetCachedServerPotentialOrFallback(iceCard.Server, 0.5) * GetIceThreatScore(gameState, iceCard, new List<CardInstance>(), true);
        }
    }
}
