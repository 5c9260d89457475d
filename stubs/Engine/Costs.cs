// Stand-in for the game's rules engine and server: the costs of the plain game (clicks and credits).
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    /// <summary>
    /// What an action or ability costs: clicks, credits and any effect costs.
    /// </summary>
    public class Costs
    {
        public int Credits { get; set; }
        public int Clicks { get; set; }
        public List<EffectCost> EffectCosts { get; set; } = new List<EffectCost>();

        /// <summary>
        /// A fresh cost of one click each time, so a caller changing it changes no one else's.
        /// </summary>
        public static Costs ONE_CLICK => new Costs { Clicks = 1 };

        public static Costs Combine(Costs a, Costs b)
        {
            return new Costs
            {
                Credits = a.Credits + b.Credits,
                Clicks = a.Clicks + b.Clicks,
                EffectCosts = a.EffectCosts.Concat(b.EffectCosts).ToList()
            };
        }
    }

    /// <summary>
    /// A cost that is an effect (trashing a card, taking damage...) rather than clicks or credits.
    /// </summary>
    public class EffectCost
    {
    }

    /// <summary>
    /// A cost a card adds on top of the printed one.
    /// </summary>
    public class AdditionalCost
    {
    }

    /// <summary>
    /// A cost a player may pay or decline; IfPaidInstructions run when it is paid.
    /// </summary>
    public class NestedCost
    {
        public List<Instruction> IfPaidInstructions { get; set; } = new List<Instruction>();
    }
}
