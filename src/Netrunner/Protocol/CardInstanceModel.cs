/*
 * Carries one card's client-facing snapshot: its zone, state, host, counters, costs, visibility
 * flags, and lists of subtypes, subroutines and abilities. AreEqual tells whether two snapshots of
 * a card differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Protocol
{
    public class CardInstanceModel
    {
        public int InstanceId = -1;
        public string Title = "Unassigned";

        public CardInstanceZoneType Zone;
        public CardState CardState;
        public int HostParent;

        public int VirusCounters;
        public int PowerCounters;
        public int AgendaCounters;
        public int AgendaPoints;
        public int AdvancementTokens;
        public int Credits;
        public int BadPublicity;

        public int Strength;
        public int TrashCost;
        public int AdvancementCost;
        public int CreditCost;
        public int MemoryCost;

        public bool VisibleToCorp;
        public bool VisibleToRunner;
        public bool Flipped;
        public bool CorpVisibilityOverride;
        public bool RunnerVisibilityOverride;

        public List<Subtype> Subtypes;

        public List<string> Subroutines;
        public List<AbilityModel> Abilities;

        /// <summary>
        /// The scalar fields are checked first, so most differences return before any list is
        /// walked. Title is not compared.
        /// </summary>
        public static bool AreEqual(CardInstanceModel a, CardInstanceModel b)
        {
            if (a.InstanceId != b.InstanceId
                || a.Zone != b.Zone
                || a.CardState != b.CardState
                || a.HostParent != b.HostParent
                || a.VirusCounters != b.VirusCounters
                || a.PowerCounters != b.PowerCounters
                || a.AgendaCounters != b.AgendaCounters
                || a.AgendaPoints != b.AgendaPoints
                || a.AdvancementTokens != b.AdvancementTokens
                || a.Credits != b.Credits
                || a.BadPublicity != b.BadPublicity
                || a.Strength != b.Strength
                || a.TrashCost != b.TrashCost
                || a.AdvancementCost != b.AdvancementCost
                || a.CreditCost != b.CreditCost
                || a.MemoryCost != b.MemoryCost
                || a.VisibleToCorp != b.VisibleToCorp
                || a.VisibleToRunner != b.VisibleToRunner
                || a.Flipped != b.Flipped
                || a.CorpVisibilityOverride != b.CorpVisibilityOverride
                || a.RunnerVisibilityOverride != b.RunnerVisibilityOverride)
                return false;

            // Abilities are matched by AbilityId, position by position. Ids [3, 5] against [5, 3]
            // count as different, while a change only in an ability's text or cost string counts
            // as equal. Abilities must be non-null on both sides, or Count throws.
            if (a.Abilities.Count != b.Abilities.Count)
                return false;
            for (int i = 0; i < a.Abilities.Count; ++i)
            {
                if (a.Abilities[i].AbilityId != b.Abilities[i].AbilityId)
                    return false;
            }

            // Order matters for subtypes and subroutines. A null list on either side throws inside
            // SequenceEqual.
            if (!a.Subtypes.SequenceEqual(b.Subtypes))
                return false;

            if (!a.Subroutines.SequenceEqual(b.Subroutines))
                return false;

            return true;
        }
    }
}
