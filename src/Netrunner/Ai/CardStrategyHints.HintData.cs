using Netrunner.Engine;
using Netrunner.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        /// <summary>
        /// Purposes a hint can be asked about; a single request may carry several at once through
        /// ForPurposes.
        /// </summary>
        public enum For
        {
            // what is this card's strategic importance for dishing out additional credits, especially if this is not a
            // credit action
            CreditEconomyAction,

            // what is the value of the amount of credits gained by making this card
            CreditEconomyValue,

            // what is the single best way to select from a list provided
            SelectTrigger,

            // what is this card's strategic importance for representing the ability to act, ie credits or clicks
            ResolvingAbilityAction,

            // should this card be excluded from consideration when presenting the set of available actions
            Exclude,

            // what is the greatest single strategic concept of this set of cards, if there were to be one
            CardsChoice,
            
            // what is the single best way to control the flow of credits for this card; including what ways the cards
            // could end up generating credits
            CardEconomy,

            // what is the single best server to make a decision toward
            ServerChoice,

            // imagine that these are nothing more than a list of numbers; what would be the best ones to pick
            SimpleChoice,

            // how useful would it be for this card to protect another card
            DefensiveValue,

            // what is the defensive version of the resolving ability action hint for this card
            DefensiveAction,

            // priority order for removing additional cards from existing servers
            CardsOnDemand,

            // costs for breaking subroutines both on passing and failing
            BreakSubs,

            // how much does this sub threaten me
            ResolveSubs,

            // maximum meaningful advancement counters any piece of ice will ever want
            AdvancementLimit,

            // Should I hold off on trashing this card immediately despite orders in the same/similar trash/access window
            WorthKeeping,
            
            // Main server ordering of what should be accessed
            AdditionalRunAccess,

            // How much will one card help another card
            RunAssistance,

            // How much increased server accessibility makes this action worthwhile
            AdditionalRunPotential,

            // What's the initial hosted credits we want a hosted card to have,
            InitialHostedCredits,

            // How much increased desire for an ability or card depending on what icebreakers you have,
            CompatibleIcebreaker,

            // Idea that a certain effect would be an action if we weren't already doing something else, in case
            // there's capacity available, usually capacity for a run
            ActionInsteadOfRun,

            // How many memory units are expected to be returned
            MemoryUnits,

            // How important it is to use an aggressive or passive breaker on this piece of ice
            CanGainStrength,
            
            // How important it is to break the ice all the way with the remaining strength after your upgrade
            LimitedStrength,

            // A generic action, just not right now
            ActionInsteadOfInstall,

            // A generic action, just not right now
            ActionInsteadOfPlay,

            // Select an icebreaker to tutor
            IcebreakerTutor,

            // This card isn't meant to be used in any real way, but used so an ability doesn't error on startup because
            // it found something like a dummy ice card
            Obsolete,

            // How much to value a hand slot with
            MaxHandSize,

            // While scoring uninstall-trigger agenda targets, should they be scored immediately because the attack is
            // done or because we want to be the agenda when it happens
            FastAdvanceNow,
            FastAdvanceLater,

            // For cards that aid in ending run or game prematurely
            DamageOperation,
            TagPunishment,

            // Encourages MCTS to evaluate on more session states
            MCTSGoWide,

            // What's the ideal use for a damage card on access if exile is not available as an option
            TrashOnAccess,

            // For cards that aid scoring agendas besides the default value of the agenda on its own
            TagOperation,
            OverAdvance,
            WinCondition,
            ScoringUpgrade,

            // How much is actually chosen to have an ability activated as compared to some builtin value of how good
            // it is
            AbilityUseValue,

            // De-prioritize when it is not proactively selected in order that it will be
            // selected by the randomness involved in the internal session generation
            ActivationIsRunSuccess,

            // Overrides any response that is a valid child of the current state with one of our determination
            OverrideMCTSResponseSession,

            // Encouragement to trash a card, even if true 0s exist elsewhere like more bad corp draw for the runner
            ReasonToTrash,

            // MCTS generated tag operation that removes tags e.g. Stimhack
            RemoveTags,

            NumericChoice,

            BackdoorIntoHQFromArchives,
            ModifyMaxOverdraw,
            ModifyBasicDraw,
            ModifyRunBudget,
            ModifyRequiredExtraCreditsAtBreach,
            ModifyEffectiveFreeMemory
        }

        /// <summary>
        /// How often a hinted ability can be used; HostedCredits ties use to the credits hosted on
        /// the card.
        /// </summary>
        public enum Uses
        {
            Infinite,
            One,
            HostedCredits
        }

        /// <summary>
        /// The moments at which a hinted effect takes place.
        /// </summary>
        public enum Timing
        {
            StartOfTurn,
            ClickAbility,
            PlayEventOrOp,
            Rez,
            Installed,
            InstallCorpPreAction
        }
        public enum Null
        {
            Include,
            Exclude
        }
    }

    /// <summary>
    /// One holder for every kind of answer a hint can give; a hint fills only the fields that fit
    /// its purpose and leaves the rest at their defaults (null, zero or false).
    /// </summary>
    public class HintResult
    {
        public List<AvailableActionModel> AvailableActionModels;
        public CardInstance CardInstance;

        public List<CardInstance> CardInstances;
        public int SimpleIndex;
        public Server Server;
        /// <summary>
        /// When set, this is used in place of the normal session transition for a response, to go
        /// with OverrideMCTSResponseSession.
        /// </summary>
        public Func<GameSession, DecisionResponse, GameSession> SessionResponseOverride;
        /// <summary>
        /// Three score levels, read in order, let later scores break ties left by earlier ones.
        /// </summary>
        public double PrimaryScore;
        public double SecondaryScore;
        public double TertiaryScore;
        public int IntValue;
        public List<int> IntList;
        public bool BooleanValue;

        public double DoubleValue;

        public HintResult()
        {
        }
    }

    /// <summary>
    /// Base package for every hint: the game state, plus the purposes the caller is asking about.
    /// </summary>
    public class CardStrategyHintData : ICardStrategyHintData
    {
        public CGameState GameState { get; }
        public List<CardStrategyHints.For> ForPurposes { get; set; }

        public CardStrategyHintData(CGameState gameState)
        {
            this.GameState = gameState;
            // Starts empty so a hint never sees a null purpose list; subclasses that take purposes
            // overwrite it after this runs.
            ForPurposes = new List<CardStrategyHints.For>();
        }
    }

    /// <summary>
    /// Adds the card the hint is about; the other card-specific packages expose the same property
    /// through ICardSpecificHintData.
    /// </summary>
    public class CardSpecificHintData : CardStrategyHintData, ICardSpecificHintData
    {
        public CardInstance ThisCard { get; }

        public CardSpecificHintData(
            CGameState gameState,
            CardInstance thisCard)
            : base(gameState)
        {
            this.ThisCard = thisCard;
        }
    }

    public class CardSpecificPlayerHintData : CardSpecificHintData
    {
        public PlayerSide PlayerSide { get; }
        public CardSpecificPlayerHintData(CGameState gameState, CardInstance thisCard, PlayerSide playerSide) : base(gameState, thisCard)
        {
            PlayerSide = playerSide;
        }
    }

    public class BreakSubroutinesHintData : CardSpecificHintData
    {
        /// <summary>
        /// Indices point into the subroutines of ThisCard.
        /// </summary>
        public List<int> SubroutineIndices;

        public BreakSubroutinesHintData(
            CGameState gameState,
            CardInstance thisCard,
            List<int> subroutineIndices
        ) : base(gameState, thisCard)
        {
            SubroutineIndices = subroutineIndices;
        }
    }

    /// <summary>
    /// Each entry pairs a card with a subroutine index, so subroutines from several cards can be
    /// listed in one request.
    /// </summary>
    public class ResolveSubroutinesHintData : AbilityHintData
    {
        public List<(CardInstance, int)> Subroutines;

        public ResolveSubroutinesHintData(
            CGameState gameState,
            AbilityInvocationData abilityInvocationData,
            List<(CardInstance, int)> subroutines
        ) : base(gameState, abilityInvocationData)
        {
            Subroutines = subroutines;
        }
    }

    public class RankedActionsHintData : CardStrategyHintData, IRankedActionsHintData
    {
        public List<(AvailableActionModel, AvailableAction)> RankedActionTuples { get; }

        /// <summary>
        /// Builds a new list on every access; callers that read it in a loop should keep the result
        /// rather than re-read the property each time.
        /// </summary>
        public List<AvailableAction> RankedActions => RankedActionTuples.Select((pair => pair.Item2))
            .ToList();

        public List<AvailableActionModel> RankedActionModels => RankedActionTuples.Select((pair => pair.Item1))
            .ToList();

        public RankedActionsHintData(CGameState gameState, List<AvailableActionModel> rankedAvailableActionModels)
            : base(gameState)
        {
            // Each model is turned into its action for this particular state, so the same models
            // can give different tuples under a different state.
            RankedActionTuples = CardStrategyHints.GenerateAvailableActionTuplesForState(gameState, rankedAvailableActionModels);
        }
        public RankedActionsHintData(CGameState gameState, List<(AvailableActionModel, AvailableAction)> rankedAvailableActionTuples)
            : base(gameState)
        {
            RankedActionTuples = rankedAvailableActionTuples;
        }
    }

    public class SessionResponseHintData : CardStrategyHintData
    {
        public GameSession Session { get; }
        public DecisionResponse Response { get; }

        public SessionResponseHintData(GameSession session, DecisionResponse response)
            : base(session.GameState)
        {
            this.Session = session;
            this.Response = response;
        }
    }

    public class ServerHintData : CardStrategyHintData
    {
        public Server Server { get; }

        public ServerHintData(CGameState gameState, Server server)
            : base(gameState)
        {
            Server = server;
        }
    }

    public class AbilityHintData : CardStrategyHintData
    {
        public AbilityInvocationData AbilityInvocationData { get; }

        public AbilityHintData(CGameState gameState, AbilityInvocationData abilityInvocationData)
            : base(gameState)
        {
            AbilityInvocationData = abilityInvocationData;
        }
    }

    public class AvailableActionsHintData : CardStrategyHintData, IAvailableActionsHintData
    {
        public List<(AvailableActionModel, AvailableAction)> AvailableActionTuples { get; }

        /// <summary>
        /// A fresh projection on each read, so changes made to the returned list are not kept in
        /// AvailableActionTuples.
        /// </summary>
        public List<AvailableAction> AvailableActions => AvailableActionTuples.Select((pair => pair.Item2))
            .ToList();

        public List<AvailableActionModel> AvailableActionModels => AvailableActionTuples.Select((pair => pair.Item1))
            .ToList();

        public AvailableActionsHintData(CGameState gameState, List<AvailableActionModel> relevantActions)
            : base(gameState)
        {
            // Relevant actions are generated against the state given here; a hint should not reuse
            // these tuples with another state.
            AvailableActionTuples = CardStrategyHints.GenerateAvailableActionTuplesForState(gameState, relevantActions);
        }
        public AvailableActionsHintData(CGameState gameState, List<(AvailableActionModel, AvailableAction)> availableActionTuples)
            : base(gameState)
        {
            AvailableActionTuples = availableActionTuples;
        }

    }

    public class CardSpecificServerHintData : ServerHintData, ICardSpecificHintData, IServerHintData
    {
        public CardInstance ThisCard { get; }

        public CardSpecificServerHintData(
            CGameState gameState,
            CardInstance thisCard,
            Server server)
            : base(gameState, server)
        {
            this.ThisCard = thisCard;
        }
    }

    /// <summary>
    /// A predicted set of actions, passed in with its purposes, rather than the actions currently
    /// available.
    /// </summary>
    public class PredictedActionsHintData : AvailableActionsHintData
    {
        public PredictedActionsHintData(
            CGameState gameState,
            List<AvailableActionModel> predictedActions,
            List<CardStrategyHints.For> forPurposes)
            : base(gameState, predictedActions)
        {
            // Replaces the empty list the base constructor created, so the caller's list is shared
            // rather than copied and later changes to it show up here.
            ForPurposes = forPurposes;
        }
    }

    public class AvailableActionsForAbilityHintData : AvailableActionsHintData, IAbilityHintData
    {
        public AbilityInvocationData AbilityInvocationData { get; }

        public AvailableActionsForAbilityHintData(CGameState gameState,
            List<(AvailableActionModel, AvailableAction)> availableActionTuples,
            AbilityInvocationData abilityInvocationData)
            : base(gameState, availableActionTuples)
        {
            AbilityInvocationData = abilityInvocationData;
        }
    }

    public class ActionReplacementHintData : RankedActionsHintData
    {
        public (AvailableActionModel, AvailableAction) NewActionTuple { get; }

        public AvailableAction NewAction => NewActionTuple.Item2;

        /// <summary>
        /// Only the first ranked tuple counts as the action being replaced; the constructor rejects
        /// an empty ranked list, so this index always exists once construction succeeds.
        /// </summary>
        public AvailableAction OldAction => RankedActionTuples[0].Item2;

        public ActionReplacementHintData(
            CGameState gameState,
            AvailableActionModel newAvailableActionModel,
            List<(AvailableActionModel, AvailableAction)> rankedAvailableActionTuples)
            : base(gameState, rankedAvailableActionTuples)
        {
            // This check runs after the base constructor has already stored the list, so an empty
            // list still throws before NewActionTuple is generated, and the object is never handed
            // out.
            if (rankedAvailableActionTuples.Count < 1)
            {
                throw new Exception("Ranked tuples is not allowed to be empty");
            }

            NewActionTuple = CardStrategyHints.GenerateAvailableActionTupleForState(gameState, newAvailableActionModel);
        }
    }

    public class AvailableActionsActionSpecificForPurposesHintData : AvailableActionsHintData, IAvailableActionHintData, ICardSpecificHintData
    {
        public (AvailableActionModel, AvailableAction) AvailableActionTuple { get; }
        public AvailableActionModel AvailableActionModel => AvailableActionTuple.Item1;
        public AvailableAction AvailableAction => AvailableActionTuple.Item2;

        /// <summary>
        /// Computed on every read, so it follows AvailableActionTuple, which is fixed once the
        /// constructor has run.
        /// </summary>
        public CardInstance ThisCard
        {
            get
            {
                // The card comes from the action itself, not from a constructor argument, so a
                // hint that asks for ThisCard on an action without a first card throws rather than
                // getting null.
                if (AvailableAction != null && AvailableAction.Card1 != null)
                {
                    return AvailableAction.Card1;
                }

                throw new Exception("Specific card instance was expected but not passed to strategy hint data");
            }
        }

        public AvailableActionsActionSpecificForPurposesHintData(
            CGameState gameState,
            List<AvailableActionModel> relevantActions,
            AvailableActionModel availableActionModel,
            List<CardStrategyHints.For> forPurposes)
            : base(gameState, CardStrategyHints.GenerateAvailableActionTuplesForState(gameState, relevantActions))
        {
            // Set after the base constructor, which has already put an empty purposes list in
            // place; this overwrites it with the caller's list.
            ForPurposes = forPurposes;
            AvailableActionTuple = CardStrategyHints.GenerateAvailableActionTupleForState(gameState, availableActionModel);
        }

        public AvailableActionsActionSpecificForPurposesHintData(
            CGameState gameState,
            List<(AvailableActionModel, AvailableAction)> availableActionTuples,
            AvailableActionModel availableActionModel,
            List<CardStrategyHints.For> forPurposes) : base(gameState, availableActionTuples)
        {
            // Same replacement as the other constructor; the two differ only in whether the
            // relevant action tuples are generated here or passed in already built.
            ForPurposes = forPurposes;
            AvailableActionTuple = CardStrategyHints.GenerateAvailableActionTupleForState(gameState, availableActionModel);
        }
    }

    public class AvailableActionsServerHintData : AvailableActionsHintData, IServerHintData
    {
        public Server Server { get; }

        public AvailableActionsServerHintData(
            CGameState gameState,
            List<AvailableActionModel> relevantActions,
            Server server)
            : base(gameState, relevantActions)
        {
            this.Server = server;
        }
    }

    public class AvailableActionsRankedActionsHintData : AvailableActionsHintData, IRankedActionsHintData
    {
        /// <summary>
        /// Kept apart from AvailableActionTuples: one is the relevant set and the other the ranked
        /// order, and both are generated from the same state.
        /// </summary>
        public List<(AvailableActionModel, AvailableAction)> RankedActionTuples { get; }

        public List<AvailableAction> RankedActions => RankedActionTuples.Select((pair => pair.Item2))
            .ToList();

        public List<AvailableActionModel> RankedActionModels => RankedActionTuples.Select((pair => pair.Item1))
            .ToList();

        public AvailableActionsRankedActionsHintData(
            CGameState gameState,
            List<AvailableActionModel> relevantActionModels,
            List<AvailableActionModel> rankedAvailableActionModels)
            : base(gameState, relevantActionModels)
        {
            RankedActionTuples = CardStrategyHints.GenerateAvailableActionTuplesForState(gameState, rankedAvailableActionModels);
        }
    }

    public class CardSpecificAvailableActionsHintData : AvailableActionsHintData, ICardSpecificHintData

    {
        public CardInstance ThisCard { get; }
        public CardSpecificAvailableActionsHintData(
            CGameState gameState,
            List<AvailableActionModel> relevantActions,
            CardInstance cardInstance)
            : base(gameState, relevantActions)
        {
            this.ThisCard = cardInstance;
        }
    }

    public class CardSpecificAvailableActionsServerHintData : CardSpecificAvailableActionsHintData, IServerHintData
    {
        public Server Server { get; }

        public CardSpecificAvailableActionsServerHintData(
            CGameState gameState,
            List<AvailableActionModel> relevantActions,
            CardInstance cardInstance,
            Server server)
            : base(gameState, relevantActions, cardInstance)
        {
            this.Server = server;
        }
    }

    public class AvailableActionsActionHintData : AvailableActionsHintData, IAvailableActionHintData
    {
        public (AvailableActionModel, AvailableAction) AvailableActionTuple { get; }
        public AvailableAction AvailableAction => AvailableActionTuple.Item2;

        public AvailableActionsActionHintData(
            CGameState gameState,
            List<AvailableActionModel> relevantActions,
            AvailableActionModel availableActionModel)
            : base(gameState, relevantActions)
        {
            AvailableActionTuple = CardStrategyHints.GenerateAvailableActionTupleForState(gameState, availableActionModel);
        }
    }

    public class CardChoiceForAbilityHintData : AbilityHintData, ICardChoiceHintData
    {
        public List<CardInstance> CardInstances { get; }

        public CardChoiceForAbilityHintData(
            CGameState gameState,
            List<CardInstance> cardInstances,
            AbilityInvocationData abilityInvocationData) : base(gameState, abilityInvocationData)
        {
            CardInstances = cardInstances;
        }
    }

    public class NumericChoiceForAbilityHintData : AbilityHintData, INumericChoiceHintData
    {
        public int Minimum { get; }
        public int Maximum { get; }
        /// <summary>
        /// Only meaningful when the numeric choice is a trace bid; this caps the runner link the
        /// bid is judged against.
        /// </summary>
        public int MaxRunnerLinkIfTracing { get; }

        public NumericChoiceForAbilityHintData(
            CGameState gameState,
            int minimum,
            int maximum,
            int maxRunnerLinkIfTracing,
            AbilityInvocationData abilityInvocationData) : base(gameState, abilityInvocationData)
        {
            Minimum = minimum;
            Maximum = maximum;
            MaxRunnerLinkIfTracing = maxRunnerLinkIfTracing;
        }
    }
    public class SimpleChoiceForAbilityHintData : AbilityHintData, ISimpleChoiceHintData
    {
        /// <summary>
        /// Each option pairs an id with a label; the id is what a hint is expected to return, in
        /// SimpleIndex or IntValue.
        /// </summary>
        public List<(int, string)> SimpleOptions { get; }
        public SimpleChoiceForAbilityHintData(
            CGameState gameState,
            List<(int, string)> simpleOptions,
            AbilityInvocationData abilityInvocationData) : base(gameState, abilityInvocationData)
        {
            SimpleOptions = simpleOptions;
        }
    }

    public class ServerChoiceForAbilityHintData : AbilityHintData, IServerChoiceHintData
    {
        public List<Server> Servers { get; }

        public ServerChoiceForAbilityHintData(
            CGameState gameState,
            List<Server> servers,
            AbilityInvocationData abilityInvocationData) : base(gameState, abilityInvocationData)
        {
            Servers = servers;
        }
    }
    
    /// <summary>
    /// Pairs a breaker with one piece of ice, for purposes such as CompatibleIcebreaker or
    /// CanGainStrength.
    /// </summary>
    public class IcebreakerIceHintData : CardStrategyHintData
    {
        public CardInstance IcebreakerCard;
        public CardInstance IceCard;

        public IcebreakerIceHintData(CGameState gameState, CardInstance icebreakerCard, CardInstance iceCard) : base(gameState)
        {
            IcebreakerCard = icebreakerCard;
            IceCard = iceCard;
        }
    }
    
    /// <summary>
    /// Pairs a card with the card it acts on, for purposes such as RunAssistance or DefensiveValue.
    /// </summary>
    public class TargetCardHintData : CardStrategyHintData
    {
        public CardInstance SourceCard;
        public CardInstance TargetCard;

        public TargetCardHintData(CGameState gameState, CardInstance sourceCard, CardInstance targetCard) : base(gameState)
        {
            SourceCard = sourceCard;
            TargetCard = targetCard;
        }
    }
}
