// Stand-in for the game's rules engine and server: one card in play (the plain game, no card abilities).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    /// <summary>
    /// A card of a match, with its zone, face and counters. Every Final value is the printed one,
    /// since the plain game has no card abilities to change it.
    /// </summary>
    public partial class CardInstance
    {
        public CardInfo Info { get; }
        public int InstanceID { get; }
        public CGameState GameState { get; }

        public CardInstanceZoneType Zone { get; internal set; }
        /// <summary>
        /// The server an installed corp card is in; null for every other card.
        /// </summary>
        public Server Server { get; internal set; }
        public bool IsRezzed { get; internal set; }
        public int AdvancementTokens { get; internal set; }
        public int VirusCounters { get; internal set; }
        public int PowerCounters { get; internal set; }
        public int Credits { get; internal set; }
        public List<CardInstance> HostChildren { get; } = new List<CardInstance>();
        public CardInstance HostParent { get; internal set; }

        /// <summary>
        /// Set for a card in Archives that went there face up.
        /// </summary>
        internal bool mFaceUp;

        public CardInstance(CGameState gameState, CardInfo info, int instanceId)
        {
            GameState = gameState;
            Info = info;
            InstanceID = instanceId;
        }

        public bool IsIce => Info.Type == CardType.ICE;

        public bool IsRezzableType => Info.Type == CardType.ICE || Info.Type == CardType.Asset || Info.Type == CardType.Upgrade;

        public bool RunnerInstallable => Info.Type == CardType.Program || Info.Type == CardType.Hardware || Info.Type == CardType.Resource;

        /// <summary>
        /// Installed and, for a corp card, rezzed; identities are always active.
        /// </summary>
        public bool IsActive => Zone == CardInstanceZoneType.CorpId || Zone == CardInstanceZoneType.RunnerId
            || Zone == CardInstanceZoneType.Rig || (Zone == CardInstanceZoneType.CorpInstalled && IsRezzed);

        public bool IsInstalled()
        {
            return Zone == CardInstanceZoneType.CorpInstalled || Zone == CardInstanceZoneType.Rig;
        }

        public bool CanBeSeenByPlayer(PlayerSide side)
        {
            if (side == PlayerSide.Both)
                return CanBeSeenByPlayer(PlayerSide.Corporation) && CanBeSeenByPlayer(PlayerSide.Runner);
            if (side == PlayerSide.None)
                return false;
            switch (Zone)
            {
                case CardInstanceZoneType.RnD:
                case CardInstanceZoneType.Stack:
                    return GameState.AccessedCard == this && side == PlayerSide.Runner;
                case CardInstanceZoneType.HQ:
                case CardInstanceZoneType.CorpInstalled:
                    return side == PlayerSide.Corporation || IsRezzed || GameState.AccessedCard == this;
                case CardInstanceZoneType.Grip:
                    return side == PlayerSide.Runner;
                case CardInstanceZoneType.Archives:
                    return side == PlayerSide.Corporation || mFaceUp || GameState.AccessedCard == this;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Position in the list that holds the card: a server's ice or root, HQ, R&amp;D (0 is the
        /// top), Archives, a runner zone or a score pile; -1 when no list holds it.
        /// </summary>
        public int GetIndexInZone()
        {
            if (Zone == CardInstanceZoneType.CorpInstalled)
                return IsIce ? Server.Ice.IndexOf(this) : Server.Root.IndexOf(this);
            return GameState.GetZoneList(Zone)?.IndexOf(this) ?? -1;
        }

        public List<Subtype> GetFinalSubtypes()
        {
            return Info.SubTypes.ToList();
        }

        public int GetFinalStrength()
        {
            return Info.Strength;
        }

        public int GetFinalMemoryCost()
        {
            return Info.MemoryCost;
        }

        public int GetFinalAgendaPoints()
        {
            return Info.AgendaPoints;
        }

        public int GetFinalAdvancementCost()
        {
            return Info.AdvancementRequirement;
        }

        public bool GetFinalCanBeAdvanced()
        {
            return Info.Type == CardType.Agenda;
        }

        public List<string> GetFinalSubroutineTextList()
        {
            return Info.Subroutines.ToList();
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
            return $"{Info.Title} [{InstanceID}]";
        }
    }
}
