using Netrunner.Engine;

namespace Netrunner.Ai
{
    /// <summary>
    /// An unrezzed card set against another rez candidate: where it sits, what rezzing it costs and
    /// how much its server is worth.
    /// </summary>
    public class CardComparisonData
    {
        public CardInstance Card;
        public Server Server;
        public Costs Cost;
        public int Value;

        public CardComparisonData(CardInstance card, Server server, Costs cost, int value)
        {
            Card = card;
            Server = server;
            Cost = cost;
            Value = value;
        }
    }
}
