/*
 * Describes one action a player may take as ids of cards, server, ability and trigger, plus flags
 * that change what it costs, and gives it value equality so actions can be matched and hashed.
 * GetAvailableActionString resolves those ids against a game state into an engine action to get
 * readable text. Equals, GetHashCode and the == and != operators all go through AreEqual, so a
 * field added to the comparison must be added to GetHashCode as well.
 */
using Newtonsoft.Json;
using Netrunner.Engine;
using System.Linq;
using System;

namespace Netrunner.Protocol
{
    public class AvailableActionModel : IEquatable<AvailableActionModel>
    {
        public PlayerActionType Type;

        public int Card1Id = -1;
        public int Card2Id = -1;

        public int ServerId = -1;

        public int AbilityId = -1;
        public int AbilityActivationSourceId = -1;

        public int TriggerId = -1;
        /// <summary>
        /// Written out even when it holds its default value, so it always appears in the JSON. It
        /// is left out of AreEqual and GetHashCode, so two actions that differ only here compare
        /// equal.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool Suggested = true;
        public AutoTriggerStep AutoTriggerStep;
        public bool IsMandatoryTrigger;
        public bool IsAssumedTrigger;

        /// <summary>
        /// Compares every field except Suggested. Both arguments must be non-null; Equals and the
        /// operators check for null before calling this.
        /// </summary>
        public static bool AreEqual(AvailableActionModel a, AvailableActionModel b)
        {
            return a.Type == b.Type &&
                   a.Card1Id == b.Card1Id &&
                   a.Card2Id == b.Card2Id &&
                   a.ServerId == b.ServerId &&
                   a.AbilityId == b.AbilityId &&
                   a.AbilityActivationSourceId == b.AbilityActivationSourceId &&
                   a.TriggerId == b.TriggerId &&
                   a.AutoTriggerStep == b.AutoTriggerStep &&
                   a.IsMandatoryTrigger == b.IsMandatoryTrigger &&
                   a.IsAssumedTrigger == b.IsAssumedTrigger &&
                   a.ConfirmNoRezBeforeStartOfTurn == b.ConfirmNoRezBeforeStartOfTurn &&
                   a.IgnoreAllCosts == b.IgnoreAllCosts &&
                   a.IgnoreCreditCosts == b.IgnoreCreditCosts &&
                   a.IgnoreAdditionalCosts == b.IgnoreAdditionalCosts &&
                   a.IgnoreInstallCosts == b.IgnoreInstallCosts &&
                   a.CreditCostModifier == b.CreditCostModifier &&
                   a.DestinationIndex == b.DestinationIndex;
        }

        /// <summary>
        /// Builds an engine action from the ids by looking up the server and both cards in the game
        /// state. The ability comes first from Card1's final paid abilities and, if none has a
        /// matching AbilityId, from its rules' paid interrupt abilities. When Card1 resolves to
        /// null, the ability stays null.
        /// </summary>
        public string GetAvailableActionString(CGameState gs)
        {
            var avAction = new AvailableAction
            {
                Type = this.Type,
                Server = gs.GetServerByID(this.ServerId),
                Card1 = gs.GetInstanceFromId(this.Card1Id),
                Card2 = gs.GetInstanceFromId(this.Card2Id)
            };
            avAction.Ability = avAction.Card1?.GetFinalPaidAbilities()?.FirstOrDefault(a => a.AbilityId == this.AbilityId)
                               ?? avAction.Card1?.CardRules?.GetPaidInterruptAbilities()?.FirstOrDefault(a => a.AbilityId == this.AbilityId);
            return avAction.ToString();
        }

        public bool ConfirmNoRezBeforeStartOfTurn = false;

        public bool IgnoreAllCosts = false;
        public bool IgnoreCreditCosts = false;
        public bool IgnoreAdditionalCosts = false;
        public bool IgnoreInstallCosts = false;
        public int CreditCostModifier = 0;

        /// <summary>
        /// Zero-indexed destination choice to install onto
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int DestinationIndex = -1;

        /// <summary>
        /// A null other always gives false, so AreEqual never sees a null argument.
        /// </summary>
        public bool Equals(AvailableActionModel other)
        {
            if (other == null)
                return false;

            return AreEqual(this, other);
        }

        public override bool Equals(System.Object obj)
        {
            return Equals(obj as AvailableActionModel);
        }

        /// <summary>
        /// HashCode.Combine takes at most eight values, so the seventeen compared fields are hashed
        /// as three groups (7, 4 and 5 fields) and then combined with DestinationIndex. Suggested
        /// is left out to match AreEqual.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(HashCode.Combine(Type, Card1Id, Card2Id, ServerId, AbilityId, AbilityActivationSourceId, TriggerId),
                                    HashCode.Combine(AutoTriggerStep, IsMandatoryTrigger, IsAssumedTrigger, ConfirmNoRezBeforeStartOfTurn),
                                    HashCode.Combine(IgnoreAllCosts, IgnoreCreditCosts, IgnoreAdditionalCosts, IgnoreInstallCosts, CreditCostModifier),
                                    DestinationIndex);
        }

        /// <summary>
        /// The casts to object compare references, so the null checks don't call this operator
        /// again and recurse forever. Two nulls are equal; a null and a non-null are not.
        /// </summary>
        public static bool operator ==(AvailableActionModel a, AvailableActionModel b)
        {
            if ((object)a == null)
                return (object)b == null;

            return a.Equals(b);
        }

        /// <summary>
        /// Mirrors ==, with the same casts to object to avoid recursion.
        /// </summary>
        public static bool operator !=(AvailableActionModel a, AvailableActionModel b)
        {
            if ((object)a == null)
                return (object)b != null;

            return !a.Equals(b);
        }
    }
}
