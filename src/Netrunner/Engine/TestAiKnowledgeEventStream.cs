/*
 * Implements IAIKnowledgeEventStream by turning each event call into one log line through
 * Utilities.Log, with the event name followed by its arguments. No fields are kept and nothing is
 * returned, so calls may arrive in any order.
 */
using System.Collections.Generic;

namespace Netrunner.Engine
{
    public class TestAiKnowledgeEventStream : IAIKnowledgeEventStream
    {
        public void CardCreated(CardInstance card, CardInstanceZoneType zoneType, int index, Server server)
        {
            // Each argument is formatted by string interpolation, so a null card or server leaves
            // an empty gap in the line.
            Utilities.Log($"CardCreated {card} {zoneType} {index} {server}");
        }

        public void CardsSwapped(CardInstance cardA, CardInstanceZoneType zoneTypeA, int zoneIndexA, Server serverA, CardInstance cardB, CardInstanceZoneType zoneTypeB, int zoneIndexB, Server serverB)
        {
            Utilities.Log($"CardSwapped {cardA} {zoneTypeA} {zoneIndexA} {serverA} <=> {cardB} {zoneTypeB} {zoneIndexB} {serverB}");
        }

        public void CardMoved(CardInstance sourceCard, CardInstance destinationCard, CardInstanceZoneType sourceZone, CardInstanceZoneType destinationZone, int sourceZoneIndex, Server sourceServer, int destinationZoneIndex, Server destinationServer)
        {
            // Values appear in parameter order: both cards, both zones, then the source index and
            // server, then the destination index and server.
            Utilities.Log($"CardMoved {sourceCard} {destinationCard} {sourceZone} {destinationZone} {sourceZoneIndex} {sourceServer} {destinationZoneIndex} {destinationServer}");
        }

        public void CardSeen(CardInstance card, CardInstanceZoneType zoneSeenIn, Server serverSeenIn, int indexSeenAt)
        {
            Utilities.Log($"CardSeen {card} {zoneSeenIn} {serverSeenIn} {indexSeenAt}");
        }

        public void CardHidden(CardInstance card)
        {
            Utilities.Log($"CardHidden {card}");
        }

        public void DeckShuffled(CardInstanceZoneType shuffledZone, List<CardInstance> shuffledDeck)
        {
            Utilities.Log($"DeckShuffled {shuffledZone} {shuffledDeck}");
        }

        public void CardAdvanced(CardInstance card, CardInstanceZoneType zoneAdvancedIn, Server serverAdvancedIn, int indexAdvancedAt)
        {
            Utilities.Log($"CardAdvanced {card} {zoneAdvancedIn} {serverAdvancedIn} {indexAdvancedAt}");
        }

        public void BreachEnded(List<CardInstance> cardsAccessed)
        {
            // string.Join calls ToString on each accessed card and separates them with commas, so
            // an empty list logs only the "BreachEnded " prefix.
            Utilities.Log($"BreachEnded " + string.Join(",", cardsAccessed));
        }

        public void AccessEnded(CardInstance cardAccessed)
        {
            Utilities.Log($"AccessEnded {cardAccessed}");
        }
    }
}
