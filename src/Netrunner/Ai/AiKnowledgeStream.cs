/*
 * Tracks, from the runner's point of view, a probability table of which corp card title could be
 * in each card slot of each zone, and updates it from game events. Each Zone holds a list of
 * slots, and each slot maps a title to one probability per copy of that title; mAllCardTitles
 * lists one entry per copy, so its counts are the copy totals. Event methods such as CardCreated,
 * CardMoved, CardsSwapped, CardSeen, CardAdvanced and DeckShuffled edit slots, prune titles
 * through ApplyRestrictions, then call Normalize so each slot sums to 1 and each title sums to its
 * copy count across all slots. GetCardTypeProbabilities, GetPossibleCards and IsCardKnown read the
 * same table. Slots are found by index, so the table stays aligned with the game only while every
 * tracked move is reported; CardMoved, CardsSwapped and DeckShuffled throw when a slot or count no
 * longer matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using UnityEngine;

namespace Netrunner.Ai
{
    public class AiKnowledgeStream : IAIKnowledgeEventStream
    {
        /// <summary>
        /// Number of alternating slot and title passes that Normalize runs per call; the passes
        /// move toward both totals but need not reach them exactly.
        /// </summary>
        private const int SOLVER_ITERATIONS = 10;

        /// <summary>
        /// Every tracked zone, found by GetZone through a linear search and created on first
        /// request; no zone is ever removed.
        /// </summary>
        private readonly List<Zone> mZones = new List<Zone> {
        };
        /// <summary>
        /// Card type per title, filled from the starting deck and hand and from CardCreated;
        /// Normalize walks its keys as the set of distinct titles.
        /// </summary>
        private readonly Dictionary<string, CardType> mCardTypesByTitle = new Dictionary<string, CardType>();
        /// <summary>
        /// Whether a title can be advanced, recorded the first time the title is seen; CardAdvanced
        /// uses it to drop titles that cannot be advanced.
        /// </summary>
        private readonly Dictionary<string, bool> mCardCanBeAdvancedByTitle = new Dictionary<string, bool>();
        /// <summary>
        /// One entry per copy of each corp card, so a title that appears three times counts as
        /// three copies; CardCreated appends a copy and nothing removes one.
        /// </summary>
        private readonly List<string> mAllCardTitles = new List<string> {

        };

        /// <summary>
        /// Get the existing zone representing the type, server and restriction, if any, or create a new one.
        /// The server is only compared for corp installed zones.
        /// </summary>
        /// <param name="cardInstanceZoneType">The type of zone</param>
        /// <param name="server">The server it is attached to</param>
        /// <param name="restriction">The card type restriction for cards in this zone</param>
        /// <returns>The matching or newly created zone</returns>
        private Zone GetZone(CardInstanceZoneType cardInstanceZoneType, Server server, ZoneRestriction restriction)
        {
            // The server only takes part in the match for corp installed zones, so other zone
            // types can be looked up with a null server, as DeckShuffled does; installed zones are
            // also split by restriction, so one server can have an ICE zone and a separate root
            // zone.
            Zone zone = mZones.FirstOrDefault(zone =>
                zone.Type == cardInstanceZoneType &&
                (cardInstanceZoneType != CardInstanceZoneType.CorpInstalled || zone.Server.InstanceID == server.InstanceID) &&
                restriction == (zone.Restriction)
            );
            // A missing zone is created empty and kept, so any lookup, even one from PrintZone,
            // adds the zone to the table.
            if (zone == null)
            {
                Zone newZone = new Zone(cardInstanceZoneType, server, restriction);
                mZones.Add(newZone);
                zone = newZone;
            }
            return zone;
        }

        /// <summary>
        /// Adds slotCount slots to the unrestricted zone, each holding every copy of every title at
        /// 1/N, where N is the total number of copies. With copies A, A, B (N = 3), each slot gets
        /// A: [1/3, 1/3] and B: [1/3], which sums to 1.
        /// </summary>
        private void SetStartingZoneData(CardInstanceZoneType cardInstanceZoneType, Server server, int slotCount)
        {
            float initialValue = 1f / mAllCardTitles.Count;
            List<Entries> entries = GetZone(cardInstanceZoneType, server, ZoneRestriction.Unrestricted).Data;
            for (int i = 0; i < slotCount; i++)
            {
                Entries slotEntries = new Entries();
                foreach (string cardTitle in mAllCardTitles)
                {
                    // mAllCardTitles repeats a title once per copy, so a repeated title appends to
                    // its list instead of replacing it, which gives one probability per copy.
                    if (slotEntries.Has(cardTitle))
                    {
                        slotEntries.Add(cardTitle, initialValue);
                    }
                    else
                    {
                        slotEntries.Set(cardTitle, new List<float>() { initialValue });
                    }
                }
                entries.Add(slotEntries);
            }
        }

        /// <summary>
        /// Picks which installed sub-zone a corp card belongs to from its type: ICE goes to
        /// OnlyIce, an upgrade in a central server goes to OnlyUpgrades, and assets, agendas and
        /// any other installed type go to UpgradesOneAssetOrAgenda. Zones other than corp installed
        /// are always unrestricted. Callers pass the card's real type, so a later lookup must use
        /// the same type the card was filed under.
        /// </summary>
        private static ZoneRestriction GetRestriction(CardInstanceZoneType cardInstanceZoneType, Server server, CardType cardType)
        {
            if (cardInstanceZoneType == CardInstanceZoneType.CorpInstalled)
            {
                if (cardType == CardType.ICE)
                {
                    return ZoneRestriction.OnlyIce;
                }
                else if (cardType == CardType.Asset || cardType == CardType.Agenda)
                {
                    return ZoneRestriction.UpgradesOneAssetOrAgenda;
                }
                else if (cardType == CardType.Upgrade && server is CentralServer)
                {
                    return ZoneRestriction.OnlyUpgrades;
                }
                else
                {
                    return ZoneRestriction.UpgradesOneAssetOrAgenda;
                }
            }
            else
            {
                return ZoneRestriction.Unrestricted;
            }
        }


        public AiKnowledgeStream(CGameState startingState)
        {
            // Assume a known list of card subset to each deck
            // This might technically be cheating but we can still inform ourselves 
            // about installed cards perfectly, so we'll pretend that's what we did!
            foreach (CardInstance card in startingState.RnD.Deck)
            {
                // These dictionaries are keyed by title, so repeated copies overwrite the same
                // type and advance entries, while mAllCardTitles gets one entry per copy.
                mCardTypesByTitle[card.Info.Title] = card.Info.Type;
                mCardCanBeAdvancedByTitle[card.Info.Title] = card.GetFinalCanBeAdvanced();
                mAllCardTitles.Add(card.Info.Title);
            }
            foreach (CardInstance card in startingState.HQ.Hand)
            {
                mCardTypesByTitle[card.Info.Title] = card.Info.Type;
                mCardCanBeAdvancedByTitle[card.Info.Title] = card.GetFinalCanBeAdvanced();
                mAllCardTitles.Add(card.Info.Title);
            }

            // Initial state is assume drawn randomly from total library
            SetStartingZoneData(CardInstanceZoneType.RnD, startingState.RnD, startingState.RnD.Deck.Count);
            // No Normalize call follows because the uniform start already meets both totals: with
            // N copies spread over N slots (the deck plus the hand), each slot sums to 1 and a
            // title with k copies sums to k × (1/N) × N = k. Archives has no zone until an event
            // creates one.
            SetStartingZoneData(CardInstanceZoneType.HQ, startingState.HQ, startingState.HQ.Hand.Count);
        }

        /// <summary>
        /// Shared final step of every card creation, move and swap: it re-mixes HQ, or face-down
        /// Archives, when the card lands there, prunes the destination zone by its restriction and
        /// renormalises the whole table. A negative sourceProbability, which is the default, marks
        /// a call from CardCreated and only changes the log text.
        /// </summary>
        private void FinaliseCardMove(CardInstance destinationCard, Zone destinationZone, CardInstanceZoneType destinationZoneType, int destinationZoneIndex, float sourceProbability=-1f)
        {
            // ARCHIVES KNOWLEDGE IS SHUFFLED
            // HQ KNOWLEDGE IS SHUFFLED
            if (destinationZoneType == CardInstanceZoneType.HQ)
            {
                Utilities.Log("Keeping HQ knowledge mixed by calling DeckShuffled from CardMoved:");
                // DeckShuffled compares the HQ slot count against the live hand, so the new slot
                // must already be in place before this call.
                DeckShuffled(CardInstanceZoneType.HQ, destinationCard.GameState.HQ.Hand);
            }
            else if (destinationZoneType == CardInstanceZoneType.Archives && !destinationCard.CanBeSeenByPlayer(PlayerSide.Runner))
            {
                Utilities.Log("Keeping Archives facedown knowledge mixed by calling DeckShuffled from "+(sourceProbability<0f?"CardCreated":"CardMoved")+":");
                DeckShuffled(CardInstanceZoneType.Archives, destinationCard.GameState.Archives.Discard);
            }

            // Apply type restrictions
            ApplyRestrictions(destinationZone);
            // Normalize runs over every zone, not just the destination, because title totals tie
            // all zones together.
            Normalize();
            // Reads the first copy's value for the card's title at its new slot, only for the log
            // line that follows.
            float destinationAfterNormalize = destinationZone.Data[destinationZoneIndex].Probabilities(destinationCard.Info.Title)[0];
            Utilities.Log($"[{(sourceProbability<0f?"N/A":sourceProbability.ToString("F3"))} => {destinationAfterNormalize:F3}]");
        }

        /// <summary>
        /// Records a newly created corp card as one more copy of its title and inserts a slot that
        /// is certain to be that title.
        /// </summary>
        public void CardCreated(CardInstance card, CardInstanceZoneType zoneType, int index, Server server)
        {
            Utilities.Log($"CardCreated {card} {zoneType} {index}");
            if (card.Info.Side != PlayerSide.Corporation)
            {
                return; // Only corp cards are tracked
            }

            ZoneRestriction restriction = GetRestriction(zoneType, server, card.Info.Type);
            Zone zone = GetZone(zoneType, server, restriction);

            if (index == -1)
            {
                // Index -1 appends the new slot at the end of the zone.
                index = zone.Data.Count;
            }

            string cardTitle = card.Info.Title;
            mCardTypesByTitle[cardTitle] = card.Info.Type;
            if (!mCardCanBeAdvancedByTitle.ContainsKey(cardTitle))
            {
                mCardCanBeAdvancedByTitle[cardTitle] = card.GetFinalCanBeAdvanced();
            }
            mAllCardTitles.Add(cardTitle);
            // The new copy is added before counting, so the first appearance of a title gives one
            // copy.
            float numTotalPossibleCopies = mAllCardTitles.Count(t => t == cardTitle);

            foreach (Zone z in mZones)
            {
                foreach (Entries entries in z.Data)
                {
                    // Any existing copies of this card are now uncertain
                    if (entries.Has(cardTitle))
                    {
                        float totalProbability = 0f;
                        foreach (float probability in entries.Probabilities(cardTitle))
                        {
                            totalProbability += probability;
                        }
                        // Each slot keeps its total weight for the title but spreads it over one
                        // more copy: a slot holding A: [0.5] becomes A: [0.25, 0.25] when a second
                        // A is created.
                        float newCardTitleProbability = totalProbability/ numTotalPossibleCopies;
                        var newProbabilities = new List<float>();
                        for (int i = 0; i < numTotalPossibleCopies; i++)
                        {
                            newProbabilities.Add(newCardTitleProbability);
                        }
                        entries.Set(cardTitle, newProbabilities);
                    }
                }
            }

            // The new card's values are known exactly from where it spawns
            Entries knownCardEntries = new Entries();
            // The new slot holds only this title, with one value of 1/n per copy, so it sums to 1
            // and counts as certain wherever a single-title slot is treated as known.
            knownCardEntries.Set(cardTitle, new List<float>());
            for (int i = 0; i < numTotalPossibleCopies; i++)
            {
                knownCardEntries.Add(cardTitle, 1f/numTotalPossibleCopies);
            }

            // Do the actual acquisition at the end
            zone.Data.Insert(index, knownCardEntries);
            // Finalising runs after the insert so that any HQ or Archives re-mix sees the zone at
            // its new size.
            FinaliseCardMove(card, zone, zoneType, index);
        }

        /// <summary>
        /// Exchanges the tracked slots of two corp cards; only cardA's side is checked before
        /// tracking goes ahead.
        /// </summary>
        public void CardsSwapped(CardInstance cardA, CardInstanceZoneType zoneTypeA, int zoneIndexA, Server serverA, CardInstance cardB, CardInstanceZoneType zoneTypeB, int zoneIndexB, Server serverB)
        {
            Utilities.Log($"CardSwapped {cardA} {zoneTypeA} {zoneIndexA} {serverA} <=> {cardB} {zoneTypeB} {zoneIndexB} {serverB}");
            if (cardA.Info.Side != PlayerSide.Corporation)
            {
                return; // Only corp cards are tracked
            }

            // Source zones use each card's own type at its current place, and destination zones
            // use each card's type at the other card's place, so a card can land in a zone with a
            // different restriction.
            ZoneRestriction restrictionA = GetRestriction(zoneTypeA, serverA, cardA.Info.Type);
            ZoneRestriction restrictionB = GetRestriction(zoneTypeB, serverB, cardB.Info.Type);
            Zone zoneA = GetZone(zoneTypeA, serverA, restrictionA);
            Zone zoneB = GetZone(zoneTypeB, serverB, restrictionB);

            int sourceIndexA = zoneIndexA;
            int sourceIndexB = zoneIndexB;
            ZoneRestriction destinationRestrictionA = GetRestriction(zoneTypeB, serverB, cardA.Info.Type);
            ZoneRestriction destinationRestrictionB = GetRestriction(zoneTypeA, serverA, cardB.Info.Type);
            Zone destinationZoneA = GetZone(zoneTypeB, serverB, destinationRestrictionA);
            Zone destinationZoneB = GetZone(zoneTypeA, serverA, destinationRestrictionB);
            int destinationIndexA = zoneIndexB;
            int destinationIndexB = zoneIndexA;
            CardInstanceZoneType destinationZoneTypeA = zoneTypeB;
            CardInstanceZoneType destinationZoneTypeB = zoneTypeA;

            // -1 means the position was not given, so the first slot certain to hold the title is
            // used; GetIndexOfFirstCertain throws if no slot is certain.
            if (sourceIndexA == -1)
            {
                sourceIndexA = GetIndexOfFirstCertain(zoneA, cardA.Info.Title);
            }
            if (sourceIndexB == -1)
            {
                sourceIndexB = GetIndexOfFirstCertain(zoneB, cardB.Info.Title);
            }

            // An unknown destination is the slot the other card leaves.
            if (destinationIndexA == -1)
            {
                destinationIndexA = sourceIndexB;
            }
            if (destinationIndexB == -1)
            {
                destinationIndexB = sourceIndexA;
            }

            // Pinning happens before the entries move, so the slot carried to the destination is
            // already certain; CardSeen gets the indices as passed and skips a -1.
            if (cardA.CanBeSeenByPlayer(PlayerSide.Runner) || cardB.CanBeSeenByPlayer(PlayerSide.Runner))
            {
                Utilities.Log(cardA.Info.Title + " and " + cardB.Info.Title + " visible for move, calling CardSeen from CardsSwapped:");
                CardSeen(cardA, zoneTypeA, serverA, zoneIndexA);
                CardSeen(cardB, zoneTypeB, serverB, zoneIndexB);
            }

            Entries entriesA = zoneA.Data[sourceIndexA];
            Entries entriesB = zoneB.Data[sourceIndexB];
            if (!entriesA.Has(cardA.Info.Title) || !entriesB.Has(cardB.Info.Title))
            {
                throw new Exception("AI card tracking data has somehow gotten out of sync! A card move somewhere was probably untracked.");
            }
            // Only the first copy's value is kept, for the log line in FinaliseCardMove.
            float sourceProbabilityA = entriesA.Probabilities(cardA.Info.Title)[0];
            float sourceProbabilityB = entriesB.Probabilities(cardB.Info.Title)[0];
            // Both slots are read before either is written, so these assignments exchange them;
            // using assignment rather than insertion keeps each zone's size.
            destinationZoneA.Data[destinationIndexA] = entriesA;
            destinationZoneB.Data[destinationIndexB] = entriesB;

            // ARCHIVES KNOWLEDGE IS SHUFFLED
            // HQ KNOWLEDGE IS SHUFFLED
            FinaliseCardMove(cardA, destinationZoneA, destinationZoneTypeA, destinationIndexA, sourceProbabilityA);
            // Each card is finalised in its own destination; when both destinations are the same
            // zone, the re-mix and pruning run twice.
            FinaliseCardMove(cardB, destinationZoneB, destinationZoneTypeB, destinationIndexB, sourceProbabilityB);
        }


        /// <summary>
        /// Moves one corp card's slot from its source to its destination, which may be in the same
        /// zone. The destination restriction uses destinationCard's type, because the instance at
        /// the destination can differ from the source one.
        /// </summary>
        public void CardMoved(CardInstance sourceCard, CardInstance destinationCard, CardInstanceZoneType sourceZoneType, CardInstanceZoneType destinationZoneType, int sourceZoneIndex, Server sourceServer, int destinationZoneIndex, Server destinationServer)
        {
            Utilities.Log($"CardMoved {sourceCard} {sourceZoneType} {sourceServer} {sourceZoneIndex} => {destinationZoneType} {destinationServer} {destinationZoneIndex}");
            if (sourceCard.Info.Side != PlayerSide.Corporation)
            {
                return; // Only corp cards are tracked
            }

            ZoneRestriction sourceRestriction = GetRestriction(sourceZoneType, sourceServer, sourceCard.Info.Type);
            ZoneRestriction destinationRestriction = GetRestriction(destinationZoneType, destinationServer, destinationCard.Info.Type);
            Zone sourceZone = GetZone(sourceZoneType, sourceServer, sourceRestriction);
            Zone destinationZone = GetZone(destinationZoneType, destinationServer, destinationRestriction);

            if (sourceZoneIndex == -1)
            {
                sourceZoneIndex = GetIndexOfFirstCertain(sourceZone, sourceCard.Info.Title);
            }
            // Destination index -1 means the card goes to the end of the zone; within one zone that
            // is its last slot, as the zone keeps its size.
            if (destinationZoneIndex == -1)
            {
                destinationZoneIndex = sourceZone == destinationZone ? destinationZone.Data.Count - 1 : destinationZone.Data.Count;
            }

            // If the runner can see the card at either end, its source slot is pinned to the title
            // before the move, so the moved slot arrives certain.
            if (sourceCard.CanBeSeenByPlayer(PlayerSide.Runner) || destinationCard.CanBeSeenByPlayer(PlayerSide.Runner))
            {
                Utilities.Log(sourceCard.Info.Title + " visible for move, calling CardSeen from CardMoved:");
                CardSeen(sourceCard, sourceZoneType, sourceServer, sourceZoneIndex);
            }

            Entries entries = sourceZone.Data[sourceZoneIndex];
            if (!entries.Has(sourceCard.Info.Title))
            {
                throw new Exception("AI card tracking data has somehow gotten out of sync! A card move somewhere was probably untracked.");
            }
            float sourceProbability = entries.Probabilities(sourceCard.Info.Title)[0];

            // Move card entries data from source to destination, adjusting indices when
            // the move happens within the same zone.
            if (sourceZone == destinationZone && destinationZoneIndex > sourceZoneIndex)
            {
                // The slot is inserted before the old one is removed. Within one zone, a later
                // destination is inserted one further along because the removal shifts it back:
                // moving slot 1 to slot 2 in [a, b, c, d] inserts at 3 to give [a, b, c, b, d],
                // and removing index 1 leaves [a, c, b, d].
                destinationZone.Data.Insert(destinationZoneIndex + 1, entries);
            }
            else
            {
                destinationZone.Data.Insert(destinationZoneIndex, entries);
            }
            // An insert at or before the source pushes the source up one, so its index is bumped:
            // moving slot 2 to slot 0 in [a, b, c, d] gives [c, a, b, c, d], and removing index 3
            // leaves [c, a, b, d].
            if (sourceZone == destinationZone && sourceZoneIndex >= destinationZoneIndex)
            {
                ++sourceZoneIndex;
            }
            sourceZone.Data.RemoveAt(sourceZoneIndex);

            // ARCHIVES KNOWLEDGE IS SHUFFLED
            // HQ KNOWLEDGE IS SHUFFLED
            FinaliseCardMove(destinationCard, destinationZone, destinationZoneType, destinationZoneIndex, sourceProbability);
        }

        /// <summary>
        /// Pins one slot to the seen title and, once every copy of that title is pinned, drops the
        /// title from every slot that is still unsure.
        /// </summary>
        public void CardSeen(CardInstance card, CardInstanceZoneType zoneSeenIn, Server serverSeenIn, int indexSeenAt)
        {
            Utilities.Log($"CardSeen {card} {zoneSeenIn} {serverSeenIn} {indexSeenAt}");
            if (card.Info.Side != PlayerSide.Corporation)
            {
                return; // Only corp cards are tracked
            }

            if (indexSeenAt < 0)
            {
                return; // Cards without a zone index are not tracked here
            }

            // With n copies the pinned slot gets n values of 1/n, summing to 1; with 2 copies that
            // is [0.5, 0.5].
            int numTotalPossibleCopies = mAllCardTitles.Count(t => t == card.Info.Title);
            var newProbabilities = new List<float>();
            for (int i = 0; i < numTotalPossibleCopies; i++)
            {
                newProbabilities.Add(1f/numTotalPossibleCopies);
            }

            ZoneRestriction restriction = GetRestriction(zoneSeenIn, serverSeenIn, card.Info.Type);
            Zone zone = GetZone(zoneSeenIn, serverSeenIn, restriction);

            // Clearing first discards every other title the slot could have held.
            zone.Data[indexSeenAt].Clear();
            zone.Data[indexSeenAt].Set(card.Info.Title, newProbabilities);

            // If every copy of this card is now located, then no uncertain slot can be
            // that card, so remove it from all of them.
            if (GetCountCopiesCertain(card.Info.Title) == numTotalPossibleCopies)
            {
                foreach (Zone z in mZones)
                {
                    foreach (Entries entries in z.Data)
                    {
                        // Slots with a single title are skipped, which keeps every certain slot,
                        // including the one just pinned.
                        if (entries.Count == 1)
                        {
                            continue;
                        }
                        if (entries.Has(card.Info.Title))
                        {
                            entries.Remove(card.Info.Title);
                        }
                    }
                }
            }

            // Only the zone the card was seen in is pruned by restriction, while Normalize runs
            // over every zone.
            ApplyRestrictions(zone);
            Normalize();
        }

        /// <summary>
        /// Re-mixes knowledge when a card leaves the runner's view; the card's current zone chooses
        /// which live card list DeckShuffled is checked against.
        /// </summary>
        public void CardHidden(CardInstance card)
        {
            Utilities.Log($"CardHidden {card}");
            List<CardInstance> cards;
            // Only HQ and Archives knowledge is mixed when a card is hidden.
            if (card.Zone == CardInstanceZoneType.HQ)
            {
                cards = card.GameState.HQ.Hand;
            }
            else if (card.Zone == CardInstanceZoneType.Archives)
            {
                cards = card.GameState.Archives.Discard;
            }
            else
            {
                return;
            }
            Utilities.Log($"Keeping {card.Zone} knowledge mixed by calling DeckShuffled from CardHidden:");
            DeckShuffled(card.Zone, cards);
        }

        /// <summary>
        /// Replaces the knowledge of every mixed slot in HQ, R&amp;D or Archives with the same
        /// summed table, so after a shuffle each of those slots could hold any of their titles.
        /// </summary>
        public void DeckShuffled(CardInstanceZoneType shuffledZone, List<CardInstance> shuffledDeck)
        {
            Utilities.Log($"DeckShuffled {shuffledZone} {shuffledDeck} ({shuffledDeck.Count} cards)");
            // A pre-game shuffle is detected through the first card's game state, so an empty list
            // never takes this exit.
            if (shuffledDeck.Count > 0 && shuffledDeck[0].GameState.HACK_GetTimingEngine().GetTurnState() == TurnState.None)
            {
                return; // ignore the shuffles before the game starts
            }

            if (shuffledZone != CardInstanceZoneType.HQ && shuffledZone != CardInstanceZoneType.RnD && shuffledZone != CardInstanceZoneType.Archives)
            {
                return; // Nothing to do for other zones
            }

            // Zones other than corp installed ignore the server, so a null server finds the shared
            // zone.
            Zone zone = GetZone(shuffledZone, null, ZoneRestriction.Unrestricted);

            // The i-th slot is matched with the i-th card in the list, so both must be the same
            // length.
            if (zone.Data.Count != shuffledDeck.Count)
            {
                throw new Exception($"AI knowledge got out of sync, {shuffledZone} count doesn't match");
            }

            // Sums the values of every mixed slot, per title and per copy position. Two mixed
            // slots A: [1] and B: [1] each become A: [1], B: [1], and the slot pass of Normalize
            // then leaves each slot at 0.5 and 0.5.
            var accumulatedProbabilities = new Entries();

            // Reset the probabilities of each slot in the zone to the same
            for (int i = 0; i < zone.Data.Count; i++)
            {
                Entries slotEntries = zone.Data[i];
                if (shuffledZone != CardInstanceZoneType.Archives || !shuffledDeck[i].CanBeSeenByPlayer(PlayerSide.Runner)) // only facedown cards in archives are mixed
                {
                    // Average the whole zone
                    foreach (string title in slotEntries.Keys)
                    {
                        if (accumulatedProbabilities.Has(title))
                        {
                            List<float> incomingProbabilities = slotEntries.Get(title);
                            // Copy positions are added index by index, which assumes each slot
                            // holds the same number of values for a title.
                            for (int x = 0; x < incomingProbabilities.Count; ++x)
                            {
                                accumulatedProbabilities.Get(title)[x] += incomingProbabilities[x];
                            }
                        }
                        else
                        {
                            accumulatedProbabilities.Set(title, new List<float>());
                            foreach (float val in slotEntries.Get(title))
                            {
                                accumulatedProbabilities.Add(title, val);
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < zone.Data.Count; i++)
            {
                Entries slotEntries = zone.Data[i];
                if (shuffledZone != CardInstanceZoneType.Archives || !shuffledDeck[i].CanBeSeenByPlayer(PlayerSide.Runner)) // only facedown cards in archives are mixed
                {
                    // Each mixed slot gets its own fresh lists, copied value by value, so no two
                    // slots are handed the same list object.
                    slotEntries.Clear();
                    foreach (string title in accumulatedProbabilities.Keys)
                    {
                        slotEntries.Set(title, new List<float>());
                        foreach (float val in accumulatedProbabilities.Get(title))
                        {
                            slotEntries.Add(title, val);
                        }
                    }
                }
            }

            // After copying, each mixed slot totals the number of mixed slots rather than 1, so
            // Normalize brings slots back to 1 and titles back to their copy counts.
            Normalize();
        }

        /// <summary>
        /// Uses an advancement on a face-down installed card to remove every title that cannot be
        /// advanced from that card's slot.
        /// </summary>
        public void CardAdvanced(CardInstance card, CardInstanceZoneType zoneAdvancedIn, Server serverAdvancedIn, int indexAdvancedAt)
        {
            Utilities.Log($"CardAdvanced {card} {zoneAdvancedIn} {serverAdvancedIn} {indexAdvancedAt}");
            if (card.Info.Side != PlayerSide.Corporation)
            {
                return; // Only corp cards are tracked
            }

            // Advancement is only handled for installed cards with a known slot; any other case
            // throws.
            if (serverAdvancedIn == null || indexAdvancedAt < 0)
            {
                throw new NotImplementedException($"Can {card} be advanced while not installed?");
            }

            if (card.CanBeSeenByPlayer(PlayerSide.Runner))
            {
                return; // We know what this card is already, nothing to do
            }

            ZoneRestriction restriction = GetRestriction(zoneAdvancedIn, serverAdvancedIn, card.Info.Type);
            Zone zone = GetZone(zoneAdvancedIn, serverAdvancedIn, restriction);

            Entries entries = zone.Data[indexAdvancedAt];
            // Every title in the table has an advance entry, recorded by the constructor or by
            // CardCreated, so this lookup always finds one.
            foreach (string cardTitle in mAllCardTitles)
            {
                if (!mCardCanBeAdvancedByTitle[cardTitle] && entries.Has(cardTitle))
                {
                    entries.Remove(cardTitle);
                }
            }
            ApplyRestrictions(zone);
            Normalize();
        }

        /// <summary>
        /// After a breach with at least one access, HQ knowledge is re-mixed; the first accessed
        /// card is used only to reach the game state, and an empty list does nothing.
        /// </summary>
        public void BreachEnded(List<CardInstance> cardsAccessed)
        {
            Utilities.Log("BreachEnded " + string.Join<CardInstance>(",", cardsAccessed));
            if (cardsAccessed.Count > 0)
            {
                Utilities.Log("Keeping HQ knowledge mixed by calling DeckShuffled from BreachEnded:");
                DeckShuffled(CardInstanceZoneType.HQ, cardsAccessed[0].GameState.HQ.Hand);
            }
        }

        /// <summary>
        /// Only logs; a single access changes no knowledge.
        /// </summary>
        public void AccessEnded(CardInstance cardAccessed)
        {
            Utilities.Log($"AccessEnded {cardAccessed}");
        }

        /// <summary>
        /// Prunes titles whose type cannot be in the zone. It only removes titles and leaves
        /// rescaling to Normalize, and it leaves unrestricted zones as they are.
        /// </summary>
        private void ApplyRestrictions(Zone zone)
        {
            if (zone.Restriction == ZoneRestriction.OnlyUpgrades)
            {
                foreach (Entries entries in zone.Data)
                {
                    // mAllCardTitles repeats titles once per copy, so a title may be checked more
                    // than once; the Has check makes a repeat do nothing.
                    foreach (string title in mAllCardTitles)
                    {
                        if (mCardTypesByTitle[title] != CardType.Upgrade && entries.Has(title))
                        {
                            entries.Remove(title);
                        }
                    }
                }
            }

            if (zone.Restriction == ZoneRestriction.OnlyIce)
            {
                foreach (Entries entries in zone.Data)
                {
                    foreach (string title in mAllCardTitles)
                    {
                        if (mCardTypesByTitle[title] != CardType.ICE && entries.Has(title))
                        {
                            entries.Remove(title);
                        }
                    }
                }
            }

            if (zone.Restriction == ZoneRestriction.UpgradesOneAssetOrAgenda)
            {
                // Apply type restrictions first to remove any impossible cards from the zone
                foreach (Entries entries in zone.Data)
                {
                    foreach (string title in mAllCardTitles)
                    {
                        if (mCardTypesByTitle[title] != CardType.Upgrade && mCardTypesByTitle[title] != CardType.Asset && mCardTypesByTitle[title] != CardType.Agenda && entries.Has(title))
                        {
                            entries.Remove(title);
                        }
                    }
                }

                // Now find the first slot in this zone that can only be an asset or only an agenda (if any)
                int indexOfOnlySlotWithAssetOrAgenda = -1;
                for (int i = 0; i < zone.Data.Count; i++)
                {
                    List<CardType> possibleTypes = GetPossibleCardTypes(zone.Data[i]);
                    if (possibleTypes.Count == 1)
                    {
                        if (possibleTypes[0] == CardType.Asset || possibleTypes[0] == CardType.Agenda)
                        {
                            indexOfOnlySlotWithAssetOrAgenda = i;
                            break;
                        }
                    }
                }

                // Where such a slot exists, the other slots have asset and agenda titles removed
                if (indexOfOnlySlotWithAssetOrAgenda > -1)
                {
                    for (int i = 0; i < zone.Data.Count; i++)
                    {
                        if (i != indexOfOnlySlotWithAssetOrAgenda)
                        {
                            Entries entries = zone.Data[i];
                            foreach (string title in mAllCardTitles)
                            {
                                if (mCardTypesByTitle[title] == CardType.Asset || mCardTypesByTitle[title] == CardType.Agenda && entries.Has(title))
                                {
                                    entries.Remove(title);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first slot holding only the given title, for events reported with index -1; it
        /// throws if no slot is certain of that title.
        /// </summary>
        private static int GetIndexOfFirstCertain(Zone zone, string title)
        {
            for (int i = 0; i < zone.Data.Count; ++i)
            {
                Entries entries = zone.Data[i];
                if (entries.Count == 1 && entries.Has(title))
                {
                    return i;
                }
            }
            throw new NotImplementedException($"Unhandled -1 index found for {title} in {zone}");
        }

        /// <summary>
        /// Logs a zone's table; because it goes through GetZone, asking for a zone that is not yet
        /// tracked creates and keeps an empty one.
        /// </summary>
        public void PrintZone(CardInstanceZoneType cardInstanceZoneType, Server server = null, ZoneRestriction zoneRestriction = ZoneRestriction.Unrestricted)
        {
            Utilities.Log(GetZone(cardInstanceZoneType, server, zoneRestriction).ToString());
        }

        /// <summary>
        /// Gets the card types the card might be and their probabilities.
        /// If the card is visible, then that card type only is in the dictionary with probability 1.
        /// </summary>
        /// <param name="card">The card to get the types of</param>
        /// <returns>A dictionary of the probability each type is the card (you should pick highest)</returns>
        public Dictionary<CardType, float> GetCardTypeProbabilities(CardInstance card)
        {
            Dictionary<CardType, float> typeProbabilities = new Dictionary<CardType, float>();

            if (card.CanBeSeenByPlayer(PlayerSide.Runner))
            {
                typeProbabilities[card.Info.Type] = 1f;
            }
            else
            {
                // The zone is found with the card's real type, the same way the events filed it,
                // and the card's index in its zone picks the slot.
                Zone zone = GetZone(card.Zone, card.Server, GetRestriction(card.Zone, card.Server, card.Info.Type));
                int index = card.GetIndexInZone();
                Entries entries = zone.Data[index];

                // Values for all copies of a title are added, then pooled by type: a slot with ICE
                // title A: [0.3, 0.3] and asset title B: [0.4] gives ICE 0.6 and Asset 0.4, which
                // sum to 1 after Normalize.
                foreach (string title in entries.GetTitles())
                {
                    List<float> probabilities = entries.Get(title);
                    float totalProbability = 0f;
                    foreach (float probability in probabilities)
                    {
                        totalProbability += probability;
                    }
                    CardType cardType = mCardTypesByTitle[title];
                    typeProbabilities[cardType] = typeProbabilities.GetValueOrDefault(cardType) + totalProbability;
                }
            }

            return typeProbabilities;
        }

        /// <summary>
        /// Reports whether the runner's table pins the card to a single title.
        /// </summary>
        public bool IsCardKnown(CardInstance card)
        {
            if (card.CanBeSeenByPlayer(PlayerSide.Runner))
            {
                return true;
            }
            if (card.Info.Side == PlayerSide.Runner)
            {
                return false; // anti-cheese reasons
            }
            if (card.Zone == CardInstanceZoneType.ColdStorage)
            {
                Utilities.Log($"AiKnowledgeStream WARNING: {card} is in Cold Storage but IsCardKnown was requested; assuming not known.");
                return false;
            }
            Zone zone = GetZone(card.Zone, card.Server, GetRestriction(card.Zone, card.Server, card.Info.Type));
            int index = card.GetIndexInZone();
            // An index past the end of the tracked slots is treated as unknown instead of being
            // read.
            if (index >= zone.Data.Count)
            {
                Utilities.Log($"AiKnowledgeStream WARNING: {card} has moved facedown to index {index} in {card.Zone} of size {zone.Data.Count}; assuming not known");
                return false;
            }
            return zone.Data[index].Count == 1; // Must only have one possible title; known
        }

        /// <summary>
        /// Counts slots in any zone that hold only the given title, which is how many copies of it
        /// are pinned.
        /// </summary>
        public int GetCountCopiesCertain(string title)
        {
            int count = 0;
            foreach (Zone zone in mZones)
            {
                foreach (Entries entries in zone.Data)
                {
                    if (entries.Count == 1 && entries.Has(title))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Returns the distinct types of the titles left in a slot, in first-seen order; a single
        /// entry means the slot's type is settled even when its title is not.
        /// </summary>
        private List<CardType> GetPossibleCardTypes(Entries entries)
        {
            List<CardType> types = new List<CardType>();
            foreach (string title in entries.GetTitles())
            {
                CardType type = mCardTypesByTitle[title];
                if (!types.Contains(type))
                {
                    types.Add(type);
                }
            }
            return types;
        }

        /// <summary>
        /// Get the card instances that could possibly be the provided one along with their probabilities.
        /// </summary>
        /// <param name="unknownCard">The corp card to identify</param>
        /// <param name="gameState">The game state whose card instances are considered</param>
        /// <returns>Each possible card instance and the probability it is the unknown card</returns>
        public Dictionary<CardInstance, float> GetPossibleCards(CardInstance unknownCard, CGameState gameState)
        {
            if (unknownCard.Info.Side != PlayerSide.Corporation)
            {
                throw new NotImplementedException("Runner cards not supported yet");
            }

            if (unknownCard.CanBeSeenByPlayer(PlayerSide.Runner))
            {
                return new Dictionary<CardInstance, float> { { unknownCard, 1f } };
            }

            // The zone and slot are found as in GetCardTypeProbabilities; a negative index or one
            // past the end throws.
            Zone zone = GetZone(unknownCard.Zone, unknownCard.Server, GetRestriction(unknownCard.Zone, unknownCard.Server, unknownCard.Info.Type));
            int index = unknownCard.GetIndexInZone();
            if (index < 0)
            {
                throw new NotImplementedException($"GetPossibleCards does not support negative indices {unknownCard} in {zone.Type} {zone.Server}");
            }
            if (index > zone.Data.Count - 1)
            {
                throw new Exception($"Index too high in GetPossibleCards for {unknownCard} in {zone.Type} {zone.Server}");
            }
            Entries entries = zone.Data[index];

            var possibles = new Dictionary<CardInstance, float>();
            // Each instance whose title is still in the slot maps to the value of that title's
            // first copy, so all instances of one title get the same figure: with A: [0.2, 0.3],
            // every A instance gets 0.2.
            foreach (CardInstance cardInstance in gameState.AllCardInstances)
            {
                if (entries.Has(cardInstance.Info.Title))
                {
                    possibles[cardInstance] = entries.Probabilities(cardInstance.Info.Title)[0];
                }
            }

            return possibles;
        }

        /// <summary>
        /// Rescales the whole table toward two totals at once: every slot sums to 1, and every
        /// title sums to its number of copies across all slots. Each pass fixes one total and
        /// disturbs the other, so the pair of passes is repeated SOLVER_ITERATIONS times. With one
        /// copy each of A and B, slot 1 A: [1] and slot 2 A: [1], B: [1], the first round gives A
        /// 0.67 in slot 1 and A 0.33, B 1 in slot 2. The next slot pass gives A 1 and A 0.25, B
        /// 0.75, heading toward A in slot 1 and B in slot 2.
        /// </summary>
        private void Normalize()
        {
            for (int iteration = 0; iteration < SOLVER_ITERATIONS; ++iteration)
            {
                // Normalize each slot to have a total probability of 1
                foreach (Zone zone in mZones)
                {
                    foreach (Entries entries in zone.Data)
                    {
                        float totalSlotProbability = 0f;
                        foreach (string key in entries.Keys)
                        {
                            foreach (float probabilityInSlot in entries.Probabilities(key))
                            {
                                totalSlotProbability += probabilityInSlot;
                            }
                        }

                        // The slot's total covers every copy value of every title in it.
                        float normalizeSlot = 1f / totalSlotProbability;
                        foreach (string key in entries.Keys)
                        {
                            for (int i = 0; i < entries.Probabilities(key).Count; ++i)
                            {
                                entries.Probabilities(key)[i] *= normalizeSlot;
                            }
                        }
                    }
                }

                // Now normalize each title across all slots to total its number of copies
                foreach (string title in mCardTypesByTitle.Keys)
                {
                    float totalCardCopyCount = mAllCardTitles.Count(t => t == title);
                    float totalProbabilityForCopiesOfTitle = 0f;
                    foreach (Zone zone in mZones)
                    {
                        foreach (Entries entries in zone.Data)
                        {
                            if (entries.Has(title))
                            {
                                foreach (float probabilityInSlot in entries.Probabilities(title))
                                {
                                    totalProbabilityForCopiesOfTitle += probabilityInSlot;
                                }
                            }
                        }
                    }
                    // A title with one copy that totals 1.5 is scaled by 1 / 1.5, about 0.67, in
                    // every slot that holds it.
                    float normalizeTitle = totalCardCopyCount / totalProbabilityForCopiesOfTitle;
                    foreach (Zone zone in mZones)
                    {
                        foreach (Entries entries in zone.Data)
                        {
                            if (entries.Has(title))
                            {
                                for (int i = 0; i < entries.Probabilities(title).Count; ++i)
                                {
                                    entries.Probabilities(title)[i] *= normalizeTitle;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
