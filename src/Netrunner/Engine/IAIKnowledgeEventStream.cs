/*
 * Callbacks through which the engine reports what becomes known about cards: shuffles, cards seen,
 * hidden, created, swapped, moved or advanced, and the end of a breach or of a single access. Each
 * position is given as a zone type, an index in that zone and a server.
 */
using System.Collections.Generic;

namespace Netrunner.Engine
{
    public interface IAIKnowledgeEventStream
    {
        void DeckShuffled(CardInstanceZoneType shuffledZone, List<CardInstance> shuffledDeck);
        void CardSeen(CardInstance card, CardInstanceZoneType zoneSeenIn, Server serverSeenIn, int indexSeenAt);
        void CardHidden(CardInstance card);
        void CardCreated(CardInstance card, CardInstanceZoneType zoneType, int index, Server server);
        void CardsSwapped(CardInstance cardA, CardInstanceZoneType zoneTypeA, int zoneIndexA, Server serverA,
                          CardInstance cardB, CardInstanceZoneType zoneTypeB, int zoneIndexB, Server serverB);
        /// <summary>
        /// Source and destination each get their own card instance, zone type, index and server.
        /// </summary>
        void CardMoved(CardInstance sourceCard, CardInstance destinationCard, CardInstanceZoneType sourceZoneType, CardInstanceZoneType destinationZoneType,
                       int sourceZoneIndex, Server sourceServer, int destinationZoneIndex, Server destinationServer);
        void CardAdvanced(CardInstance card, CardInstanceZoneType zoneAdvancedIn, Server serverAdvancedIn, int indexAdvancedAt);
        void BreachEnded(List<CardInstance> cardsAccessed);
        void AccessEnded(CardInstance cardAccessed);
    }
}
