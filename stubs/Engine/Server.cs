// Stand-in for the game's rules engine and server: a server with its ice and root (the plain game, no card abilities).
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    /// <summary>
    /// Ice[0] is the innermost ice; new ice is added last, as the outermost.
    /// </summary>
    public class Server
    {
        public int InstanceID { get; }
        public List<CardInstance> Ice { get; } = new List<CardInstance>();
        public List<CardInstance> Root { get; } = new List<CardInstance>();

        private readonly string mName;

        public Server(int instanceId, string name)
        {
            InstanceID = instanceId;
            mName = name;
        }

        /// <summary>
        /// Cards the server holds beyond its ice and root: HQ's hand, R&amp;D's deck, Archives' discard.
        /// </summary>
        public virtual List<CardInstance> GetCardsInServer()
        {
            return new List<CardInstance>();
        }

        public List<CardInstance> GetCardsInServerOrRoot()
        {
            return GetCardsInServer().Concat(Root).ToList();
        }

        /// <summary>
        /// Stable over CreateCopy, so hashed collections keep working in a copied game.
        /// </summary>
        public override int GetHashCode()
        {
            return InstanceID;
        }

        public override string ToString()
        {
            return mName;
        }
    }

    public class CentralServer : Server
    {
        public CentralServer(int instanceId, string name) : base(instanceId, name)
        {
        }
    }

    public class RemoteServer : Server
    {
        public RemoteServer(int instanceId, string name) : base(instanceId, name)
        {
        }
    }

    public class HQ : CentralServer
    {
        public List<CardInstance> Hand { get; } = new List<CardInstance>();

        public HQ(int instanceId) : base(instanceId, "HQ")
        {
        }

        public override List<CardInstance> GetCardsInServer()
        {
            return Hand.ToList();
        }
    }

    /// <summary>
    /// Deck[0] is the top card.
    /// </summary>
    public class RnD : CentralServer
    {
        public List<CardInstance> Deck { get; } = new List<CardInstance>();

        public RnD(int instanceId) : base(instanceId, "R&D")
        {
        }

        public override List<CardInstance> GetCardsInServer()
        {
            return Deck.ToList();
        }
    }

    public class Archives : CentralServer
    {
        public List<CardInstance> Discard { get; } = new List<CardInstance>();

        public Archives(int instanceId) : base(instanceId, "Archives")
        {
        }

        public override List<CardInstance> GetCardsInServer()
        {
            return Discard.ToList();
        }
    }
}
