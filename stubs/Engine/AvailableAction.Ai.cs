// Stand-in for the game's rules engine and server: what an action carries besides its type, cards and server.
namespace Netrunner.Engine
{
    public partial class AvailableAction
    {
        public Ability Ability { get; set; }
        public AbilityActivation AbilityActivationSource { get; set; }
        public AbilityActivation PendingTrigger { get; set; }
        public int CreditCostModifier { get; set; }
        public bool IgnoreAllCosts { get; set; }
        public bool IgnoreCreditCosts { get; set; }
        public bool IgnoreInstallCosts { get; set; }
        public bool IgnoreAdditionalCosts { get; set; }
        public int DestinationIndex { get; set; } = -1;
    }
}
