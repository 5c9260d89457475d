/*
 * Scores ICE, servers and cards for the AI so it can decide what to target, protect, trash or
 * fetch. Per-card protection values from GetCardProtectionValue are summed per server by
 * GetIceAndRootProtection. That sum feeds GetServerCurrentProtectionValue and the tutor check in
 * IsCardObsolete. IsCardObsolete in turn drives IsHighValueTarget, the bluff check behind
 * GetServerContentsValue, and the freed memory counted by GetAvailableMemory. Breaker selection
 * sorts candidates with GetCopyOfCardListSortedByRunnerPriority, which ranks cards against the ICE
 * of the highest-potential entry in ServerList. It then returns the first candidate that covers a
 * fracter, decoder or killer subtype not yet held in the grip or the exclusions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        /// <summary>
        /// Picks one ICE to focus on. A card qualifies when its printed rez cost, known only if the
        /// Runner knows the card, reaches minimumPrintedRezCost, or when it is known and has extra
        /// rez costs. Its threat score must also exceed 1. Ignored ICE is returned only when no
        /// other candidate exists and preferIgnoredIceOverNull is set.
        /// </summary>
        public CardInstance GetHighestThreatScoreIce(CGameState gameState, int minimumPrintedRezCost = -1, List<CardInstance> cardsToIgnore = null, bool preferIgnoredIceOverNull = false)
        {
            // Replaces the null default with an empty list so the Contains checks below never see
            // null.
            if (cardsToIgnore == null)
                cardsToIgnore = new List<CardInstance>();
            // Potentials are looked up once per server so the three-key sort below reuses them
            // instead of recomputing.
            Dictionary<Server, double> serverPotentials = new Dictionary<Server, double>();
            foreach (Server server in gameState.Servers)
                serverPotentials[server] = GetCachedServerPotentialOrFallback(server, 0);
            var nonIgnoredCandidatesList = new List<CardInstance>();
            var ignoredCandidatesList = new List<CardInstance>();
            var threatScores = new Dictionary<CardInstance, double>();
            var strengths = new Dictionary<CardInstance, double>();

            foreach (Server server in serverPotentials.Keys)
            {
                foreach (var card in server.Ice)
                {
                    // The sort keys on c.Server into serverPotentials, so an ICE whose Server
                    // differed from the server it sits in could miss the dictionary; failing here
                    // makes that visible.
                    if (card.Server != server)
                        throw new Exception("ICE card's .Server property doesn't match reality?");
                    // -1 marks an unknown cost. With the default minimum of -1 it still passes the
                    // >= test, so every ICE is eligible then. With any higher minimum, unknown ICE
                    // is excluded, because the second clause also needs a known card.
                    int printedRezCost = -1;
                    bool runnerknowsCost = IsCardKnownToRunner(card);
                    if (runnerknowsCost)
                    {
                        printedRezCost = card.Info.Cost;
                    }
                    List<AdditionalCost> addCosts = gameState.GetAdditionalCosts(card, server, SpendingType.Rez);
                    // Example with minimumPrintedRezCost 3: known ICE of cost 4 passes; known ICE
                    // of cost 2 passes only if GetAdditionalCosts returns a non-empty list;
                    // unknown ICE of any cost fails.
                    if (printedRezCost >= minimumPrintedRezCost || (runnerknowsCost && addCosts != null && addCosts.Count > 0))
                    {
                        threatScores[card] = GetIceThreatScore(gameState, card, cardsToIgnore);
                        // Strength is recorded only for candidates. That is enough, because the
                        // sorts below only ever read strengths for cards in the candidate lists.
                        if (threatScores[card] > 1)
                        {
                            strengths[card] = card.GetFinalStrength();
                            if (cardsToIgnore.Contains(card))
                                ignoredCandidatesList.Add(card);
                            else
                                nonIgnoredCandidatesList.Add(card);
                        }
                    }
                }
            }
            if (nonIgnoredCandidatesList.Count > 0)
            {
                // Orders by the server's potential first, then by threat score, then by final
                // strength, all descending, so a weaker ICE on a richer server wins over a
                // stronger one elsewhere.
                nonIgnoredCandidatesList = nonIgnoredCandidatesList.OrderByDescending(c => serverPotentials[c.Server]).ThenByDescending(c => threatScores[c]).ThenByDescending(c => strengths[c]).ToList();
                return nonIgnoredCandidatesList[0];
            }else if (preferIgnoredIceOverNull && ignoredCandidatesList.Count > 0)
            {
                // Same ordering as above, applied to the fallback list of ignored ICE.
                ignoredCandidatesList = ignoredCandidatesList.OrderByDescending(c => serverPotentials[c.Server]).ThenByDescending(c => threatScores[c]).ThenByDescending(c => strengths[c]).ToList();
                return ignoredCandidatesList[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Returns 0 for ICE that is unrezzed and unaffordable from the Corp's base credit pool,
        /// and 0 for any card that is neither ICE nor an upgrade. Worked example: unrezzed cost-5
        /// ICE, second of two on a central server, no compatible breaker installed:
        /// 1+1+2+0.1*sqrt(1)=4.1, times 1.5 = 6.15. With a compatible breaker installed it is
        /// 3.075.
        /// </summary>
        public double GetCardProtectionValue(CGameState gameState, CardInstance card, Server server)
        {
            double val = 0;
            if(card.IsIce)
            {
                bool corpHasMoneyToRez = (gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) >= gameState.GetRezCost(card).Credits);
                if (card.IsRezzed || corpHasMoneyToRez)
                {
                    val++;
                    if (card.Info.Cost > 4 || card.GetFinalStrength() > 3)
                        val++;
                    if (server != null)
                    {
                        if (server is CentralServer)
                            val += 2;
                        //more ice installed is better
                        val += 0.1 * Math.Sqrt(server.Ice.Count - 1);
                    }
                    //unrezzed cards protect the server better, possibly
                    if (!card.IsRezzed)
                        val *= 1.5;
                    //ICE that has a breaker the Runner actually has is not as straightforwardly protective, shade the value down some
                    if (IsCompatibleBreakerInstalled(gameState, card, new List<CardInstance>(), PlayerSide.Corporation))
                        val *= 0.5;
                    // Host children count only when the ICE has no static ability that applies
                    // LoseAllAbilitiesState. Each Corp child adds 1. Each Runner child subtracts
                    // 1, and subtracts 1 more whenever the host ICE itself carries more than two
                    // virus counters.
                    if (card.HostChildren.Count > 0)
                    {
                        //check to see if this card disables host children first
                        if (!card.CardRules.GetStaticAbilities().Any(s => s.StateEffect is LoseAllAbilitiesState))
                        {
                            foreach (var hostChild in card.HostChildren)
                            {
                                if (hostChild.Info.Side == PlayerSide.Corporation)
                                {
                                    //corp cards have synergy with their hosts
                                    val += 1;
                                }
                                else
                                {
                                    //Runner parasites are actually extremely good at impairing ICE value so I have to count them as very negative
                                    val -= 1;
                                    // This reads the host ICE's virus counters, not the child's,
                                    // so with three or more counters every Runner child costs 2.
                                    if (card.VirusCounters > 2)
                                        val -= 1;
                                }
                            }

                        }
                    }
                }
            }
            else if(card.Info.Type == CardType.Upgrade)
            {
                // Upgrades add only a positive defensive value, and only if rezzed or affordable
                // from the base pool. The value is halved once the Runner knows the card.
                double defValue = GetDefensiveUpgradeValue(gameState, card, server);
                if (defValue > 0 && (card.IsRezzed || gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) >= gameState.GetRezCost(card).Credits))
                {
                    if(!IsCardKnownToRunner(card))
                        val += defValue;
                    else
                        val += 0.5*defValue;                
                }
                    
            }
            return val;
        }

        /// <summary>
        /// Sums GetCardProtectionValue over the ICE and then the root cards; each card is valued
        /// with this server as its context.
        /// </summary>
        private double GetIceAndRootProtection(CGameState gameState, Server server)
        {
            //Start with getting ice protection by adding up ice protections
            double protection = 0;
            foreach (var card in server.Ice)
                protection += GetCardProtectionValue(gameState, card, server);
            //then add root protection, then return
            foreach (var card in server.Root)
                protection += GetCardProtectionValue(gameState, card, server);
            return protection;
        }

        /// <summary>
        /// Returns null when no remote sums above 0. On ties the earlier remote in RemoteServers is
        /// kept, because the comparison is strict.
        /// </summary>
        private RemoteServer GetRemoteServerWithHighestIceAndRootProtection(CGameState gameState)
        {
            RemoteServer candidate = null;
            double maxIceAndRootProtection = 0;
            foreach (RemoteServer server in gameState.RemoteServers)
            {
                double iceAndRootProtection = GetIceAndRootProtection(gameState, server);
                if (iceAndRootProtection > maxIceAndRootProtection)
                {
                    maxIceAndRootProtection = iceAndRootProtection;
                    candidate = server;
                }
            }
            return candidate;
        }

        /// <summary>
        /// The hint override and the Trojan rule are checked before the zone, so they can mark a
        /// card in any zone obsolete. Past them, only rig and Corp-installed cards are handled;
        /// every other zone throws. Callers outside that set must guard on Zone first, as
        /// IsHighValueTarget does.
        /// </summary>
        public bool IsCardObsolete(CGameState gameState, CardInstance card)
        {
            if(IsCardUsefulFor(gameState, card, For.Obsolete))
                return true;
            if (card.GetFinalSubtypes().Contains(Subtype.Trojan) && card.HostParent != null && IsKnownDisablerOfHostChildren(card.HostParent))
                return true;
            if (card.Zone == CardInstanceZoneType.Rig)
            {
                //just assume all programs are useful for now
                return false;
            }
            else if (card.Zone == CardInstanceZoneType.CorpInstalled)
            {
                if (card.Info.Type == CardType.Agenda)
                {
                    return false;
                }
                // An ambush asset has no surprise left once the Runner knows it, or once it holds
                // at least as many advancement tokens as GetAdvancementLimit allows.
                if (card.GetFinalSubtypes().Contains(Subtype.Ambush) && card.Info.Type == CardType.Asset)
                {
                    double advancementLimit = GetAdvancementLimit(gameState, card);
                    if (IsCardKnownToRunner(card) || card.AdvancementTokens >= advancementLimit)
                        return true;
                }
                // Counts turns since the install; a card installed this turn gives 0 and skips the
                // tutor check entirely.
                int roundsInstalled = gameState.TurnNumber - GetTurnCorpCardWasInstalled(gameState, card);
                if (roundsInstalled > 0)
                {
                    //assets that have been tutored into the game are probably unimportant
                    int agendasInHand = GetCountAgendasInHand(gameState);
                    // Example: installed five turns ago gives an expectation of 3. With 4 cards in
                    // HQ, 2 of them agendas, the 2 non-agendas fall below 3, so a non-hostile
                    // asset is suspected of being tutored in.
                    double agendaExpectation = (roundsInstalled - 2);
                    //the corp didn't just install this, and never scored anything after installing it, and i'm not ambush, and i'm not hostile, then i'm assuming a tutor
                    if (agendasInHand > 0 && gameState.HQ.Hand.Count - agendasInHand < agendaExpectation && !card.GetFinalSubtypes().Contains(Subtype.Hostile) && card.Info.Type == CardType.Asset)
                    {
                        // A suspected asset counts as obsolete if it sits in the best-protected
                        // remote, or if it holds less than one credit.
                        if (GetRemoteServerWithHighestIceAndRootProtection(gameState) == gameState.GetServerByCardInstance(card))
                        { 
                            return true;
                        }
                        if (card.Credits < 1)
                        {
                            //this is an asset being used as a credit battery
                            return true;
                        }
                    }
                }
            }
            else
            {
                throw new Exception(card.Info.Title + " is not in a state supported by IsObsolete yet");
            }

            return false;
        }

        /// <summary>
        /// Null and non-ICE cards are always false; otherwise the card-specific hint for
        /// CanGainStrength decides, defaulting to false when no hint applies.
        /// </summary>
        bool IsIceThatCanGainStrength(CGameState gameState, CardInstance iceCard)
        {
            if (iceCard == null)
                return false;
            if (iceCard.Info.Type != CardType.ICE)
                return false;
            CardSpecificHintData hintData = new CardSpecificHintData(gameState, iceCard);
            return GetSingleBoolValue(hintData, For.CanGainStrength, false);
        }

        bool IsKnownDisablerOfHostChildren(CardInstance hostParent)
        {
            //if we don't know hostparent, it's safer to keep trojan
            if (IsCardKnownToRunner(hostParent))
            {
                // Looks at the host's current StateEffects rather than its printed rules, so a
                // disabling effect only counts while it is actually applied.
                if(hostParent.StateEffects.Any(s=> s is LoseAllAbilitiesState))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as any root card is obsolete; a server with an empty root or a null server
        /// gives false.
        /// </summary>
        bool IsObsoleteBluffInstalledInServer(CGameState gameState, Server server)
        {
            if (server == null)
                return false;
            //bluff is installed NOW, pay attention to bluffs that exist NOW
            foreach(CardInstance card in server.Root)
            {
                if (IsCardObsolete(gameState, card))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Obsolescence is tested first and only for Corp-installed cards, so an exposed ambush is
        /// no longer a target. That Zone guard also keeps IsCardObsolete from throwing on cards in
        /// other zones.
        /// </summary>
        public bool IsHighValueTarget(CGameState gameState, CardInstance card)
        {
            if (card.Zone == CardInstanceZoneType.CorpInstalled && IsCardObsolete(gameState, card))
                return false;
            if (card.Info.Type == CardType.Agenda || card.GetFinalSubtypes().Contains(Subtype.Ambush)
                || card.GetFinalSubtypes().Contains(Subtype.Hostile))
                return true;
            return false;
        }

        /// <summary>
        /// A remote is critical when its root holds an agenda or a hostile card. HQ, and Archives
        /// when the backdoor chance exceeds 0.9, is critical only when every card in HQ is an
        /// agenda. An empty hand also counts as critical. R&amp;D never does.
        /// </summary>
        public bool IsServerCriticalToDefend(CGameState gameState, Server server)
        {
            if(server is RemoteServer)
            {
                return server.Root.Any(card => card.Info.Type == CardType.Agenda || card.GetFinalSubtypes().Contains(Subtype.Hostile));
            }
            else
            {
                //Also, check archives for red alert zone.
                double redActZone=0.9;
                if (server is HQ || (server is Archives && GetChanceArchivesIsBackdoorToHQ(gameState) > redActZone))
                {
                    return !gameState.HQ.Hand.Any(card => card.Info.Type != CardType.Agenda);
                }
            }
            return false;
        }

        /// <summary>
        /// Archives and remotes always give 0. Example for HQ: base limit 1, two additional
        /// accesses, hand of 2: the limit of 3 is capped to 2, so 1 extra card. For R&amp;D the
        /// limit is capped by deck size, and known non-agendas in the extra positions are
        /// subtracted. A negative difference is returned as 0.
        /// </summary>
        public int GetCountExtraCardsThatWouldBeAccessed(CGameState gameState, Server server, int additionalAccess)
        {
            if (server is Archives || server is RemoteServer)
                return 0;
            int runnerKnownAccessLimit = gameState.CalculateRandomAccessLimit(server);
            int actualLimit = runnerKnownAccessLimit + additionalAccess;
            if (server is HQ)
            {
                if (actualLimit > gameState.HQ.Hand.Count)
                    actualLimit = gameState.HQ.Hand.Count;
            }
            else if (server is RnD)
            {
                if (actualLimit > gameState.RnD.Deck.Count)
                    actualLimit = gameState.RnD.Deck.Count;
                //account for any cards being known in R&D
                int countKnownNonAgendas = 0;
                // Only the positions beyond the Runner's normal access are scanned. Example: limit
                // 1 raised to 3 checks Deck[1] and Deck[2]; if Deck[1] is a known non-agenda the
                // extra count drops from 2 to 1.
                for (int i = runnerKnownAccessLimit; i < actualLimit; i++)
                {
                    var card = gameState.RnD.Deck[i];
                    if (IsCardKnownToRunner(card) && card.Info.Type != CardType.Agenda)
                        countKnownNonAgendas++;
                }
                actualLimit -= countKnownNonAgendas;
            }
            int result = actualLimit - runnerKnownAccessLimit;
            if (result > 0)
                return result;
            return 0;
        }

        /// <summary>
        /// Gathers every physical card a run could reach: root, plus the whole hand, the whole
        /// discard, or the top 1 + cached extra-access cards of R&amp;D. It then returns, without
        /// duplicates, the card identities the knowledge stream thinks each of those might be. A
        /// null server gives an empty list.
        /// </summary>
        public List<CardInstance> GetPossibleCardsThatCouldBeAccessed(CGameState gameState, Server server)
        {
            var cardList = new List<CardInstance>();
            if (server == null)
                return cardList;
            var serverCardList = new List<CardInstance>();
            serverCardList.AddRange(server.Root);
            if (server is HQ hq)
                serverCardList.AddRange(hq.Hand);
            else if (server is Archives archives)
                serverCardList.AddRange(archives.Discard);
            else if (server is RnD rnd)
            {
                int accessLimit = 1 + GetCachedServerExtraAccessOrFallback(server);
                for (int i = 0; i < accessLimit && i < rnd.Deck.Count; i++)
                {
                    serverCardList.Add(rnd.Deck[i]);
                }
            }
            foreach (var card in serverCardList)
            {
                foreach(var possibleCard in mAiKnowledgeStream.GetPossibleCards(card, gameState).Keys.ToList())
                {
                    if(!cardList.Contains(possibleCard))
                        cardList.Add(possibleCard);
                }
            }
            return cardList;
        }

        /// <summary>
        /// Returns the highest credit trash cost among the possible identities, or 0 when none
        /// costs credits or the list is empty.
        /// </summary>
        public int GetMaxTrashCreditCostThatCouldBeAccessed(CGameState gameState, Server server)
        {
            int maxTrashCredits = 0;
            foreach(var card in GetPossibleCardsThatCouldBeAccessed(gameState, server))
            {
                int trashCredits = gameState.GetFinalCardAccessTrashCosts(card).Credits;
                if (trashCredits > maxTrashCredits)
                    maxTrashCredits = trashCredits;
            }
            return maxTrashCredits;
        }

        /// <summary>
        /// Counts cards from GetCardsInServerOrRoot that IsHighValueTarget accepts, skipping any in
        /// ignoreCards; a null server counts 0.
        /// </summary>
        public int GetCountHighValueTargetsInServer(CGameState gameState, Server server, List<CardInstance> ignoreCards = null)
        {
            if (server == null)
                return 0;
            if (ignoreCards == null)
                ignoreCards = new List<CardInstance>();
            int highValueTargetCount = 0;
            foreach(var card in server.GetCardsInServerOrRoot())
            {
                if (IsHighValueTarget(gameState, card) && !ignoreCards.Contains(card))
                    highValueTargetCount++;
            }
            return highValueTargetCount;
        }

        public int GetCountHighValueTargetsInHand(CGameState gameState, List<CardInstance> ignoreCards = null)
        {
            return GetCountHighValueTargetsInServer(gameState, gameState.HQ, ignoreCards);
        }

        /// <summary>
        /// Starts from a server-type adjustment: -1 for null, -3 for Archives, and 5 off any server
        /// other than R&amp;D that holds an obsolete bluff. For HQ it subtracts the hand size minus
        /// 2.5 per high-value target, so a hand of 5 with 2 targets adjusts by 0, while a hand of 4
        /// with none subtracts 4.
        /// </summary>
        public double GetServerContentsValue(CGameState gameState, Server finalServer)
        {
            double potential = 0;
            if (finalServer == null)
                potential = -1;
            else if (finalServer is Archives)
                potential -= 3;
            else if (finalServer is HQ)
            {
                potential -= gameState.HQ.Hand.Count - 2.5 * GetCountHighValueTargetsInHand(gameState);
            }
            else if (!(finalServer is RnD) && IsObsoleteBluffInstalledInServer(gameState, finalServer))
            {
                potential -= 5;
            }
            double runEventMultiplier = 2;
            // Builds one Activate action for each paid ability on every installed Runner card.
            // This lets the extra-potential estimate consider using them during the run.
            var extraPotential = new List<AvailableActionModel>();
            foreach (CardInstance instCard in gameState.GetInstalledRunnerCards())
            {
                foreach (var ability in instCard.GetFinalPaidAbilities())
                {
                    extraPotential.Add(new AvailableActionModel() { Type = PlayerActionType.Activate, Card1Id = instCard.InstanceID, AbilityId = ability.AbilityId });
                }
            }
            if(finalServer != null)
                potential += runEventMultiplier * GetExtraPotentialForRunOnServer(gameState, extraPotential, finalServer).Item1.Value;
            return potential;
        }

        /// <summary>
        /// Returns 0 for a null server. Otherwise it takes ICE-and-root protection and subtracts
        /// the square root of a run penalty. The penalty is ICE passes divided by ICE count, or
        /// successful runs when the server has no ICE. A penalty of 4 removes 2.
        /// </summary>
        public double GetServerCurrentProtectionValue(CGameState gameState, Server initialServer)
        {
            double protection = 0;
            if (initialServer != null)
            {
                protection += GetIceAndRootProtection(gameState,initialServer);
                //Hard-coded utility for multiple runs (how annoyed the runner gets at the server)
                double runPenalty = 0;
                if(initialServer.Ice.Count>0)
                    runPenalty = mStrategyStateCache.GetCountIcePassedProtectingServer(initialServer) / initialServer.Ice.Count;
                else
                    runPenalty = mStrategyStateCache.GetSuccessfulRunsWithInitialServer(initialServer);
                if(runPenalty>0)
                    protection -= Math.Sqrt(runPenalty);
            }
            return protection;
        }
        /// <summary>
        /// True when any installed Runner card has the given subtype among its final subtypes.
        /// </summary>
        public static bool IsCardInstalledWithSubType(CGameState gameState, Subtype subtype)
        {
            foreach (var card in gameState.GetInstalledRunnerCards())
            {
                if (card.GetFinalSubtypes().Contains(subtype))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Keeps one card id per title and drops actions on other cards that share that title. All
        /// actions on the kept id stay, and actions with Card1Id -1 are always kept. Every other id
        /// must resolve through GetInstanceFromId.
        /// </summary>
        public static List<AvailableActionModel> GetActionsWithoutDuplicateCardName(CGameState gameState, List<AvailableActionModel> actions)
        {
            var titles = new Dictionary<int, string>();
            foreach (AvailableActionModel action in actions.Where(aam => aam.Card1Id != -1))
            {
                if (!titles.ContainsKey(action.Card1Id))
                    titles[action.Card1Id] = gameState.GetInstanceFromId(action.Card1Id).Info.Title;
            }
            var uniqueCardIds = new Dictionary<string, int>();
            foreach (int id in titles.Keys)
            {
                if (!uniqueCardIds.ContainsKey(titles[id]))
                    uniqueCardIds[titles[id]] = id;
            }
            return actions.Where(aam => aam.Card1Id == -1 || uniqueCardIds.ContainsValue(aam.Card1Id)).ToList();
        }
        /// <summary>
        /// Adds the memory of installed programs judged obsolete to the effective free memory,
        /// treating them as slots that could be reclaimed.
        /// </summary>
        public int GetAvailableMemory(CGameState gameState, CardInstance cardToInstall = null, List<CardInstance> cardsToIgnoreModificationFrom = null)
        {
            if (cardsToIgnoreModificationFrom == null)
                cardsToIgnoreModificationFrom = new List<CardInstance>();
            int obsoleteProgramMemory = 0;
            foreach (CardInstance card in gameState.InstalledPrograms())
            {
                if (IsCardObsolete(gameState, card))
                {
                    obsoleteProgramMemory += card.GetFinalMemoryCost();
                }
            }
            int effectiveFreeMemory = GetEffectiveFreeMemoryForCard(gameState, cardToInstall, cardsToIgnoreModificationFrom);
            //add memory of any programs which are not useful anymore
            return obsoleteProgramMemory + effectiveFreeMemory;
        }

        /// <summary>
        /// Programs with a memory cost below 1 never exceed the limit. The card itself is passed as
        /// cardToInstall so any effect tied to it is considered.
        /// </summary>
        public bool IsMemoryExceededByInstall(CGameState gameState, CardInstance card)
        {
            int memoryCost = card.GetFinalMemoryCost();
            if (memoryCost < 1)
                return false;
            return memoryCost > GetAvailableMemory(gameState, card);
        }

        
        /// <summary>
        /// Returns the required breaker subtypes, by default fracter, decoder and killer, that no
        /// listed card covers. A listed card counts only if it is an Icebreaker. Example: a list
        /// holding one killer icebreaker yields fracter and decoder. An override list replaces the
        /// defaults entirely.
        /// </summary>
        public static List<Subtype> GetEssentialBreakerSubtypesNotInList(List<CardInstance> listToCheck, List<Subtype> overrideBreakerTypes = null)
        {
            var result = new List<Subtype>();
            var listedBreakers = new List<CardInstance>(listToCheck.Where(card => card.GetFinalSubtypes().Contains(Subtype.Icebreaker)));
            var requiredBreakerTypes = new List<Subtype>(new Subtype[] { Subtype.Fracter, Subtype.Decoder, Subtype.Killer });
            if (overrideBreakerTypes != null)
                requiredBreakerTypes = overrideBreakerTypes;
            foreach (var breakerType in requiredBreakerTypes)
            {
                if (!listedBreakers.Any(b => b.GetFinalSubtypes().Contains(breakerType)))
                    result.Add(breakerType);
            }
            return result;
        }

        public static List<Subtype> GetEssentialBreakerSubtypesNotInGripOrExclusions(CGameState gameState, List<CardInstance> exclusionCards, List<Subtype> overrideBreakerTypes = null)
        {
            var gripAndExclusions = new List<CardInstance>();
            gripAndExclusions.AddRange(gameState.Grip);
            gripAndExclusions.AddRange(exclusionCards);
            return GetEssentialBreakerSubtypesNotInList(gripAndExclusions, overrideBreakerTypes);
        }

        /// <summary>
        /// Installed cards act as the exclusions, so only subtypes missing from both grip and rig
        /// count as essential.
        /// </summary>
        public CardInstance GetBestIcebreakerFromListNotInGripOrInstalled(CGameState gameState, List<CardInstance> listCards)
        {
            return GetBestIcebreakerFromListNotInGripOrExclusions(gameState, listCards, gameState.GetInstalledCards());
        }
        /// <summary>
        /// Same as the best variant, but it keeps the list's given order instead of sorting by
        /// Runner priority.
        /// </summary>
        public CardInstance GetAnyIcebreakerFromListNotInGripOrInstalled(CGameState gameState, List<CardInstance> listCards)
        {
            return GetBestIcebreakerFromListNotInGripOrExclusions(gameState, listCards, gameState.GetInstalledCards(), false);
        }

        /// <summary>
        /// Returns the first card in the list carrying any essential subtype still missing. Failing
        /// that, it returns the first AI card in the list, provided some essential subtype is
        /// missing and no AI icebreaker sits in the grip or exclusions. Otherwise it returns null.
        /// </summary>
        public CardInstance GetBestIcebreakerFromListNotInGripOrExclusions(CGameState gameState, List<CardInstance> listCards, List<CardInstance> exclusionCards = null, bool sortCards = true)
        {
            if (exclusionCards == null)
                exclusionCards = new List<CardInstance>();
            if(sortCards)
                listCards = GetCopyOfCardListSortedByRunnerPriority(gameState, listCards);
            List<Subtype> essentialBreakerSubtypes = GetEssentialBreakerSubtypesNotInGripOrExclusions(gameState, exclusionCards);
            foreach (CardInstance card in listCards)
            {
                foreach (Subtype breaker in essentialBreakerSubtypes)
                {
                    if (card.GetFinalSubtypes().Contains(breaker))
                        return card;
                }
            }
            List<Subtype> essentialNonAIBreakerSubtypes = GetEssentialBreakerSubtypesNotInGripOrExclusions(gameState, exclusionCards, new List<Subtype>() { Subtype.AI });
            if (essentialBreakerSubtypes.Count > 0)
                if (essentialNonAIBreakerSubtypes.Count > 0)
                    foreach (CardInstance card in listCards)
                        if (card.GetFinalSubtypes().Contains(Subtype.AI))
                            return card;
            return null;
        }

        /// <summary>
        /// Collects the ICE on the highest-potential entry of ServerList; ties keep the earlier
        /// entry. When ServerList is empty, or that server has no ICE, it falls back to every
        /// installed Corp ICE.
        /// </summary>
        public List<CardInstance> GetRunnerPriorityIceList(CGameState gameState)
        {
            var result = new List<CardInstance>();
            if (ServerList.Count > 0)
            {
                var servers = ServerList.OrderByDescending(s => s.Value.Potential).Select(s=>(s.Key, s.Value.Potential)).ToList();
                double maxPotential = servers[0].Potential;
                Server maxPotentialServer = servers[0].Key;
                foreach(var potentialServer in servers)
                {
                    if(potentialServer.Potential > maxPotential)
                    {
                        maxPotential = potentialServer.Potential;
                        maxPotentialServer = potentialServer.Key;
                    }
                }
                if (maxPotentialServer.Ice.Count > 0)
                    result.AddRange(maxPotentialServer.Ice);
            }
            if (result.Count == 0)
            {
                foreach (CardInstance corpCard in gameState.GetInstalledCorpCards())
                {
                    if (corpCard.Info.Type == CardType.ICE)
                        result.Add(corpCard);
                }
            }
            return result;
        }

        /// <summary>
        /// Only the first ICE in list order that is known to the Runner and breakable by this card
        /// decides. It returns 1 if no compatible breaker for that ICE is installed, -1 if one is,
        /// and 0 when no ICE matched.
        /// </summary>
        public int GetEstimateOfRunnerCardPriority(CGameState gameState, CardInstance cardForPriority, List<CardInstance> priorityIceList)
        {
            foreach (var card in priorityIceList)
            {
                if(IsCardKnownToRunner(card))
                {
                    if (IsCompatibleBreakerForIce(gameState, cardForPriority, card, PlayerSide.Runner))
                    {
                        if (!IsCompatibleBreakerInstalled(gameState, card, null, PlayerSide.Runner))
                        {
                            return 1;
                        }
                        else
                        { 
                            return -1;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Cards estimated at -1 go to the last bucket, and cards at 0 keep their input order in
        /// the middle. Cards at 1 are inserted at the front, which reverses their order. Example:
        /// A(1), B(0), C(1), D(-1) becomes C, A, B, D.
        /// </summary>
        public List<CardInstance> GetCopyOfCardListSortedByRunnerPriority(CGameState gameState, List<CardInstance> cardsToSort)
        {
            var buffer = new List<List<CardInstance>>();
            //buffer indices: 0=priority, 1=undetermined, 2=deprioritetize
            buffer.Add(new List<CardInstance>());
            buffer.Add(new List<CardInstance>());
            buffer.Add(new List<CardInstance>());
            // The ICE list is computed once here and shared by every estimate in the loop.
            List<CardInstance> iceList = GetRunnerPriorityIceList(gameState);
            foreach (var card in cardsToSort)
            {
                int priorityEstimate = GetEstimateOfRunnerCardPriority(gameState, card, iceList);
                if (priorityEstimate < 0)
                    buffer[2].Add(card);
                else if (priorityEstimate > 0)
                    buffer[0].Insert(0, card);
                else //0=not relevant
                    buffer[1].Add(card);
            }
            var cardList = new List<CardInstance>();
            foreach (var list in buffer)
                cardList.AddRange(list);
            return cardList;
        }
    }
}
