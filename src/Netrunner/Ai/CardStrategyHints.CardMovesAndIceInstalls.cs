using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        // ====================================================================
        // === Archives functions
        public List<CardInstance> GetBestCardsToMoveFromArchivesToRnD(CGameState gameState, List<CardInstance> cardsToChooseFrom, int minCardsToMove, int maxCardsToMove= -1, bool onlyTheBest = false)
        {
            // assume if they're giving a max you're trying to stack out ice (e.g. archives or R&D interface)
            if (maxCardsToMove < 0)
            {
                // A negative max (the default) means exactly minCardsToMove cards.
                maxCardsToMove = minCardsToMove;
            }

            if (maxCardsToMove < minCardsToMove)
            {
                throw new System.Exception("maxCardsToMove cannot be less than minCardsToMove");
            }

            if (cardsToChooseFrom.Count < minCardsToMove)
            {
                throw new System.Exception("cardsToChooseFrom must contain at least minCardsToMove");
            }

            // Reached with a max of zero only when min is also zero, since the checks above reject
            // max below min.
            if (maxCardsToMove < 1)
            {
                return new List<CardInstance>();
            }

            // Works on a copy so the caller's list is never changed.
            List<CardInstance> remainingCardOptions = cardsToChooseFrom.ToList();
            List<CardInstance> bestCards = new List<CardInstance>();

            // Always find the best cards for the minimum
            while (bestCards.Count < minCardsToMove)
            {
                // The count check above guarantees enough candidates for every pick of the
                // minimum.
                CardInstance bestCard = GetBestCardToMoveFromArchivesToRnD(gameState, remainingCardOptions);
                bestCards.Add(bestCard);
                remainingCardOptions.Remove(bestCard);
            }

            // Try to find the best cards for the maximum
            CardInstance maybeBestCardOnTopOfArchives = GetBestCardToMoveFromArchivesToRnDOrNull(gameState, remainingCardOptions, onlyTheBest);

            // Keep adding cards to top of R&D as long as they have good reasons
            while (maybeBestCardOnTopOfArchives != null && bestCards.Count < maxCardsToMove)
            {
                bestCards.Add(maybeBestCardOnTopOfArchives);
                remainingCardOptions.Remove(maybeBestCardOnTopOfArchives);
                maybeBestCardOnTopOfArchives = GetBestCardToMoveFromArchivesToRnDOrNull(gameState, remainingCardOptions, onlyTheBest);
            }

            return bestCards;
        }

        // ====================================================================
        // === HQ functions
        public List<CardInstance> GetBestCardsToMoveFromHQToRnD(CGameState gameState, List<CardInstance> cardsToChooseFrom, bool willShuffle, int minCardsToMove, int maxCardsToMove = -1)
        {
            if (maxCardsToMove < 0)
            {
                maxCardsToMove = minCardsToMove;
            }

            if (maxCardsToMove < minCardsToMove)
            {
                throw new System.Exception("maxCardsToMove cannot be less than minCardsToMove");
            }

            if (cardsToChooseFrom.Count < minCardsToMove)
            {
                throw new System.Exception("cardsToChooseFrom must contain at least minCardsToMove");
            }

            if (maxCardsToMove < 1)
            {
                return new List<CardInstance>();
            }

            // Copied so sorting and removal leave the caller's list intact.
            List<CardInstance> remainingCardOptions = cardsToChooseFrom.ToList();
            List<CardInstance> bestCards = new List<CardInstance>();

            // && binds tighter than ||, so this reads as (run initiation and the server to protect
            // is HQ) or the run server is HQ; the second test holds in any run state.
            bool isRunOnHQ = gameState.RunState == RunState.Initiation_Announce && GetServerToProtect(gameState) is HQ || GetRunServer(gameState) is HQ;

            bool hasServerToProtect = willShuffle || isRunOnHQ;

            // Sort so that agenda points are first.
            // Agendas are only finishable in HQ so if you can protect server
            // AND there is an agenda in hand, you want to top deck the agenda
            remainingCardOptions = remainingCardOptions.OrderByDescending(c => c.GetFinalAgendaPoints()).ToList();

            if (hasServerToProtect)
            {
                // Move agendas to top first
                while (bestCards.Count < maxCardsToMove &&
                    (remainingCardOptions.Count(c => c.Info.Type == CardType.Agenda) > 1 || remainingCardOptions.Any(c => c.Info.Type == CardType.Agenda) && isRunOnHQ))
                {
                    // The list is sorted by final agenda points, descending, so the
                    // highest-scoring agenda goes first.
                    var card = remainingCardOptions.First(c => c.Info.Type == CardType.Agenda);
                    remainingCardOptions.Remove(card);
                    bestCards.Add(card);
                }
            }
            else
            {
                // Only mill non-agendas. Note that us having a 'best card' for the min
                // is asserted above as cardsToChooseFrom > minCardsToMove
                while (remainingCardOptions.Count > minCardsToMove && remainingCardOptions.Any(c => c.Info.Type == CardType.Agenda))
                {
                    remainingCardOptions.Remove(remainingCardOptions.First(c => c.Info.Type == CardType.Agenda));
                }
            }

            var cardOnTopOfRndFromHand = GetBestNonAgendaCardToMoveToHQOrNull(gameState, remainingCardOptions);

            // There is no reason to pre-top-deck and have to draw it again next turn if we are shuffling or preparing for a run
            while (bestCards.Count + remainingCardOptions.Count > minCardsToMove && cardOnTopOfRndFromHand != null)
            {
                remainingCardOptions.Remove(cardOnTopOfRndFromHand);
                cardOnTopOfRndFromHand = GetBestNonAgendaCardToMoveToHQOrNull(gameState, remainingCardOptions);
            }

            bestCards.AddRange(remainingCardOptions);

            return bestCards;
        }

        public CardInstance GetBestNonAgendaCardToMoveToHQOrNull(CGameState gameState, List<CardInstance> cardsToChooseFrom, bool onlyTheBest = false)
        {
            if (cardsToChooseFrom.Count == 0)
            {
                return null;
            }

            List<CardInstance> cardsToMaybeTopDeck = new List<CardInstance>();

            // Only suggest the same card once
            foreach (CardInstance card in cardsToChooseFrom)
            {
                // Keeps the first instance of each title, so later checks see each title once.
                if (!cardsToMaybeTopDeck.Any(c => c.Info.Title == card.Info.Title))
                {
                    cardsToMaybeTopDeck.Add(card);
                }
            }

            // The checks below run in a fixed priority order, and the first match wins: fast
            // advance now, tag punishment (only while Tags is above zero), damage operation, then
            // fast advance later.
            foreach (CardInstance card in cardsToMaybeTopDeck)
            {
                if (IsCardUsefulFor(gameState, card, For.FastAdvanceNow))
                {
                    return card;
                }
            }

            if (gameState.Tags > 0)
            {
                foreach (CardInstance card in cardsToMaybeTopDeck)
                {
                    if (IsCardUsefulFor(gameState, card, For.TagPunishment))
                    {
                        return card;
                    }
                }
            }

            foreach (CardInstance card in cardsToMaybeTopDeck)
            {
                if (IsCardUsefulFor(gameState, card, For.DamageOperation))
                {
                    return card;
                }
            }

            foreach (CardInstance card in cardsToMaybeTopDeck)
            {
                if (IsCardUsefulFor(gameState, card, For.FastAdvanceLater))
                {
                    return card;
                }
            }

            // Most of the following priorities are economy oriented, i.e. play it or install it, only if you can't break even on clicks do you topdeck
            if (onlyTheBest)
            {
                // With onlyTheBest, only the priority matches above count, and the economy
                // fallbacks are skipped.
                return null;
            }

            // Events map to a play action and every other type to a corp install. These models
            // exist only to be ranked and carry no server.
            List<AvailableActionModel> availableActions = cardsToMaybeTopDeck.Select(c => new AvailableActionModel
            {
                Type = c.Info.Type == CardType.Event ? PlayerActionType.PlayEventOrOp : PlayerActionType.InstallCorp,
                Card1Id = c.InstanceID,
            }).ToList();

            // No cash =(
            if (!IsSufficientEconomy(gameState, PlayerSide.Corporation))
            {
                AvailableActionModel bestCreditAction = GetBestCreditEconomyActionOrNull(gameState, availableActions);
                if (bestCreditAction != null)
                {
                    return gameState.GetInstanceFromId(bestCreditAction.Card1Id);
                }
            }

            AvailableActionModel bestActionForTopDeck = GetBestActions(gameState, availableActions
                .Where(aam => aam.Type == PlayerActionType.PlayEventOrOp).ToList())
                .FirstOrDefault();
            if (bestActionForTopDeck != null)
            {
                return gameState.GetInstanceFromId(bestActionForTopDeck.Card1Id);
            }

            // YOLO just draw some ice
            if (GetAffordableIce(gameState).Count() < 1)
            {
                List<CardInstance> yoloIceCardsToAfford = GetAffordableIce(gameState, null, cardsToMaybeTopDeck);
                if (yoloIceCardsToAfford.Count > 0)
                {
                    return yoloIceCardsToAfford[0];
                }
            }

            // Falls back to the first card of the original, non-deduplicated list, whatever its
            // type. So with onlyTheBest false, null comes only from an empty list.
            return cardsToChooseFrom[0];
        }

        // === Move 1 (and only 1) card function
        public CardInstance GetBestCardToMoveFromArchivesToHQ(CGameState gameState, List<CardInstance> cardsToChooseFrom, Server serverUnderThreat = null, bool allowNull = false)
        {
            // Empty input returns null even when allowNull is false.
            if (cardsToChooseFrom.Count < 1)
            {
                return null;
            }

            bool requireNonNull = !allowNull;

            // Dedup
            List<CardInstance> copyOfCards = new List<CardInstance>();
            foreach (CardInstance card in cardsToChooseFrom)
            {
                if (!copyOfCards.Exists(c => c.Info.Title == card.Info.Title))
                {
                    copyOfCards.Add(card);
                }
            }

            if (serverUnderThreat is HQ)
            {
                // With HQ threatened and an agenda in hand, a card must always be returned, even
                // if the caller allowed null.
                if (gameState.HQ.Hand.Any(c => c.Info.Type == CardType.Agenda))
                {
                    requireNonNull = true;

                    // Try and snare!
                    if (gameState.CorpCredits >= 4)
                    {
                        foreach (CardInstance card in copyOfCards)
                        {
                            // Matched on the exact title string, and only when the corp has at
                            // least 4 credits.
                            if (card.Info.Title == "Snare!")
                            {
                                return card;
                            }
                        }
                    }

                    return GetBestNonAgendaCardToMoveToHQOrNull(gameState, copyOfCards);
                }
            }

            // Area where agenda points matter less, because you can only score them in HQ
            if (copyOfCards.Any(c => c.Info.Type == CardType.Agenda))
            {
                // Any agenda in the list wins outright, ranked by printed agenda points rather
                // than final points.
                return copyOfCards.Where(c => c.Info.Type == CardType.Agenda).OrderByDescending(c => c.Info.AgendaPoints).First();
            }

            bool hasExistingAgenda = gameState.GetInstalledCorpCards().Any(c => c.Info.Type == CardType.Agenda);
            List<CardInstance> cardsBetterThanAModel = new List<CardInstance>();

            // Make sure to counter existing agenda before opening up a new one
            if (hasExistingAgenda)
            {
                foreach (CardInstance card in copyOfCards)
                {
                    if (IsCardUsefulFor(gameState, card, For.FastAdvanceNow))
                    {
                        // Fast-advance cards are staged only while an agenda is installed. They go
                        // in before damage operations, so they are tried first. A card matching
                        // both is staged twice.
                        cardsBetterThanAModel.Add(card);
                    }
                }
            }

            // Breaking a run is better than a general purpose fast advance card
            foreach (CardInstance card in copyOfCards)
            {
                if (IsCardUsefulFor(gameState, card, For.DamageOperation))
                {
                    cardsBetterThanAModel.Add(card);
                }
            }

            // Stage those cards and see if anything needs to be played
            RequestBase currentRequest = gameState.HACK_GetGameSession().GetCurrentRequest();
            // Cards are simulated only when the live request is a card choice. Otherwise the
            // staged list falls through to the fallbacks below.
            if (currentRequest is ChooseCardsRequest currentChooseRequest)
            {
                foreach (CardInstance card in cardsBetterThanAModel)
                {
                    ChooseCardsResponse fakeResponse = new ChooseCardsResponse
                    {
                        ChosenCards = new List<int> { card.InstanceID }
                    };

                    if (currentChooseRequest.IsSatisfiedBy(fakeResponse, gameState.HACK_GetGameSession()))
                    {
                        // The simulation runs on a copy so the live session and its pending
                        // request are left untouched.
                        GameSession sessionCopy = gameState.HACK_GetGameSession().CreateCopy();
                        sessionCopy.SubmitResponse(fakeResponse);

                        // Passes priority for as long as it is offered and stops at the first
                        // request that does not offer it.
                        while (sessionCopy.GetCurrentRequest() != null)
                        {
                            if (sessionCopy.GetCurrentRequest() is AvailableActionsRequest aar && aar.Actions.Exists(aam => aam.Type == PlayerActionType.PassPriority))
                            {
                                sessionCopy.SubmitResponse(new AvailableActionsResponse
                                {
                                    ChosenAction = new AvailableActionModel
                                    {
                                        Type = PlayerActionType.PassPriority
                                    }
                                });
                            }
                            else
                            {
                                break;
                            }
                        }

                        // If there's still a request remaining, it must be pertinent to the card
                        if (sessionCopy.GetCurrentRequest() is AvailableActionsRequest aar2)
                        {
                            // A pending action that names a card with the same title means the
                            // card can be used right away. Matching is by title, not instance, so
                            // any copy counts.
                            if (aar2.Actions.Exists(aam => sessionCopy.GameState.GetInstanceFromId(aam.Card1Id)?.Info.Title == card.Info.Title))
                            {
                                return card;
                            }
                        }
                    }
                }
            }

            // May as well hit something, whiff cards aren't doing anything valuable right now
            if (requireNonNull && cardsBetterThanAModel.Count > 0)
            {
                return cardsBetterThanAModel.First();
            }

            foreach (CardInstance card in copyOfCards)
            {
                if (IsCardUsefulFor(gameState, card, For.FastAdvanceLater))
                {
                    return card;
                }
            }

            // Reached only when the caller allowed null and HQ was not threatened with an agenda
            // in hand.
            if (!requireNonNull)
            {
                return null;
            }

            return copyOfCards[0];
        }

        public CardInstance GetBestCardToMoveFromArchivesToHQOrNull(CGameState gameState, List<CardInstance> cardsToChooseFrom, Server serverUnderThreat = null)
        {
            return GetBestCardToMoveFromArchivesToHQ(gameState, cardsToChooseFrom, serverUnderThreat, true); // always allow null
        }

        // === Move up to max cards function
        public List<CardInstance> GetBestCardsToMoveFromArchivesToHQ(CGameState gameState, List<CardInstance> cardsToChooseFrom, int min, int max, Server serverUnderThreat = null)
        {
            // Returns an empty list for empty input even when min is above zero. The result can
            // also fall short of min once options run out.
            if (max < 1 || cardsToChooseFrom.Count < 1)
            {
                return new List<CardInstance>();
            }

            List<CardInstance> bestArchivesToHQCards = new List<CardInstance>();
            List<CardInstance> remainingOptions = new List<CardInstance>(cardsToChooseFrom);

            CardInstance cardChoice = null;
            do
            {
                if (bestArchivesToHQCards.Count < min)
                {
                    // Until min is reached, the non-null variant is used so each pick yields a
                    // card. After that, a null pick ends the loop.
                    cardChoice = GetBestCardToMoveFromArchivesToHQ(gameState, remainingOptions, serverUnderThreat, false);
                }
                else
                {
                    cardChoice = GetBestCardToMoveFromArchivesToHQOrNull(gameState, remainingOptions, serverUnderThreat);
                }

                if (cardChoice != null)
                {
                    bestArchivesToHQCards.Add(cardChoice);
                    remainingOptions.Remove(cardChoice);
                }
            } while (cardChoice != null && bestArchivesToHQCards.Count < max && remainingOptions.Count > 0);

            return bestArchivesToHQCards;
        }

        // ====================================================================
        // === Server functions
        public AvailableActionModel GetBestInstallCorpFromZoneOrNull(CGameState gameState, List<AvailableActionModel> availableActionModels, CardInstanceZoneType cardInstanceZoneType)
        {
            // Logic flow:
            //   1. If you can install a card for free, install it on remote where it creates highest protection
            //   2. Return the most expensive NEW card regardless of trash status or credit

            // First find a 'free' install and maximize that
            // Exclude ICE that isn't rezzable
            List<CardInstance> costAgnosticInstallCards = availableActionModels
                .Where(aam =>
                    aam.Type == PlayerActionType.InstallCorp &&
                    gameState.GetInstanceFromId(aam.Card1Id)?.Info.Type == CardType.ICE &&
                    (aam.IgnoreAllCosts || aam.IgnoreInstallCosts)
                )
                .Select(aam => gameState.GetInstanceFromId(aam.Card1Id))
                .ToList();

            // Check if you can actually rez any of these for free
            List<int> freeInstallCardIds = costAgnosticInstallCards
                .Where(c => gameState.CanPayCosts(c, gameState.GetRezCost(c), SpendingType.Rez, PlayerSide.Corporation) && IsIceWorthRezzing(gameState, c, GetRunServer(gameState)))
                .Select(c => c.InstanceID).Distinct().ToList();

            if (freeInstallCardIds.Count > 0)
            {
                // Ascending protection puts the weakest-protected server first. Ties go to the
                // card with the higher printed cost. This free pick is not limited to the
                // requested zone.
                return availableActionModels                 // sort highest on server
                    .Where(aam => freeInstallCardIds.Contains(aam.Card1Id)) // only getting the "free" cards
                    .OrderBy(aam => GetCachedServerProtectionOrFallback(gameState.GetServerByID(aam.ServerId)))
                    .ThenByDescending(aam => gameState.GetInstanceFromId(aam.Card1Id)?.Info.Cost ?? 0) // then maximize the card if it ends up on a tie
                    .First();
            }

            // Exclude installing old (trash) cards on purpose unless you're installing it in HQ

            // Hack. You can't identify a trashed card once moved to archives and your install command only has instance IDs
            bool canCheckTrashStatus = false;
            // Inhibit is set only for installs from HQ, where instance IDs still identify the
            // card.
            if (cardInstanceZoneType == CardInstanceZoneType.HQ)
            {
                canCheckTrashStatus = true;
            }

            // Assumes every InstallCorp action's Card1Id resolves to an instance, because Zone is
            // read without a null check.
            List<AvailableActionModel> installableActionModels = availableActionModels
                .Where(aam => aam.Type == PlayerActionType.InstallCorp && gameState.GetInstanceFromId(aam.Card1Id).Zone == cardInstanceZoneType)
                .ToList();

            // Identical titles would rank identically, so one action per name is kept.
            List<AvailableActionModel> uniqueActions = GetActionsWithoutDuplicateCardName(gameState, installableActionModels);

            // Find the highest action
            return  uniqueActions.Count > 0 ? GetRankedCorpInstallOptions(gameState, uniqueActions, new RankedInstallFlags { Inhibit = canCheckTrashStatus }).FirstOrDefault()?.Action : null;
        }

        public AvailableActionModel GetBestInstallCorpFromHQOrPassPriority(CGameState gameState, List<AvailableActionModel> availableActionModels)
        {
            AvailableActionModel maybeHqInstall = GetBestInstallCorpFromZoneOrNull(gameState, availableActionModels, CardInstanceZoneType.HQ);
            if (maybeHqInstall != null)
            {
                return maybeHqInstall;
            }

            // First throws if no PassPriority action is offered, so callers must include one.
            return availableActionModels.First(aam => aam.Type == PlayerActionType.PassPriority);
        }

        public List<LabelledAction> GetIceInstallOptions(CGameState gameState, List<AvailableActionModel> legalOptions, Server serverToInstallTo = null, RankedInstallFlags rankedInstallFlags = new RankedInstallFlags(), Action<string> logFunc = null)
        {
            // Since you can't check which instance card in a zone in an ICE install is going to (corp either installs from HQ, or installs any card from archives),
            // You need to check which server a card card can go into. If it can go into a server, install it there, and equivalently in the future, if it can't
            // then ignore it.

            List<LabelledAction> currentCorpInstallOptions = new List<LabelledAction>();

            // Get card instances for future reference
            List<CardInstance> cardsInInstallOptionsForFilteringLater = new List<CardInstance>();
            foreach (AvailableActionModel action in legalOptions)
            {
                if (action.Type == PlayerActionType.InstallCorp)
                {
                    var card = gameState.GetInstanceFromId(action.Card1Id);
                    // Each instance is kept once, and actions excluded for no particular purpose
                    // are dropped.
                    if (card.IsIce && !cardsInInstallOptionsForFilteringLater.Contains(card) && !IsActionExcluded(gameState, legalOptions, action, new List<For>()))
                    {
                        // Parsed as (new server and no target) or (target given and the action's
                        // server is the target). A ServerId of -1 stands for a new server.
                        if (action.ServerId == -1 && serverToInstallTo == null || serverToInstallTo != null && gameState.GetServerByID(action.ServerId) == serverToInstallTo)
                        {
                            cardsInInstallOptionsForFilteringLater.Add(card);
                        }
                    }
                }
            }

            // The cast lets the ternary mix a Server and a string.
            logFunc?.Invoke($"ICE cards that could be installed in {(serverToInstallTo != null ? (object)serverToInstallTo : "new server")}: {string.Join(", ", cardsInInstallOptionsForFilteringLater)}");

            bool preferNotNewEmpty = true;
            if (GetHighValueTargetServer(gameState) != null)
            {
                // With a high-value target installed, ice goes next to the threat instead of into
                // a new empty server.
                preferNotNewEmpty = false; // install immediately next to where threat is on a new enemy front
                logFunc?.Invoke($"Prefer not new empty, a HVT is installed");
            }
            else if (gameState.GetRemainingClicks(PlayerSide.Corporation) < 2)
            {
                preferNotNewEmpty = false;
                logFunc?.Invoke($"Prefer not new empty, too few clicks left");
            }

            // Must match the ServerId convention used in the filter above, or FirstOrDefault finds
            // no action.
            int serverId = serverToInstallTo != null ? serverToInstallTo.InstanceID : -1;
            // Affordable ice is listed only for a given target or when a new empty server is
            // preferred. It always comes before unaffordable ice, so callers taking the first
            // option get an affordable one.
            if (serverToInstallTo != null || preferNotNewEmpty)
            {
                // We'll treat all normal ice refreshes (i.e. including archangel on remote) as ones we can afford and add them first
                List<CardInstance> affordableIce = GetAffordableIce(gameState, serverToInstallTo, cardsInInstallOptionsForFilteringLater);
                logFunc?.Invoke($"Affordable ice: {string.Join(", ", affordableIce)}");

                for (int i = 0; i < affordableIce.Count; i++)
                {
                    currentCorpInstallOptions.Add(new LabelledAction(legalOptions.FirstOrDefault(action => action.Card1Id == affordableIce[i].InstanceID && action.ServerId == serverId), "GetIceInstallOptions affordable ice"));
                }
            }

            // We still want to also add the non-affordable ice presuming we're in new central server mode
            if (!rankedInstallFlags.PriorityOnly)
            {
                List<CardInstance> notAffordableIce = GetNotAffordableIce(gameState, serverToInstallTo, cardsInInstallOptionsForFilteringLater);
                logFunc?.Invoke($"Not affordable ice: {string.Join(", ", notAffordableIce)}");

                for (int i = 0; i < notAffordableIce.Count; i++)
                {
                    currentCorpInstallOptions.Add(new LabelledAction(legalOptions.FirstOrDefault(action => action.Card1Id == notAffordableIce[i].InstanceID && action.ServerId == serverId), "GetIceInstallOptions not affordable ice"));
                }
            }

            return currentCorpInstallOptions;
        }
    }
}
