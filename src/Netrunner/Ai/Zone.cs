using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Ai
{
    /// <summary>
    /// The knowledge held about one zone: one Entries slot per card position, in zone order.
    /// </summary>
    public class Zone
    {
        public CardInstanceZoneType Type { get; }
        /// <summary>
        /// Only meaningful for corp installed zones; may be null for the others.
        /// </summary>
        public Server Server { get; }
        public ZoneRestriction Restriction { get; }
        public List<Entries> Data { get; } = new List<Entries>();

        public Zone(CardInstanceZoneType type, Server server, ZoneRestriction restriction)
        {
            Type = type;
            Server = server;
            Restriction = restriction;
        }

        public override string ToString()
        {
            return $"{Type} {Server} {Restriction} ({Data.Count} slots): " + string.Join(" | ", Data.Select((entries, index) => index + ": " + entries));
        }
    }
}
