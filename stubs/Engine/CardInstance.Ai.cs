// Stand-in for the game's rules engine and server: a card's abilities and state effects. The plain
// game gives cards no abilities of their own beyond their printed subroutines.
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    public partial class CardInstance
    {
        public CardRules CardRules { get; } = new CardRules();

        /// <summary>
        /// The effects of this card's static abilities while it is active.
        /// </summary>
        public List<StateEffect> StateEffects => IsActive ? CardRules.GetStaticAbilities().Select(s => s.StateEffect).Where(e => e != null).ToList() : new List<StateEffect>();

        public List<Ability> GetFinalPaidAbilities()
        {
            return IsActive ? CardRules.mPaidAbilities.ToList() : new List<Ability>();
        }

        /// <summary>
        /// One ability for each subroutine, its id the subroutine's index.
        /// </summary>
        public List<Ability> GetFinalSubroutines()
        {
            return GetFinalSubroutineTextList().Select((text, i) => new Ability { AbilityId = i, DescriptionString = text }).ToList();
        }
    }
}
