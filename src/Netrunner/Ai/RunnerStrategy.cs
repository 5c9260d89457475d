/*
 * Chooses the Runner's response to each decision the game engine asks for, combining heuristics
 * from CardStrategyHints with Monte Carlo search over copied game sessions. GetResponse is the
 * entry point. It archives the log and catches up turn history. It then sends available-action
 * requests through wastefulness filtering and GetAvailableActionsResponseInternal, and all other
 * requests through GetOtherResponseInternal. A final check may swap the chosen action for one that
 * dominates it. Run decisions rely on CalculateServerPotentials scoring each runnable server,
 * PredictAndCalculateRun simulating the steps that open a run, and CalculateRun searching for a
 * profitable path; their shared state lives in CardStrategyHints and is rewritten as each request
 * is answered.
 */
using Netrunner.Engine;
using Netrunner.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Netrunner.Ai {
  /// <summary>
  /// Each instance is bound to the CGameState passed to its constructor and keeps its caches and
  /// logs across every request it answers.
  /// </summary>
  public class RunnerStrategy : IStrategy {
    private readonly CardDatabase mCardDatabase;
    private readonly CGameState mGameState;
    private readonly CardStrategyHints mCardStrategyHints;
    /// <summary>
    /// Receives each completed turn's History through AddTurn in GetResponse; its Turns count tells
    /// how far that history has been caught up.
    /// </summary>
    private readonly StrategyStateCache mStrategyStateCache;
    /// <summary>
    /// One entry per GetResponse call, holding the messages logged while producing the previous
    /// response; they are moved here from mRecentLog before the next request is handled.
    /// </summary>
    private readonly List<List<string>> mArchivedLog = new List<List<string>>();
    /// <summary>
    /// Messages logged since the current GetResponse call began; Log appends the bare message here
    /// and also writes a prefixed copy through Utilities.Log.
    /// </summary>
    private readonly List<string> mRecentLog = new List<string>();

    /// <summary>
    /// Minimum value of a run path's final search node for a run to be adopted.
    /// CalculateServerPotentials also uses it as the weight per estimated credit of a non-hostile
    /// asset, so an asset worth 5 credits scores 0.5.
    /// </summary>
    public const double RUN_PATH_VALUE_THRESHOLD = 0.1;

    // Need to keep this reference or the underlying AIEventStream might be garbage collected.
    private readonly AiKnowledgeStream mAiKnowledgeStream;

    // mLogicContext - For debugging. Captures the current area of code logic is in for error reporting.
    private string mLogicContext = "";

    /// <summary>
    /// Optional progress callback handed on to CardStrategyHints and to every Monte Carlo search
    /// started here; it may be null.
    /// </summary>
    private readonly Action<int, float>? mProgressFunc;

    /// <summary>
    /// The response most recently returned by GetResponse; the same object is also stored in
    /// CardStrategyHints.RunnerLastResponse.
    /// </summary>
    public DecisionResponse? LastResponse;

    /// <summary>
    /// Actions that take precedence over every heuristic except a forced pass. The front entry is
    /// chosen whenever it equals a legal option, and it is then removed. If the front entry is not
    /// legal right now, it stays queued and the normal logic runs.
    /// </summary>
    public List<AvailableActionModel> ActionQueue;

    public CardStrategyHints GetCardStrategyHints() {
      return mCardStrategyHints;
    }

    public List<List<string>> ArchivedLog {
      get {
        return mArchivedLog;
      }
    }

    public List<string> RecentLog {
      get {
        return mRecentLog;
      }
    }

    public AiKnowledgeStream KnowledgeStream {
      get {
        return mAiKnowledgeStream;
      }
    }

    /// <summary>
    /// Set only by a constructor called with setGlobalInstance true. A second such construction
    /// throws until ClearGlobalInstance resets the field.
    /// </summary>
    private static RunnerStrategy? globalInstance = null;
    public static RunnerStrategy GetGlobalInstance() {
      if (globalInstance == null) {
        throw new InvalidOperationException("Can't call for static instance, none has been set.");
      }
      return globalInstance;
    }

    /// <summary>
    /// Returns null instead of throwing when no global instance has been registered.
    /// </summary>
    public static RunnerStrategy? GetGlobalInstanceOrNull() {
      return globalInstance != null ? GetGlobalInstance() : null;
    }
    public static void ClearGlobalInstance() {
      globalInstance = null;
    }

    /// <summary>
    /// setGlobalInstance registers this object as the static instance. The check that throws when
    /// one is already registered comes after all fields have been set up.
    /// </summary>
    public RunnerStrategy(CardDatabase db, CGameState gameState, Action<int, float>? onAiProgress = null, bool setGlobalInstance = false) {
      mCardDatabase = db;
      mGameState = gameState;
      // Previous sessions are kept so that GetResponse can walk back through GetPreviousSession
      // and recover each turn's LastTurnHistory.
      mGameState.HACK_GetGameSession().StorePreviousSessions = true;

      mStrategyStateCache = new StrategyStateCache();

      mProgressFunc = onAiProgress;

      ActionQueue = new List<AvailableActionModel>();

      // As with the other mGameState, the AIEventStream needs to be kept in an instance variable of Strategy to prevent
      // garbage collection.
      if (mGameState.HACK_GetGameSession().AIKnowledgeEventStream == null) {
        // The knowledge stream is shared per game session: the first strategy on a session creates
        // and attaches it, and later strategies on the same session reuse the attached one. That
        // stored stream must be an AiKnowledgeStream for the cast below to succeed.
        mAiKnowledgeStream = new AiKnowledgeStream(mGameState);
        mGameState.HACK_GetGameSession().AIKnowledgeEventStream = mAiKnowledgeStream;
      }
      else {
        mAiKnowledgeStream = (AiKnowledgeStream)mGameState.HACK_GetGameSession().AIKnowledgeEventStream;
      }

      // mCardStrategyHints needs much of the above values initialized for it to do it's caching initalization logic, so it comes last
      mCardStrategyHints = new CardStrategyHints(
        db: db,
        strategy: this,
        knowledgeStream: mAiKnowledgeStream,
        strategyStateCache: mStrategyStateCache,
        onAiProgress: mProgressFunc
      );

      if (setGlobalInstance) {
        if (globalInstance != null) {
          throw new InvalidOperationException("Not thread-safe, limit to one instance at a time.");
        }
        globalInstance = this;
      }
    }

    /// <summary>
    /// Prefixes the logged line with the current mLogicContext when it is not empty, for example
    /// "Runner AI, Mulligan: ...", while mRecentLog keeps only the bare message.
    /// </summary>
    private void Log(string message) {
      mRecentLog.Add(message);
      Utilities.Log("Runner AI" + (mLogicContext != "" ? ", " + mLogicContext : "") + ": " + message);
    }

    /// <summary>
    /// Filters the cards with GetCardsWorthKeeping, then returns a copy ordered by the Runner
    /// priority that CardStrategyHints assigns.
    /// </summary>
    private List<CardInstance> GetSortedCardsWorthKeeping(List<CardInstance> cards) {
      List<CardInstance> cardsWorthKeeping = GetCardsWorthKeeping(cards);

      List<CardInstance> cardsWorthKeepingSortedByUsefulness = mCardStrategyHints.GetCopyOfCardListSortedByRunnerPriority(mGameState, cardsWorthKeeping);

      return cardsWorthKeepingSortedByUsefulness;
    }

    /// <summary>
    /// A card must first pass the basic wasteful-install check. It is then kept if the hints call
    /// it useful for keeping, or if it has a console or breaker subtype the Runner lacks. While an
    /// essential breaker subtype is missing, it is also kept if it is an AI, a Trojan, or an
    /// icebreaker with none of the Decoder, Fracter or Killer subtypes.
    /// </summary>
    private List<CardInstance> GetCardsWorthKeeping(List<CardInstance> cards) {
      // Starts with all four subtypes and removes each one already held by an installed card or by
      // a card the hints say could be fetched on demand; for example, an installed Killer leaves
      // Console, Fracter and Decoder.
      var subtypesNotYetAvailable = new List<Subtype>() { Subtype.Console, Subtype.Fracter, Subtype.Decoder, Subtype.Killer };

      List<CardInstance> availableCards =
        mGameState.GetInstalledRunnerCards()
        .Concat(mCardStrategyHints.GetCardsThatCouldBeProvidedOnDemand(mGameState))
        .ToList();
      foreach (CardInstance card in availableCards) {
        List<Subtype> cardSubtypes = card.GetFinalSubtypes();
        // Iterates backwards so that RemoveAt does not shift the next element past the loop index.
        for (int i = subtypesNotYetAvailable.Count - 1; i > -1; i--) {
          if (cardSubtypes.Contains(subtypesNotYetAvailable[i])) {
            subtypesNotYetAvailable.RemoveAt(i);
          }
        }
      }

      // Only the count is used: any positive number turns on the AI, Trojan and generic-breaker
      // keep rules below.
      int essentialBreakerSubtypesMissing = CardStrategyHints.GetEssentialBreakerSubtypesNotInGripOrExclusions(mGameState, availableCards, null).Count;

      List<CardInstance> cardsWorthKeeping = new List<CardInstance>();
      foreach (CardInstance card in cards) {
        bool cardWorthKeeping = false;
        // An empty install list and a null action are passed, so the check judges the card on its
        // own rather than against competing install options.
        if (mCardStrategyHints.IsBasicWastefulInstallCheckPassed(mGameState, card, new List<AvailableActionModel>(), null)) {
          cardWorthKeeping = mCardStrategyHints.IsCardUsefulFor(mGameState, card, CardStrategyHints.For.WorthKeeping);

          List<Subtype> subtypes = card.GetFinalSubtypes();
          if (subtypesNotYetAvailable.Any(a => subtypes.Contains(a))) {
            cardWorthKeeping = true;
          }
          if (essentialBreakerSubtypesMissing > 0) {
            if (subtypes.Contains(Subtype.AI) || subtypes.Contains(Subtype.Trojan)) {
              cardWorthKeeping = true;
            }
            else if (subtypes.Contains(Subtype.Icebreaker) && !subtypes.Contains(Subtype.Decoder) && !subtypes.Contains(Subtype.Fracter) && !subtypes.Contains(Subtype.Killer)) {
              cardWorthKeeping = true;
            }
          }
        }
        // A card is rejected when a different card with the same title is already kept, so several
        // copies count once and the first copy in input order wins.
        if (cardWorthKeeping && !cardsWorthKeeping.Any(c => (c != card && c.Info.Title == card.Info.Title))) {
          cardsWorthKeeping.Add(card);
        }
      }

      return cardsWorthKeeping;
    }

    /// <summary>
    /// Returns an ordered list of candidate responses; GetResponse takes the first and passes the
    /// whole list to its dominance check. Several early exits return one response: forced pass,
    /// queued action, sole option, planned run, trigger hint, ability hint, mid-run search and
    /// trigger simulation. Otherwise sections append in priority order: access handling, click
    /// abilities, tag removal, the chosen run, draw or hand-size economy, credit economy, installs,
    /// other abilities, basic clicks and remaining installs. The same action can be appended more
    /// than once.
    /// </summary>
    private List<AvailableActionsResponse> GetAvailableActionsResponseInternal(AvailableActionsRequest aareq, List<AvailableActionModel> nonWastefulOptions, RulesStateMachine rulesStateMachine, DecisionResponse? bestMidRunResponse) {
      // Wish actions are dropped here, as in GetResponse, so that logging and fallback choices
      // never see them.
      List<AvailableActionModel> legalOptions = aareq.Actions.Where(aa => (aa.Type != PlayerActionType.Wish)).ToList();

      Log($"{mGameState.TurnState} (AvailableActionsRequest) choosing from:");
      foreach (AvailableActionModel action in legalOptions) {
        // Options that are legal but were filtered out as wasteful get a marker, which is only
        // printed when at least one option was filtered.
        Log(" - " + action.GetAvailableActionString(mGameState) + (nonWastefulOptions.Count < legalOptions.Count && !nonWastefulOptions.Contains(action) ? " *wasteful*" : ""));
      }

      if (legalOptions.Count == 1 && legalOptions[0].Type == PlayerActionType.PassPriority) {
        Log("Autochoosing Pass Priority");
        return new List<AvailableActionsResponse> { new AvailableActionsResponse { ChosenAction = legalOptions[0] } };
      }

      // The queued action is matched with AreEqual against the legal list, and the legal instance
      // is returned so the response refers to the engine's own model.
      if (ActionQueue.Count > 0) {
        mLogicContext = "Checking for queued action";
        AvailableActionModel queuedAction = ActionQueue[0];
        foreach (AvailableActionModel referenceAction in legalOptions) {
          if (AvailableActionModel.AreEqual(queuedAction, referenceAction)) {
            ActionQueue.RemoveAt(0);
            return new List<AvailableActionsResponse> { new AvailableActionsResponse { ChosenAction = referenceAction } };
          }
        }
      }

      // A single surviving non-wasteful option is taken without further analysis, even when it is
      // a run or an install.
      if (nonWastefulOptions.Count == 1) {
        Log("Autochoosing the only non-wasteful option");
        return new List<AvailableActionsResponse> { new AvailableActionsResponse { ChosenAction = nonWastefulOptions[0] } };
      }

      // Distinct action types of the non-wasteful options; many later steps test membership here
      // instead of scanning the options again.
      var actionTypesExceptWasteful = nonWastefulOptions.Select(action => action.Type).Distinct().ToList();
      // When every non-wasteful action is a run and a server is already planned, the legal run to
      // that server is chosen without recomputing. If no legal run targets that server, the normal
      // logic continues.
      if (!actionTypesExceptWasteful.Any(at => at != PlayerActionType.Run) && mCardStrategyHints.RunPlanning.Server != null) {
        mLogicContext = "Checking for server already decided to run";
        foreach (AvailableActionModel ac in legalOptions) {
          if (ac.ServerId == mCardStrategyHints.RunPlanning.Server.InstanceID) {
            return new List<AvailableActionsResponse> { new AvailableActionsResponse { ChosenAction = ac } };
          }
        }
      }

      mLogicContext = "Cards in hand worth keeping";
      // Keeps grip cards that either have no legal action or have at least one non-wasteful
      // action, so a card whose only actions were all judged wasteful is left out of the keep
      // list.
      var cardsInHandOutsideWastefulList = mGameState.Grip.Where(c => !legalOptions.Any(action => action.Card1Id == c.InstanceID) || nonWastefulOptions.Any(action => action.Card1Id == c.InstanceID));
      // The cached keep list is read later in this method by assist selection, the credit economy
      // filter, the run damage flag and discard priorities, so it must be refreshed before those
      // steps.
      mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping = GetSortedCardsWorthKeeping(cardsInHandOutsideWastefulList.ToList());

      List<int> cardIdsInHandWorthKeeping = mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping.Select(cihwk => cihwk.InstanceID).ToList();

      Log($"{mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping.Count} [{string.Join(", ", mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping)}]");

      mLogicContext = "Checking trigger or pass priority (card hint)";
      // When the only choice is between a trigger and passing priority, the card hint is tried
      // first; if it declines, a general simulation is tried further down.
      if (actionTypesExceptWasteful.Count == 2 && actionTypesExceptWasteful.Contains(PlayerActionType.SelectTrigger) && actionTypesExceptWasteful.Contains(PlayerActionType.PassPriority)) {
        AvailableActionModel? bestTriggerAction = mCardStrategyHints.GetBestTriggerAction(mGameState, nonWastefulOptions);
        if (bestTriggerAction != null) {
          Log("Deciding based on card strategy hint");
          return new List<AvailableActionsResponse> { new AvailableActionsResponse { ChosenAction = bestTriggerAction } };
        }
      }

      mLogicContext = "Checking for resolving ability";
      AbilityInvocationData? abilityInvocationData = null;
      // While an ability is resolving, that ability's hint can pick the action, using the
      // non-wasteful options paired with the invocation data.
      if (rulesStateMachine is ExecutionContext ec) {
        abilityInvocationData = ec.AbilityActivation?.Data;

        var hintData = new AvailableActionsForAbilityHintData(mGameState, CardStrategyHints.GenerateAvailableActionTuplesForState(mGameState, nonWastefulOptions), abilityInvocationData);
        var action = mCardStrategyHints.GetBestAvailableActionModelOrNull(hintData, CardStrategyHints.For.ResolvingAbilityAction);
        if (action != null) {
          return new List<AvailableActionsResponse> { new AvailableActionsResponse { ChosenAction = action } };
        }
      }

      // A mid-run search result computed by GetResponse takes precedence over all of the remaining
      // economy and install heuristics.
      if (bestMidRunResponse != null) {
        return new List<AvailableActionsResponse> { bestMidRunResponse as AvailableActionsResponse };
      }

      if (actionTypesExceptWasteful.Count == 2 && actionTypesExceptWasteful.Contains(PlayerActionType.SelectTrigger) && actionTypesExceptWasteful.Contains(PlayerActionType.PassPriority)) {
        mLogicContext = "Choosing trigger or pass priority (general)";
        // Simulates ahead until priority is passed and uses that decision; if it finds nothing,
        // passing priority is the default.
        DecisionResponse? forwardLookResponse = mCardStrategyHints.GetBestGeneralDecisionUntilPassPriority(PlayerSide.Runner, mGameState, mProgressFunc);
        if (forwardLookResponse != null) {
          Log("Deciding based on short-future simulation");
          return new List<AvailableActionsResponse> { forwardLookResponse as AvailableActionsResponse };
        }

        Log("Defaulting to pass priority");
        // First cannot fail here because this branch is only entered when PassPriority is among
        // the non-wasteful types.
        return new List<AvailableActionsResponse>() { new AvailableActionsResponse { ChosenAction = nonWastefulOptions.First(action => action.Type == PlayerActionType.PassPriority) } };
      }

      mLogicContext = "Beginning AvailableActionsRequest";
      List<AvailableActionsResponse> rankedResponses = new List<AvailableActionsResponse>();
      // This value is only logged; each later section calls IsSufficientEconomy again.
      bool sufficientEconomy = mCardStrategyHints.IsSufficientEconomy(mGameState, PlayerSide.Runner, true);
      if (sufficientEconomy) {
        Log($"Don't need more credits right now (have {mGameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner)})");
      }
      else {
        Log($"Credits are a bit of a priority right now (only have {mGameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner)})");
      }

      mLogicContext = "Considering activate ability or return accessed card";
      // During access, activations the hints do not exclude come first, then a basic trash if the
      // hints favor trashing, then returning the card.
      if (actionTypesExceptWasteful.Contains(PlayerActionType.ReturnAccessedCard)) {
        var sacraficialAction = nonWastefulOptions.First(aam => aam.Type == PlayerActionType.ReturnAccessedCard);
        if (actionTypesExceptWasteful.Contains(PlayerActionType.Activate)) {
          foreach (AvailableActionModel nonWastefulOption in nonWastefulOptions.Where(nwo => nwo.Type == PlayerActionType.Activate)) {
            if (!mCardStrategyHints.IsActionExcluded(mGameState, nonWastefulOptions, nonWastefulOption, new List<CardStrategyHints.For>())) {
              Log("Deciding based on card strategy hint: " + nonWastefulOption.GetAvailableActionString(mGameState));
              rankedResponses.Add(new AvailableActionsResponse() { ChosenAction = nonWastefulOption });
            }
          }
        }

        mLogicContext = "Checking for trash on access";
        if (actionTypesExceptWasteful.Contains(PlayerActionType.BasicAccessTrash) && mCardStrategyHints.GetWhetherToBasicTrashAccessedCard(mGameState, nonWastefulOptions)) {
          Log("Next preference is basic trash action");
          rankedResponses.Add(new AvailableActionsResponse() { ChosenAction = nonWastefulOptions.First(aam => aam.Type == PlayerActionType.BasicAccessTrash) });
        }

        // Returning the card is ranked only when no action type other than return, activate and
        // basic trash is available; for example, with those three present it is ranked after the
        // others.
        if (!actionTypesExceptWasteful.Any(uat => (uat != PlayerActionType.ReturnAccessedCard && uat != PlayerActionType.Activate && uat != PlayerActionType.BasicAccessTrash))) {
          Log("Next preference is return accessed card");
          rankedResponses.Add(new AvailableActionsResponse() { ChosenAction = sacraficialAction });
        }
      }

      mLogicContext = "Considering activate click ability";
      // Only abilities whose activation cost includes at least one click are ranked here;
      // non-icebreaker abilities are ranked again in a later section, and repeats are removed when
      // ranking.
      if (actionTypesExceptWasteful.Contains(PlayerActionType.Activate)) {
        foreach (AvailableActionModel nonWastefulOption in nonWastefulOptions.Where(nwo => nwo.Type == PlayerActionType.Activate)) {
          // The ability is looked up by AbilityId among the card's final paid abilities, and an
          // ability that is not found is skipped.
          var ability = mGameState.GetInstanceFromId(nonWastefulOption.Card1Id).GetFinalPaidAbilities().FirstOrDefault(aa => aa.AbilityId == nonWastefulOption.AbilityId);
          if (ability != null && ability.ActivationCost.Clicks > 0 && !mCardStrategyHints.IsActionExcluded(mGameState, nonWastefulOptions, nonWastefulOption, new List<CardStrategyHints.For>())) {
            Log("Deciding based on card strategy hint: " + nonWastefulOption.GetAvailableActionString(mGameState));
            rankedResponses.Add(new AvailableActionsResponse() { ChosenAction = nonWastefulOption });
          }
        }
      }

      mLogicContext = "Checking for priority credit economy action";
      // Only activations and actions on kept cards are considered, so an economy card the keep
      // logic rejected is not prioritised; the result is only logged here and is ranked in the
      // economy sections below.
      AvailableActionModel? bestCreditEconomy = mCardStrategyHints.GetBestCreditEconomyActionOrNull(mGameState, nonWastefulOptions.Where(option => option.Type == PlayerActionType.Activate || cardIdsInHandWorthKeeping.Contains(option.Card1Id)).ToList());

      Log(bestCreditEconomy == null ? "None" : bestCreditEconomy.GetAvailableActionString(mGameState));

      mLogicContext = "Checking for tag-removal";
      // With tags, the event whose tag-removal value is highest and above 0 is ranked, followed by
      // the basic shake-tag action if available; an event scoring 0 or less is never picked
      // because bestValue starts at 0.
      if (mGameState.Tags > 0) {
        int bestValue = 0;
        AvailableActionModel? bestCandidate = null;
        foreach (AvailableActionModel action in nonWastefulOptions.Where(aam => aam.Type == PlayerActionType.PlayEventOrOp)) {
          int cardValue = mCardStrategyHints.GetTagRemoval(mGameState, mGameState.GetInstanceFromId(action.Card1Id));
          if (cardValue > bestValue) {
            bestValue = cardValue;
            bestCandidate = action;
          }
        }
        if (bestCandidate != null) {
          rankedResponses.Add(new AvailableActionsResponse() { ChosenAction = bestCandidate });
        }

        if (actionTypesExceptWasteful.Contains(PlayerActionType.ShakeTag)) {
          rankedResponses.Add(new AvailableActionsResponse() { ChosenAction = nonWastefulOptions.First(action => action.Type == PlayerActionType.ShakeTag) });
        }
      }

      mLogicContext = "Server potentials";
      // Servers are ordered by potential from highest to lowest, so servers[0] is the first
      // candidate; preferredServerToRun remembers it even if it is rejected below.
      if (actionTypesExceptWasteful.Contains(PlayerActionType.Run)) {
        var servers = mCardStrategyHints.ServerList.OrderByDescending(s => s.Value.Potential).Select(s => s.Key).ToList();
        Server bestServerToRun = servers[0];
        RunPath? cachedRunPathToAdopt = null;
        Server preferredServerToRun = bestServerToRun;

        // A top server whose stored potential is below 0.5, for example 0.41, is not run directly.
        double minPotentialToRun = 0.5;
        if (mCardStrategyHints.ServerList[bestServerToRun].Potential < minPotentialToRun) {
          bestServerToRun = null!;
        }

        // RunPlanning is reset so later hint calls do not see a stale target when no server
        // qualifies.
        if (bestServerToRun == null) {
          // Ensure that when server is null, potential is zero because we're keeping a separate record for these values at the moment
          mCardStrategyHints.RunPlanning.Potential = 0;
          mCardStrategyHints.RunPlanning.Server = null!;
          mCardStrategyHints.RunPlanning.IsRunToTax = false;
        }
        else {
          mCardStrategyHints.RunPlanning.Potential = mCardStrategyHints.ServerList[bestServerToRun].Potential;
          mCardStrategyHints.RunPlanning.Server = bestServerToRun;
          mCardStrategyHints.RunPlanning.IsRunToTax = false;

          mLogicContext = $"Check whether successful run is possible for {bestServerToRun}";

          // Damage is tolerated only when no grip card is worth keeping. Jacking out and steal or
          // trash prevention are not allowed in this pre-run estimate.
          var runCalculatorFlags = new RunCalculatorFlags(
              allowJackOut: false,
              allowDamage: mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping.Count == 0,
              allowPreventSteal: false,
              allowPreventTrash: false
          );
          Log($"Calculating unassisted run path ( {runCalculatorFlags} )");
          Log($"Clearing any existing cached path for {bestServerToRun}");
          // Removing the cached path and its expiry marker forces CalculateRun to search this
          // server again instead of reusing an old path.
          mCardStrategyHints.RunnerPathCache.Remove(bestServerToRun.InstanceID);
          mCardStrategyHints.ExpiredRunnerPathCaches.RemoveAll(instanceId => instanceId == bestServerToRun.InstanceID);
          RunPath rp = PredictAndCalculateRun(
            bestServerToRun,
            mCardStrategyHints.ServerList[bestServerToRun].BestAction,
            runCalculatorFlags,
            mCardStrategyHints.ServerList[bestServerToRun].RequiredFinalActionType
          );
          // A path is valued by its last search node; an empty path, which CalculateRun returns
          // when it gives up, scores 0.
          double bestServerPathValue = 0;
          if (rp.MCSTNodes.Count > 0) {
            bestServerPathValue = rp.MCSTNodes[^1].Value;
          }

          RunPath assistedRP = new(mGameState);
          double assistedRunPathValue = 0;
          AvailableActionModel? bestAssist = null;

          // Assistance is sought when the planned action is a plain run, or when the unassisted
          // path scores below the threshold.
          if (mCardStrategyHints.ServerList[bestServerToRun].BestAction.Type == PlayerActionType.Run || bestServerPathValue < RUN_PATH_VALUE_THRESHOLD) {
            List<Subtype> breakerLikeSubtypes = new List<Subtype> { Subtype.Icebreaker, Subtype.Trojan };

            // With one click or fewer there is no click to install and then run, so install
            // assists are skipped and only GetBestRunAssistance is consulted.
            if (mGameState.GetRemainingClicks(PlayerSide.Runner) > 1) {
              Log("Checking if there are any breakers to install from: " + string.Join(", ", nonWastefulOptions.Select(aam => aam.GetAvailableActionString(mGameState))));
              AvailableActionModel? bestAssistInstallAction = null;
              int bestAssistNum = -1;

              // Install of a kept Icebreaker or Trojan scores the number of known ice it is
              // compatible with; a kept tutor event scores the most known ice sharing one subtype.
              // Other options stay at -1 and cannot win, as the best starts at -1; a breaker
              // fitting no ice scores 0 and still wins if nothing scores higher.
              var serverIceCardsKnownToRunner = bestServerToRun.Ice.Where(iceCard => mCardStrategyHints.IsCardKnownToRunner(iceCard)).ToList(); // This includes rezzed ice
              foreach (AvailableActionModel option in nonWastefulOptions) {
                int assistNum = -1;
                var optionCard = mGameState.GetInstanceFromId(option.Card1Id);
                if (option.Type == PlayerActionType.InstallRunner && mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping.Any(ciwk => ciwk.InstanceID == option.Card1Id)) {
                  if (optionCard.GetFinalSubtypes().Any(subtype => breakerLikeSubtypes.Contains(subtype))) {
                    assistNum = serverIceCardsKnownToRunner.Count(iceCard => mCardStrategyHints.IsCompatibleBreakerForIce(mGameState, optionCard, iceCard, PlayerSide.Runner));
                  }
                }
                else if (option.Type == PlayerActionType.PlayEventOrOp && mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping.Any(ciwk => ciwk.InstanceID == option.Card1Id) && mCardStrategyHints.IsCardUsefulFor(mGameState, optionCard, CardStrategyHints.For.IcebreakerTutor)) {
                  assistNum = 0;
                  // 1. Find the best possible breaker subtype run assistance
                  Dictionary<Subtype, int> breakerSubtypeToScoreTotal = new Dictionary<Subtype, int>();
                  foreach (CardInstance iceCard in serverIceCardsKnownToRunner) {
                    List<Subtype> subtypes = iceCard.GetFinalSubtypes();
                    foreach (Subtype subtype in subtypes) {
                      if (breakerSubtypeToScoreTotal.ContainsKey(subtype)) {
                        breakerSubtypeToScoreTotal[subtype]++;
                      }
                      else {
                        breakerSubtypeToScoreTotal[subtype] = 1;
                      }
                    }
                  }
                  foreach (Subtype subtype in breakerSubtypeToScoreTotal.Keys) {
                    if (breakerSubtypeToScoreTotal[subtype] > assistNum) {
                      assistNum = breakerSubtypeToScoreTotal[subtype];
                    }
                  }
                }

                if (assistNum > bestAssistNum) {
                  bestAssistInstallAction = option;
                  bestAssistNum = assistNum;
                }
              }
              if (bestAssistInstallAction != null) {
                bestAssist = bestAssistInstallAction;
              }
            }

            // Falls back to the general run-assistance hint when no install or tutor scored at
            // least 0.
            if (bestAssist == null) {
              Utilities.Log("Checking run assistance options");
              ActionValue bestRunAssistance = mCardStrategyHints.GetBestRunAssistance(mGameState, nonWastefulOptions, bestServerToRun);
              if (bestRunAssistance != null) {
                bestAssist = bestRunAssistance.Action;
              }
            }

            // The assisted path is calculated by simulating the assist action first, with the same
            // flags as the unassisted estimate.
            if (bestAssist != null) {
              Log("Maybe " + mGameState.GetInstanceFromId(bestAssist.Card1Id).Info.Title + " would help?");
              Log($"Clearing any existing cached path for {bestServerToRun}");
              mCardStrategyHints.RunnerPathCache.Remove(bestServerToRun.InstanceID);
              mCardStrategyHints.ExpiredRunnerPathCaches.RemoveAll(instanceId => instanceId == bestServerToRun.InstanceID);
              assistedRP = PredictAndCalculateRun(bestServerToRun, bestAssist, new RunCalculatorFlags(allowJackOut: false, allowDamage: mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping.Count == 0, allowPreventSteal: false, allowPreventTrash: false), mCardStrategyHints.ServerList[bestServerToRun].RequiredFinalActionType);
              if (assistedRP.MCSTNodes.Count > 0) {
                assistedRunPathValue = assistedRP.MCSTNodes[^1].Value;
              }
            }
          }

          // COMPARE
          if (bestServerPathValue < RUN_PATH_VALUE_THRESHOLD && assistedRunPathValue < RUN_PATH_VALUE_THRESHOLD) {
            // Neither path reaches the threshold, so no server is adopted yet, and the tax-run and
            // next-server fallbacks below get a chance.
            bestServerToRun = null!;
          }
          else if (assistedRunPathValue > bestServerPathValue * 1.1) {
            // Reached only when the assisted value exceeds 1.1 times the unassisted one: with 0.5
            // unassisted, 0.56 switches the server's best action to the assist, while 0.55 keeps
            // the plain path. bestAssist is set here, because without it the assisted value stays
            // 0 and cannot win.
            mCardStrategyHints.ServerList[bestServerToRun].BestAction = bestAssist!;
            cachedRunPathToAdopt = assistedRP;
          }
          else {
            // Puts the unassisted path back in the cache, because the assisted calculation
            // overwrote the entry for this server.
            mCardStrategyHints.RunnerPathCache[bestServerToRun.InstanceID] = rp;
            cachedRunPathToAdopt = rp;
          }
        }

        // A run on another server with unrezzed ice is considered when no server was adopted and
        // the preferred one has unrezzed ice. The candidate is the highest-potential other server
        // whose last listed ice is unrezzed and whose potential is at least 0.5. IsRunToTax is set
        // before calculating so CalculateRun applies its looser tax-run budget test.
        if (bestServerToRun == null && preferredServerToRun != null) {
          bool unrezzedIceInPreferredServer = preferredServerToRun.Ice.Any(card => !card.IsRezzed);
          if (unrezzedIceInPreferredServer) {
            mLogicContext = "Checking for run to tax Corp";
            Server? serverToTaxCorp = servers.FirstOrDefault(server => server != preferredServerToRun && server.Ice.Count > 0 && !server.Ice.Last().IsRezzed && mCardStrategyHints.ServerList[server].Potential >= minPotentialToRun);
            if (serverToTaxCorp != null) {
              Log($"Maybe {serverToTaxCorp}? (rezzing the {serverToTaxCorp.Ice.Count(card => !card.IsRezzed)} unrezzed ice in {serverToTaxCorp} might reduce Corp ability to rez the {preferredServerToRun.Ice.Count(card => !card.IsRezzed)} unrezzed ice in {preferredServerToRun} or afford other things)");
              mCardStrategyHints.RunPlanning.Potential = mCardStrategyHints.ServerList[serverToTaxCorp].Potential;
              mCardStrategyHints.RunPlanning.Server = serverToTaxCorp;
              mCardStrategyHints.RunPlanning.IsRunToTax = true;
              Log($"Clearing any existing cached path for {serverToTaxCorp}");
              mCardStrategyHints.RunnerPathCache.Remove(serverToTaxCorp.InstanceID);
              mCardStrategyHints.ExpiredRunnerPathCaches.RemoveAll(instanceId => instanceId == serverToTaxCorp.InstanceID);
              RunPath rp = PredictAndCalculateRun(
                serverToTaxCorp,
                mCardStrategyHints.ServerList[serverToTaxCorp].BestAction,
                new RunCalculatorFlags(allowJackOut: false, allowDamage: mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping.Count == 0, allowPreventSteal: false, allowPreventTrash: false),
                mCardStrategyHints.ServerList[serverToTaxCorp].RequiredFinalActionType
              );
              // The tax run is adopted if its path reaches the threshold; otherwise RunPlanning
              // returns to the preferred server without the tax flag.
              if (rp.MCSTNodes.Count > 0 && rp.MCSTNodes[^1].Value >= RUN_PATH_VALUE_THRESHOLD) {
                bestServerToRun = serverToTaxCorp;
                cachedRunPathToAdopt = rp;
              }
              else {
                mCardStrategyHints.RunPlanning.Potential = mCardStrategyHints.ServerList[preferredServerToRun].Potential;
                mCardStrategyHints.RunPlanning.Server = preferredServerToRun;
                mCardStrategyHints.RunPlanning.IsRunToTax = false;
              }
            }
          }
        }

        // Tries lower-ranked servers in order from index 1 until one is adopted. Since the list is
        // sorted, the loop stops at the first server under the potential floor. It continues only
        // while economy is sufficient, unless the server has no ice and no root cards.
        if (bestServerToRun == null && preferredServerToRun != null && servers.Count > 0) {
          mLogicContext = "Checking for another server to run";
          // The floor is 1.0, raised to minPotentialToRun only if that were higher, so with 0.5 it
          // stays 1.0.
          double potentialFloor = 1.0;
          double dangerousDamageFloor = 0.5;
          if (potentialFloor < minPotentialToRun) {
            potentialFloor = minPotentialToRun;
          }
          int index = 1;
          for (; bestServerToRun == null && index < servers.Count && (mCardStrategyHints.IsSufficientEconomy(mGameState, PlayerSide.Runner, true) || (servers[index].Ice.Count + servers[index].Root.Count < 1)) && mCardStrategyHints.ServerList[servers[index]].Potential >= potentialFloor; index++) {
            double nextBestServerToRunPotential = mCardStrategyHints.ServerList[servers[index]].Potential;
            Server nextBestServerToRun = servers[index];
            Log($"Maybe {nextBestServerToRun}?");
            mCardStrategyHints.RunPlanning.Potential = nextBestServerToRunPotential;
            mCardStrategyHints.RunPlanning.Server = nextBestServerToRun;
            Log($"Clearing any existing cached path for {nextBestServerToRun}");
            mCardStrategyHints.RunnerPathCache.Remove(nextBestServerToRun.InstanceID);
            mCardStrategyHints.ExpiredRunnerPathCaches.RemoveAll(instanceId => instanceId == nextBestServerToRun.InstanceID);
            RunPath rp = PredictAndCalculateRun(
              nextBestServerToRun,
              mCardStrategyHints.ServerList[nextBestServerToRun].BestAction,
              new RunCalculatorFlags(
                allowJackOut: false,
                allowDamage: mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping.Count == 0,
                allowPreventSteal: false,
                allowPreventTrash: false
              ),
              mCardStrategyHints.ServerList[nextBestServerToRun].RequiredFinalActionType
            );
            // Charges the run's costs against potential: potential 1.2 with RunnerCreditChange -3
            // (-0.6), RunnerClickChange -1 (-0.3) and no damage gives 0.3, below the 0.5 floor, so
            // the server is rejected even with a valid path.
            if (
              nextBestServerToRunPotential + rp.RunnerCreditChange * 0.2 + rp.RunnerClickChange * 0.3 -
              rp.Damage * 0.4 >=
              dangerousDamageFloor
              && rp.MCSTNodes.Count > 0
              && rp.MCSTNodes[^1].Value >= RUN_PATH_VALUE_THRESHOLD
            ) {
              bestServerToRun = nextBestServerToRun;
              cachedRunPathToAdopt = rp;
            }
            else {
              // A rejected candidate restores RunPlanning to the preferred server before the next
              // server is tried.
              mCardStrategyHints.RunPlanning.Potential = mCardStrategyHints.ServerList[preferredServerToRun].Potential;
              mCardStrategyHints.RunPlanning.Server = preferredServerToRun;
            }
          }
        }

        mLogicContext = "Finalising run checks";
        if (bestServerToRun != null) {
          Log($"Best server to run is {bestServerToRun} with {mCardStrategyHints.ServerList[bestServerToRun].Potential:F2} potential, using {mCardStrategyHints.ServerList[bestServerToRun].BestAction.GetAvailableActionString(mGameState)}");

          // Every branch that leaves bestServerToRun set also sets cachedRunPathToAdopt. A path
          // needing a larger grip or trash budget at its start makes the Runner prepare first; for
          // example, needing 5 cards with 3 in grip gives cardsToDraw 2.
          int cardsToDraw = Math.Max(0, cachedRunPathToAdopt.RequiredStartingGripCount - mGameState.Grip.Count);
          int creditsToGain = Math.Max(0, cachedRunPathToAdopt.RequiredStartingTrashBudget - CardStrategyHints.GetRunTrashBudget(mGameState));
          if (cardsToDraw > 0 || creditsToGain > 0) {
            Log("But need to meet starting requirements first.");
            // Subtracts one click per missing card and credit, so 4 clicks, 1 card and 2 credits
            // pass 1. The hints then look for a non-run decision reaching the credit and grip
            // targets, and if none is found no run response is ranked.
            int clicksDedicated = mGameState.GetRemainingClicks(PlayerSide.Runner) - (cardsToDraw + creditsToGain);
            AvailableActionsResponse? bestDecisionToMeetTargetWithoutRunOrNull = mCardStrategyHints.GetBestDecisionToMeetTargetWithoutRunOrNull(PlayerSide.Runner, mGameState, mProgressFunc, mGameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner) + creditsToGain, mGameState.Grip.Count + cardsToDraw, clicksDedicated, Log);
            if (bestDecisionToMeetTargetWithoutRunOrNull != null) {
              rankedResponses.Add(bestDecisionToMeetTargetWithoutRunOrNull);
            }
          }
          else {
            rankedResponses.Add(new AvailableActionsResponse { ChosenAction = mCardStrategyHints.ServerList[bestServerToRun].BestAction });
          }
        }
      }

      // The two overdraw values are compared with each other: below the maximum the Runner draws,
      // above it a hand-size increase is sought.
      int maxOverDraw = CardStrategyHints.GetMaxOverDraw(mGameState, PlayerSide.Runner);
      int currentOverDraw = CardStrategyHints.GetCurrentOverDraw(mGameState, PlayerSide.Runner);

      mLogicContext = "Considering economy priority";
      // Draw and hand-size choices are only considered when no priority credit economy action was
      // found.
      if (bestCreditEconomy == null) {
        if (currentOverDraw < maxOverDraw) {
          Log("Need to draw up");
          ActionValue bestDrawEconomy = mCardStrategyHints.GetBestDrawEconomyAction(mGameState, nonWastefulOptions);
          if (bestDrawEconomy != null) {
            // Basic draw is valued at 1.0 plus each active card's modification. A draw-economy
            // action must beat it, or match it when it is an install; for example, an install
            // worth exactly 1.0 against an unmodified basic draw is ranked.
            double basicDrawBenefit = 1.0;
            foreach (CardInstance ci in mGameState.ActiveCardInstances) {
              basicDrawBenefit += mCardStrategyHints.GetModificationToBasicDraw(mGameState, ci, PlayerSide.Runner);
            }
            Log($"Considering {bestDrawEconomy.Action.GetAvailableActionString(mGameState)} as draw economy ({bestDrawEconomy.Value} net) compared to basic draw ({basicDrawBenefit} net)");
            if (bestDrawEconomy.Value > basicDrawBenefit || (bestDrawEconomy.Action.Type == PlayerActionType.InstallRunner && bestDrawEconomy.Value == basicDrawBenefit)) {
              rankedResponses.Add(new AvailableActionsResponse { ChosenAction = bestDrawEconomy.Action });
            }
          }

          if (actionTypesExceptWasteful.Contains(PlayerActionType.ClickToDraw)) {
            rankedResponses.Add(new AvailableActionsResponse { ChosenAction = nonWastefulOptions.First(action => action.Type == PlayerActionType.ClickToDraw) });
          }
        }
        else if (currentOverDraw > maxOverDraw) {
          Log("Maybe the excess grip situation could be improved");
          int maxHandSizeIncrease = 0;
          AvailableActionModel? bestMacguffinAction = null;
          // Picks the install that raises maximum hand size the most; an install adding 0 is never
          // picked because the best starts at 0.
          foreach (AvailableActionModel aam in nonWastefulOptions.Where(aam => aam.Type == PlayerActionType.InstallRunner)) {
            int handSizeIncrease = mCardStrategyHints.GetMaxHandSizeIncrease(mGameState, mGameState.GetInstanceFromId(aam.Card1Id));
            if (handSizeIncrease > maxHandSizeIncrease) {
              maxHandSizeIncrease = handSizeIncrease;
              bestMacguffinAction = aam;
            }
          }
          if (bestMacguffinAction != null) {
            rankedResponses.Add(new AvailableActionsResponse { ChosenAction = bestMacguffinAction });
          }
        }
      }
      // When credits are short, the priority economy action is ranked first, then the best economy
      // action among all non-wasteful options, which may be the same action.
      if (!mCardStrategyHints.IsSufficientEconomy(mGameState, PlayerSide.Runner, true)) {
        Log("More credits could be nice");
        if (bestCreditEconomy != null) {
          rankedResponses.Add(new AvailableActionsResponse { ChosenAction = bestCreditEconomy });
        }
        AvailableActionModel? bestCreditEconomyFromOtherNWOs = mCardStrategyHints.GetBestCreditEconomyActionOrNull(mGameState, nonWastefulOptions);
        if (bestCreditEconomyFromOtherNWOs != null) {
          rankedResponses.Add(new AvailableActionsResponse { ChosenAction = bestCreditEconomyFromOtherNWOs });
        }

        if (actionTypesExceptWasteful.Contains(PlayerActionType.ClickForCredit)) {
          // Adds the basic credit click once for each kept card with positive credit economy
          // value. Without such a card nothing is added here, though the basic-click section below
          // may still add it.
          foreach (CardInstance ci in mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping) {
            if (mCardStrategyHints.GetCreditEconomyValue(mGameState, ci) > 0) {
              rankedResponses.Add(new AvailableActionsResponse { ChosenAction = nonWastefulOptions.First(action => action.Type == PlayerActionType.ClickForCredit) });
            }
          }
        }
      }

      // Discard priorities over the kept cards guide which installs the hints rank best; the
      // returned list may include a pass-priority entry.
      List<CardInstance> cardDiscardPriorities = mCardStrategyHints.GetGripPriorities(mGameState, mCardStrategyHints.RunnerCachedCardsInHandWorthKeeping);
      List<AvailableActionModel> bestInstallsAndPassPriority = mCardStrategyHints.GetBestRunnerInstallsAndOrPassPriority(mGameState, nonWastefulOptions, cardDiscardPriorities);

      mLogicContext = "Considering non-economy install priorities";
      // With enough credits or an overfull hand, installs are ranked now and the list is emptied
      // so they are not appended again. Otherwise they, including any pass priority, are appended
      // at the very end.
      if (mCardStrategyHints.IsSufficientEconomy(mGameState, PlayerSide.Runner, true) || currentOverDraw > maxOverDraw) {
        if (bestInstallsAndPassPriority.Count > 0) {
          Log($"Best option (from {bestInstallsAndPassPriority.Count} options) seems to be {bestInstallsAndPassPriority[0].GetAvailableActionString(mGameState)}");
          foreach (AvailableActionModel bipap in bestInstallsAndPassPriority) {
            if (bipap.Type != PlayerActionType.PassPriority) {
              rankedResponses.Add(new AvailableActionsResponse() { ChosenAction = bipap });
            }
          }
          bestInstallsAndPassPriority = new List<AvailableActionModel>();
        }
        else {
          Log("None");
        }
      }
      else {
        Log("Economy is important right now and hand isn't overfull");
      }

      mLogicContext = "Considering activate ability";
      if (actionTypesExceptWasteful.Contains(PlayerActionType.Activate)) {
        // When not breaking ice (which is implied meaning if we're here), Activate is most frequently just crafting, installing a new card, or maybe something to give economy
        foreach (AvailableActionModel nonWastefulOption in nonWastefulOptions.Where(nwo => nwo.Type == PlayerActionType.Activate)) {
          // Icebreaker abilities are not ranked here, and abilities the hints exclude are skipped.
          if (!mGameState.GetInstanceFromId(nonWastefulOption.Card1Id).GetFinalSubtypes().Contains(Subtype.Icebreaker) && !mCardStrategyHints.IsActionExcluded(mGameState, nonWastefulOptions, nonWastefulOption, new List<CardStrategyHints.For>())) {
            Log("Deciding based on card strategy hint: " + nonWastefulOption.GetAvailableActionString(mGameState));
            rankedResponses.Add(new AvailableActionsResponse() { ChosenAction = nonWastefulOption });
          }
        }
      }

      if (actionTypesExceptWasteful.Contains(PlayerActionType.ClickForCredit)) {
        // With enough credits, drawing is ranked ahead of clicking for credit; the credit click is
        // added in either case.
        if (mCardStrategyHints.IsSufficientEconomy(mGameState, PlayerSide.Runner, true) && actionTypesExceptWasteful.Contains(PlayerActionType.ClickToDraw)) {
          rankedResponses.Add(new AvailableActionsResponse { ChosenAction = nonWastefulOptions.First(action => action.Type == PlayerActionType.ClickToDraw) });
        }
        rankedResponses.Add(new AvailableActionsResponse { ChosenAction = nonWastefulOptions.First(action => action.Type == PlayerActionType.ClickForCredit) });
      }

      // Installs deferred while economy mattered go last, behind every economy option, together
      // with any pass-priority entry.
      foreach (AvailableActionModel bipap in bestInstallsAndPassPriority) {
        rankedResponses.Add(new AvailableActionsResponse() { ChosenAction = bipap });
      }

      mLogicContext = "End of AvailableActionsRequest";
      // Any ranked response is used first; passing priority is the fallback, and a random
      // non-wasteful option is the last resort.
      if (rankedResponses.Count > 0) {
        return rankedResponses;
      }

      var passPriorityAction = nonWastefulOptions.FirstOrDefault(action => action.Type == PlayerActionType.PassPriority);
      if (passPriorityAction != null) {
        Log("Passing priority");
        return new List<AvailableActionsResponse>() { new AvailableActionsResponse { ChosenAction = passPriorityAction } };
      }

      string optionsString = string.Join("; ", nonWastefulOptions.Select(opt => opt.GetAvailableActionString(mGameState)));
      Log($"AvailableActionsRequest unhandled, choosing at random from {optionsString}");
      return new List<AvailableActionsResponse>() { new AvailableActionsResponse { ChosenAction = nonWastefulOptions.RandomEntry() } };
    }

    /// <summary>
    /// Answers every request other than AvailableActionsRequest by trying card hints first, then
    /// heuristics specific to the request type, then a random legal answer; a request type not
    /// handled here throws.
    /// </summary>
    private DecisionResponse GetOtherResponseInternal(DecisionRequest req, RulesStateMachine rulesStateMachine) {
      if (req is SelectSimpleOptionRequest selectSimpleOptionRequest) {
        int choice = -1;
        // Pairs each enabled option with its index in the full Options list, because the response
        // must use that index.
        var enabledOptions = new List<(int optionIndex, string optionString)>();
        for (int i = 0; i < selectSimpleOptionRequest.Options.Count; i++) {
          if (selectSimpleOptionRequest.EnabledOptions[i]) {
            enabledOptions.Add((i, selectSimpleOptionRequest.Options[i]));
          }
        }

        // A single enabled option is forced only when exactly one choice is required.
        if (enabledOptions.Count == 1 && selectSimpleOptionRequest.Minimum == 1 && selectSimpleOptionRequest.Maximum == 1) {
          choice = enabledOptions[0].optionIndex;
        }

        // Recognises the mulligan prompt by the text of its second enabled option: index 1 takes
        // the mulligan and index 0 keeps. A hand with no card worth keeping is mulliganed.
        if (choice < 0 && enabledOptions.Count == 2 && enabledOptions[1].optionString == "Take a Mulligan") {
          mLogicContext = "Mulligan";
          bool mulliganDesired = false;
          var keepableCards = GetCardsWorthKeeping(mGameState.Grip);
          if (keepableCards.Count < 1) {
            mulliganDesired = true;
          }
          choice = mulliganDesired ? 1 : 0;
        }

        // While an ability is resolving, its hint may choose the option index; a negative result
        // means it declined.
        if (choice < 0 && rulesStateMachine is ExecutionContext context) {
          var abilityInvocationData = context.AbilityActivation?.Data;
          if (abilityInvocationData != null) {
            choice = mCardStrategyHints.GetBestCardAbilitySimpleOptionIndex(mGameState, abilityInvocationData, enabledOptions);
          }
          if (choice > -1) {
            Log("Choosing based on card hint");
          }
        }

        // During a run, a response from the mid-run search replaces any choice made above.
        if (mGameState.HACK_GetTimingEngine().GetRunState() != RunState.None) {
          DecisionResponse? midRunResponse = GetBestMidRunResponse();
          if (midRunResponse != null) {
            return midRunResponse;
          }
        }

        if (choice < 0) {
          string optionsString = string.Join("; ", enabledOptions.Select(tuple => tuple.optionString));
          Log($"SimpleOptionRequest unhandled, choosing at random from {optionsString}");
          // Random choice among the enabled options only.
          choice = enabledOptions.RandomEntry().optionIndex;
        }
        return new SelectSimpleOptionResponse { ChosenIndices = new List<int>() { choice } };
      }

      if (req is ChooseCardsRequest chooseCardsRequest) {

        // The hints' answer is used when they return one, before any of the fallbacks below.
        ChooseCardsResponse? bestChooseCardsResponse = mCardStrategyHints.GetBestChooseCardsResponseOrNull(mGameState, rulesStateMachine, chooseCardsRequest);
        if (bestChooseCardsResponse != null) {
          Log($"ChooseCardsRequest: chose {bestChooseCardsResponse.ChosenCards.Count} card(s)");
          return bestChooseCardsResponse;
        }

        // For requests without constraints: if duplicates are allowed a random multiset is chosen,
        // trash-on-install picks obsolete cards, and anything else gets a random unique set
        // between the minimum and maximum counts.
        if (chooseCardsRequest.Constraints == null || chooseCardsRequest.Constraints.Count == 0) {
          if (chooseCardsRequest.AllowDuplicates) {
            Log($"ChooseCardsRequest nonunique unhandled, choosing at random");
            return new ChooseCardsResponse { ChosenCards = chooseCardsRequest.OptionIds.RandomNonUniqueList(chooseCardsRequest.MinToChoose, chooseCardsRequest.MaxToChoose) };
          }

          if (rulesStateMachine is ActionProcedure actionProcedure && actionProcedure.ActionProcedureState == ActionProcedureState.AwaitingTrash) {
            mLogicContext = "Trash on install";

            List<CardInstance> optionsToTrashFrom = chooseCardsRequest.OptionIds.Select(c => mGameState.GetInstanceFromId(c)).ToList();
            Log($"Choosing between {chooseCardsRequest.MinToChoose} and {chooseCardsRequest.MaxToChoose} card(s) from [{string.Join(", ", optionsToTrashFrom.Select(t => t.Info.Title))}]");

            List<int> choices = new List<int>();
            // With a minimum of zero, only cards the hints call obsolete are trashed, up to the
            // maximum, so the result may be empty; a nonzero minimum throws.
            if (chooseCardsRequest.MinToChoose == 0) {
              foreach (CardInstance ci in optionsToTrashFrom) {
                if (choices.Count < chooseCardsRequest.MaxToChoose && mCardStrategyHints.IsCardObsolete(mGameState, ci)) {
                  Log($"{ci.Info.Title} is ok to trash");
                  choices.Add(ci.InstanceID);
                }
              }
            }
            else {
              throw new NotImplementedException("Need to handle trash minimum number of cards");
            }
            return new ChooseCardsResponse { ChosenCards = choices };
          }

          Log($"ChooseCardsRequest unique unhandled, choosing at random");
          return new ChooseCardsResponse { ChosenCards = chooseCardsRequest.OptionIds.RandomUniqueList(chooseCardsRequest.MinToChoose, chooseCardsRequest.MaxToChoose) };
        }

        if (chooseCardsRequest.Constraints != null && chooseCardsRequest.Constraints.Count == 1 && !chooseCardsRequest.AllowDuplicates) {
          // A single memory constraint is answered by the hints' best trash choices.
          if (chooseCardsRequest.Constraints[0].Category == "Free up memory") {
            return new ChooseCardsResponse { ChosenCards = mCardStrategyHints.GetBestTrashChoices(mGameState, chooseCardsRequest).Select(choice => choice.InstanceID).ToList() };
          }
        }

        Log($"ChooseCardsRequest with {chooseCardsRequest.Constraints.Count} constraints and AllowDuplicates={chooseCardsRequest.AllowDuplicates} for Category={string.Join(", ", chooseCardsRequest.Constraints.Select(c => c.Category))} unhandled, choosing at random");
        // Uses only the first constraint: random options are drawn without replacement until their
        // weights reach MinimumSum, and any option that would push past MaximumSum is discarded.
        // With minimum 3, maximum 4 and weights [2, 3, 1], drawing 3 first stops at once; drawing
        // 2 then 3 discards the 3 and goes on.
        int targetMinWeight = chooseCardsRequest.Constraints[0].MinimumSum;
        int targetMaxWeight = chooseCardsRequest.Constraints[0].MaximumSum;
        int totalWeight = 0;
        List<int> availableIndices = Enumerable.Range(0, chooseCardsRequest.Constraints[0].Weights.Count).ToList();
        var resp = new ChooseCardsResponse { ChosenCards = new List<int>() };
        while (totalWeight < targetMinWeight) {
          var selectedIndex = availableIndices.RandomEntry();
          availableIndices.Remove(selectedIndex);
          int chosenWeight = chooseCardsRequest.Constraints[0].Weights[selectedIndex];
          if (totalWeight + chosenWeight <= targetMaxWeight) {
            totalWeight += chosenWeight;
            resp.ChosenCards.Add(chooseCardsRequest.OptionIds[selectedIndex]);
          }
        }
        return resp;
      }

      if (req is JackOutOrContinueDecisionRequest) {
        // Follows the mid-run search when it has an answer, and otherwise continues the run.
        DecisionResponse? midRunResponse = GetBestMidRunResponse();
        if (midRunResponse != null) {
          return midRunResponse;
        }
        return new JackOutOrContinueDecisionResponse { Choice = JackOutDecision.Continue };
      }

      if (req is NumericDecisionRequest ndr) {
        // An ability's hint may fix the number; a negative result means the hint declined.
        if (rulesStateMachine is ExecutionContext context) {
          AbilityInvocationData? abilityInvocationData = context.AbilityActivation?.Data;
          if (abilityInvocationData != null) {
            int choice = mCardStrategyHints.GetBestCardAbilityNumericChoice(mGameState, abilityInvocationData, ndr.Minimum, ndr.Maximum, ndr.MaxRunnerLinkIfTracing);
            if (choice > -1) {
              Log("Choosing based on card hint");
              return new NumericDecisionResponse { Value = choice };
            }
          }
        }

        // The overage is Corp strength, base plus boost, minus the Runner's base link; for example
        // 3 + 2 - 1 = 4.
        if (mGameState.TraceState == TraceState.RunnerDeclare) {
          Log($"Deciding trace spend up to a maximum of {ndr.Maximum} (Strength: {mGameState.TraceBaseStrength + mGameState.TraceCorpBoost}, Link: {mGameState.GetTotalBaseLink()})");
          if (ndr.Minimum != 0) {
            throw new NotImplementedException("Need to handle zero minimum Runner trace spend");
          }
          int traceOverage = mGameState.TraceBaseStrength + mGameState.TraceCorpBoost - mGameState.GetTotalBaseLink();
          if (traceOverage > 0) {
            // When even the maximum spend cannot match, nothing is paid: with overage 4 and
            // maximum 3 the answer is 0.
            if (traceOverage > ndr.Maximum) {
              Log("Even spending max credits still wouldn't prevent trace success, might as well save the credits");
              return new NumericDecisionResponse { Value = 0 };
            }
            // An overage of 1 or 2 is always paid in full.
            if (traceOverage <= 2) {
              Log("That's not too bad, might as well meet it");
              return new NumericDecisionResponse { Value = traceOverage };
            }
            // On the Runner's own turn with no clicks left, a larger overage is paid.
            if (mGameState.GetActivePlayer() == PlayerSide.Runner && mGameState.GetRemainingClicks(PlayerSide.Runner) < 1) {
              Log("This feels dangerous, better do it");
              return new NumericDecisionResponse { Value = traceOverage };
            }
            // Otherwise a copy of the session is advanced with a spend of 0, passing priority
            // while possible; only if the copy then has no pending request and the Corporation has
            // won is the overage paid.
            GameSession secondarySession = mGameState.HACK_GetGameSession().CreateCopy();
            secondarySession.SubmitResponse(new NumericDecisionResponse { Value = 0 });
            while (secondarySession.GetCurrentRequest() is AvailableActionsRequest aaReq && aaReq.Actions.Any(a => a.Type == PlayerActionType.PassPriority)) {
              secondarySession.SubmitResponse(new AvailableActionsResponse { ChosenAction = aaReq.Actions.First(a => a.Type == PlayerActionType.PassPriority) });
            }
            if (secondarySession.GetCurrentRequest() == null && secondarySession.GameState.HACK_GetTimingEngine().GetMatchWinner() == PlayerSide.Corporation) {
              Log("Not paying would lead to game loss, so will pay!");
              return new NumericDecisionResponse { Value = traceOverage };
            }
            else {
              Log("Not sure how dangerous this is...might save my credits");
              return new NumericDecisionResponse { Value = 0 };
            }
          }
          else {
            Log("Trace already met, no need to spend");
            return new NumericDecisionResponse { Value = 0 };
          }
        }

        Log("NumericDecisionRequest unhandled, choosing at random");
        // Random.Next excludes its upper bound, so adding 1 makes Maximum itself a possible
        // answer.
        return new NumericDecisionResponse { Value = CapriceRandomExtensions.mRng.Next(ndr.Minimum, ndr.Maximum + 1) };
      }

      if (req is SelectServerRequest selectServerRequest) {
        // Server choice tries the ability hint first, then the legal server with the highest
        // cached potential, then a random legal server.
        var legalServers = selectServerRequest.OptionIds.Select(o => mGameState.GetServerByID(o)).ToList();
        Server? chosenServer = null;
        if (chosenServer == null && rulesStateMachine is ExecutionContext context) {
          AbilityInvocationData? abilityInvocationData = context.AbilityActivation?.Data;
          if (abilityInvocationData != null) {
            chosenServer = mCardStrategyHints.GetBestCardAbilityServer(mGameState, abilityInvocationData, legalServers);
          }
        }
        if (chosenServer == null && mCardStrategyHints.ServerList.Count > 0) {
          // CalculateServerPotentials fills ServerList only with servers that had a run action, so
          // a legal server missing from it cannot be chosen by this step.
          chosenServer = mCardStrategyHints.ServerList.Where(s => legalServers.Contains(s.Key)).OrderByDescending(s => s.Value.Potential).Select(s => s.Key).FirstOrDefault();
        }
        if (chosenServer == null) {
          string optionsString = string.Join("; ", legalServers);
          Log($"SelectServerRequest unhandled, choosing at random from {optionsString}");
          chosenServer = legalServers.RandomEntry();
        }
        return new SelectServerResponse { Choice = chosenServer.InstanceID };
      }

      if (req is ChooseNextAccessRequest cnar) {
        return mCardStrategyHints.GetBestNextAccessResponse(mGameState, cnar, true, Log);
      }

      if (req is SelectCreditSourcesRequest scsr) {
        return CardStrategyHints.GetBestSelectCreditSourcesResponse(mGameState, scsr, Log);
      }

      // The mid-run result is returned only when it is a SelectSubroutinesResponse; otherwise
      // control falls through to the checks below.
      if (req is SelectSubroutinesRequest ssr) {
        DecisionResponse? midRunResponse = GetBestMidRunResponse();
        if (midRunResponse != null) {
          if (midRunResponse is SelectSubroutinesResponse ssmrr) {
            if (ssmrr.ChosenIndices.Count == 1) {
              Log($"Choosing subroutine {ssmrr.ChosenIndices[0]}");
            }
            else {
              Log($"Choosing subroutines: {string.Join(", ", ssmrr.ChosenIndices)}");
            }
            return midRunResponse;
          }
        }
      }

      if (req is SelectCardNameRequest scnr) {
        // Picks a random distinct title among supported cards matching the type restriction, where
        // CardType.None allows any type, and not named in the prohibited list.
        var legalCards = mCardDatabase.GetSupportedCards().Where(ci => scnr.CardTypeRestriction == CardType.None || scnr.CardTypeRestriction == ci.Type);
        if (scnr.ProhibitedCardNames != null) {
          legalCards = legalCards.Where(ci => scnr.ProhibitedCardNames == null || !scnr.ProhibitedCardNames.Contains(ci.Title));
        }
        List<string> legalCardNames = legalCards.Select(ci => ci.Title).Distinct().ToList();
        return new SelectCardNameResponse { Name = legalCardNames.RandomEntry() };
      }

      throw new Exception($"Didn't handle {req}");
    }

    /// <summary>
    /// Converts ranked responses into distinct actions in first-seen order; every ranked action
    /// must be in actionsToInclude, otherwise both lists are logged and it throws.
    /// </summary>
    private List<AvailableActionModel> GetRankedActionsFromRankedResponses(List<AvailableActionModel> actionsToInclude, List<AvailableActionsResponse> rankedResponses) {
      // A.chosenAction and ranked[i] should be 1:1 (maybe not in the future?), and there may be two of the same chosenAction, so we need to find the corresponding actionsToInclude that are each unique and ordered as in rankedResponses
      var rankedAvailableActionModels = new List<AvailableActionModel>();
      foreach (AvailableActionsResponse rr in rankedResponses) {
        if (actionsToInclude.Contains(rr.ChosenAction)) {
          if (!rankedAvailableActionModels.Contains(rr.ChosenAction)) {
            rankedAvailableActionModels.Add(rr.ChosenAction);
          }
        }
        else {
          Utilities.Log($"actionsToInclude: " + string.Join(", ", actionsToInclude.Select(ati => ati.GetAvailableActionString(mGameState))));
          Utilities.Log($"rankedResponses: " + string.Join(", ", rankedResponses.Select(rr => rr.ChosenAction.GetAvailableActionString(mGameState))));
          throw new Exception("Ranked action not found in actionsToInclude?");
        }
      }
      return rankedAvailableActionModels;
    }

    /// <summary>
    /// Options for CalculateRun's search: whether jacking out is explored, whether taking damage
    /// ends a simulated line, and whether steal or trash prevention effects are tolerated.
    /// </summary>
    public struct RunCalculatorFlags {
      public RunCalculatorFlags(bool allowJackOut = false, bool allowDamage = true, bool allowPreventSteal = false, bool allowPreventTrash = false) {
        AllowJackOut = allowJackOut;
        AllowDamage = allowDamage;
        AllowPreventSteal = allowPreventSteal;
        AllowPreventTrash = allowPreventTrash;
      }
      public bool AllowJackOut { get; set; }
      public bool AllowDamage { get; set; }
      public bool AllowPreventSteal { get; set; }
      public bool AllowPreventTrash { get; set; }
      override public readonly string ToString() {
        var flags = new List<string>();
        if (AllowJackOut) flags.Add(nameof(AllowJackOut));
        if (AllowDamage) flags.Add(nameof(AllowDamage));
        if (AllowPreventSteal) flags.Add(nameof(AllowPreventSteal));
        if (AllowPreventTrash) flags.Add(nameof(AllowPreventTrash));

        // Lists the set flags by name; for example, only AllowDamage set gives "AllowDamage", and
        // no flags set give an empty string.
        return string.Join(", ", flags) ?? "";
      }
    }

    /// <summary>
    /// Accepts only decisions for the Runner or for both players. The steps run in a fixed order:
    /// rotate the logs, then on a new turn catch up history and expire path caches. It then
    /// computes server potentials or a mid-run response, filters wasteful options, ranks, tries to
    /// replace the top action with a dominating one, and finally logs a reason string.
    /// </summary>
    public DecisionResponse GetResponse(DecisionRequest req) {
      if (req.DecidingPlayer != PlayerSide.Runner && req.DecidingPlayer != PlayerSide.Both) {
        throw new Exception("Runner AI was called when it is not Runner's turn to act");
      }

      // Log the previous state string when there's a new request for a response (though excluding if it's the very first response at the start of the game)
      var recentlyArchived = mRecentLog.ToList(); // Use new list to create copy, rather than reference
      // Archiving happens before anything else is logged, so each archive entry covers exactly one
      // full decision.
      mArchivedLog.Add(recentlyArchived);
      mRecentLog.Clear();

      // Collects LastTurnHistory for every turn after the last recorded one by walking back
      // through previous sessions; the first session met for a turn number, the most recent,
      // supplies it. Histories are then added in turn order, so a jump from turn 3 to turn 5 adds
      // turns 4 and 5.
      if (mGameState.TurnNumber > mStrategyStateCache.Turns) {
        var turnHistories = new List<History>();
        // The list is indexed directly by turn number, so it has TurnNumber + 1 slots starting at
        // 0.
        for (int i = 0; i < mGameState.TurnNumber + 1; i++) {
          turnHistories.Add(null!);
        }
        for (GameSession session = mGameState.HACK_GetGameSession(); session != null && session.GameState.TurnNumber > mStrategyStateCache.Turns; session = session.GetPreviousSession()) {
          if (turnHistories[session.GameState.TurnNumber] == null) {
            turnHistories[session.GameState.TurnNumber] = session.GameState.LastTurnHistory;
          }
        }
        for (int i = 0; i < turnHistories.Count; i++) {
          if (turnHistories[i] != null) {
            if (i < mGameState.TurnNumber) {
              Log($"Catching up history from Turn {i}");
            }
            mStrategyStateCache.AddTurn(turnHistories[i]);
          }
        }
        Log($"Current Turn: {mGameState.TurnNumber}");

        // Every server's cached run path is marked expired when a new turn is first seen.
        mCardStrategyHints.ExpiredRunnerPathCaches.Clear();
        foreach (Server server in mGameState.Servers) {
          mCardStrategyHints.ExpiredRunnerPathCaches.Add(server.InstanceID);
        }
      }

      mLogicContext = "";

      // The top of the engine's state stack is the rule state awaiting this decision; the helpers
      // use it to recognise ability resolution or trash-on-install.
      List<RulesStateMachine> stateStack = mGameState.HACK_GetTimingEngine().DEBUG_GetStateStack();
      if (stateStack.Count < 1) {
        throw new Exception("State stack is empty");
      }
      RulesStateMachine currentState = stateStack[stateStack.Count - 1];

      Log("Hand: " + string.Join(", ", mGameState.Grip.Select(card => card.ToString())));

      DecisionResponse? genericResponse = null;
      List<AvailableActionModel>? nonWastefulOptions = null;
      List<AvailableActionsResponse> actionResponses = new List<AvailableActionsResponse>();
      if (req is AvailableActionsRequest aareq) {
        var legalOptions = aareq.Actions.Where(aam => (aam.Type != PlayerActionType.Wish)).ToList();

        DecisionResponse? bestMidRunResponse = null;
        // Potentials are recalculated only when a run can be started; during a run without a run
        // action, a mid-run search is done instead.
        if (legalOptions.Exists((aam) => aam.Type == PlayerActionType.Run)) {
          CalculateServerPotentials(legalOptions);
        }
        else if (mGameState.HACK_GetTimingEngine().GetRunState() != RunState.None) {
          bestMidRunResponse = GetBestMidRunResponse();
        }

        mLogicContext = "Pre-checking wastefulness";
        Log($"from {legalOptions.Count} legal options");
        var installActions = legalOptions.Where(aam => (aam.Type == PlayerActionType.InstallRunner)).ToList();
        // An option is kept if it has no card (Card1Id is -1), if it is an install passing the
        // wasteful-install check against all offered installs, or if it is any other action the
        // hints do not exclude for the purposes from GetAllPurposes.
        nonWastefulOptions = legalOptions.Where(aam => (aam.Card1Id == -1 || (aam.Type == PlayerActionType.InstallRunner && mCardStrategyHints.IsBasicWastefulInstallCheckPassed(mGameState, mGameState.GetInstanceFromId(aam.Card1Id), installActions, aam)) || (aam.Type != PlayerActionType.InstallRunner && !mCardStrategyHints.IsActionExcluded(mGameState, legalOptions, aam, CardStrategyHints.GetAllPurposes())))).ToList();
        // If filtering removes every option, all legal options are used, so a choice is always
        // possible.
        if (legalOptions.Count > 0 && nonWastefulOptions.Count < 1) {
          Log($"Oh no! All options are wasteful. Oh well.");
          nonWastefulOptions = legalOptions;
        }
        mLogicContext = "";
        actionResponses = GetAvailableActionsResponseInternal(aareq, nonWastefulOptions, currentState, bestMidRunResponse);

        // The first ranked response is the initial choice that the checks below may replace.
        genericResponse = actionResponses.FirstOrDefault();
      }
      else {
        genericResponse = GetOtherResponseInternal(req, currentState);
      }

      string reasonString = genericResponse.ToString();
      if (genericResponse is AvailableActionsResponse rr) {

        AvailableActionsResponse actionResponse = rr;
        reasonString = rr.ChosenAction.GetAvailableActionString(mGameState);

        // There may be an action available now that is known to dominate the currently chosen action. If so, switch to that one instead.
        List<AvailableActionModel> rankedActions = GetRankedActionsFromRankedResponses(nonWastefulOptions!, actionResponses);
        var others = nonWastefulOptions!.Where(nwo => nwo != actionResponse.ChosenAction).ToList();
        if (actionResponse.ChosenAction.Type == PlayerActionType.Run) {
          AvailableActionModel? bestAction = mCardStrategyHints.GetBestActionInsteadOfRun(mGameState, others, rankedActions);
          if (bestAction != null) {
            actionResponse = new AvailableActionsResponse { ChosenAction = bestAction };
            rankedActions.Remove(actionResponse.ChosenAction);
            rankedActions.Insert(0, actionResponse.ChosenAction);
          }
        }
        others = nonWastefulOptions.Where(nwo => nwo != actionResponse.ChosenAction).ToList();
        if (others.Count > 0) {
          if (actionResponse.ChosenAction.Type == PlayerActionType.InstallRunner) {
            AvailableActionModel? bestAction = mCardStrategyHints.GetBestActionInsteadOfInstall(mGameState, others, rankedActions);
            if (bestAction != null) {
              actionResponse = new AvailableActionsResponse { ChosenAction = bestAction };
              rankedActions.Remove(actionResponse.ChosenAction);
              rankedActions.Insert(0, actionResponse.ChosenAction);
            }
          }
          if (actionResponse.ChosenAction.Type == PlayerActionType.PlayEventOrOp) {
            AvailableActionModel? bestAction = mCardStrategyHints.GetBestActionInsteadOfPlay(mGameState, others, rankedActions);
            if (bestAction != null) {
              actionResponse = new AvailableActionsResponse { ChosenAction = bestAction };
              rankedActions.Remove(actionResponse.ChosenAction);
              rankedActions.Insert(0, actionResponse.ChosenAction);
            }
          }
        }
        // A reference comparison: the two differ only when one of the checks above built a new
        // response.
        if (genericResponse != actionResponse) {
          genericResponse = actionResponse;
          Log($"But it might be better to do this first");
          reasonString += " replaced by " + actionResponse.ChosenAction.GetAvailableActionString(mGameState);
        }

        reasonString += " (full list of ranked options: " + string.Join(", ", rankedActions.Select(ra => ra.GetAvailableActionString(mGameState))) + ")";
      }
      else if (genericResponse is SelectSimpleOptionResponse ssor && req is SelectSimpleOptionRequest ssor2) {
        // The reason is the text of the first chosen option.
        reasonString = ssor2.Options[ssor.ChosenIndices[0]];
      }
      else if (req is ChooseCardsRequest ccr && genericResponse is ChooseCardsResponse ccr2) {
        if (ccr2.ChosenCards.Count > 0) {
          reasonString = $"(Reason: {ccr.Reason.ToString()}) " + string.Join(", ", ccr2.ChosenCards.Select(card => mGameState.GetInstanceFromId(card)?.Info.Title));

        }
        else {
          reasonString = "No cards";
        }
      }
      else if (genericResponse is SelectServerResponse ssr) {
        reasonString = mGameState.GetServerByID(ssr.Choice).ToString();
      }
      else if (genericResponse is SelectSubroutinesResponse ssr2) {
        // Chosen indices are mapped to the encountered ice's subroutine texts.
        var subsList = mGameState.GetEncounteredIce().GetFinalSubroutineTextList();
        reasonString = string.Join(", ", ssr2.ChosenIndices.Select(s => subsList[s]));
      }
      else if (genericResponse is JackOutOrContinueDecisionResponse jors) {
        reasonString = jors.Choice.ToString();
      }
      else if (genericResponse is ChooseNextAccessResponse cnar) {
        reasonString = cnar.ChoiceType == NextAccessChoiceType.KnownCard ? mGameState.GetInstanceFromId(cnar.KnownCardId)?.Info.Title : cnar.ChoiceType.ToString();
      }
      else if (genericResponse is SelectCreditSourcesResponse scsr) {
        reasonString = $"Use {string.Join(", ", scsr.ChosenSources.Select(s => s.Amount.ToString() + " credits from " + (s.Type == CreditSourceType.Card ? mGameState.GetInstanceFromId(s.CardId)?.ToString() : s.Type.ToString())))}";
      }
      else if (genericResponse is NumericDecisionResponse ndr && req is NumericDecisionRequest reqNdr) {
        reasonString = "Choose " + ndr.Value.ToString();
      }
      else if (genericResponse is SelectCardNameResponse scnr) {
        reasonString = scnr.Name;
      }
      else {
        // A response type without a case here throws, so each new response type also needs a
        // reason case.
        throw new NotImplementedException($"Need to handle output for response type: {genericResponse}");
      }

      Log($"[Response to {req}] {reasonString}");

      LastResponse = genericResponse;
      mCardStrategyHints.RunnerLastResponse = genericResponse;
      return genericResponse;
    }

    /// <summary>
    /// First searches for a path that completes the run without jacking out, used only if its final
    /// value is positive; failing that, any non-empty path with jack-out allowed. The first node is
    /// removed from the returned path, which is the same object held in RunnerPathCache, so the
    /// next call continues from the following step.
    /// </summary>
    public DecisionResponse? GetBestMidRunResponse() {
      RunState runState = mGameState.HACK_GetTimingEngine().GetRunState();
      // No search is done after breach or while the run is closing windows.
      if (runState == RunState.Success_Breach || runState == RunState.Success_BreachReplacement || runState == RunState.RunEnds_CloseWindows) {
        return null;
      }

      mLogicContext = "Mid-run, checking for full run strategy";
      RunPath bestStrongPathRP = CalculateRun(
        session: mGameState.HACK_GetGameSession(),
        cardDatabase: mCardDatabase,
        cardStrategyHints: mCardStrategyHints,
        aiKnowledgeStream: mAiKnowledgeStream,
        progressFunc: mProgressFunc,
        runCalculatorFlags: new RunCalculatorFlags(false, true, false, false),
        logFunc: Log
      );

      if (bestStrongPathRP.MCSTNodes.Count > 0 && bestStrongPathRP.MCSTNodes[^1].Value > 0) {
        DecisionResponse genericResponse = bestStrongPathRP.MCSTNodes[0].Response;
        bestStrongPathRP.MCSTNodes.RemoveAt(0);
        return genericResponse;
      }
      Log("None found");

      mLogicContext = "Mid-run, checking for exit strategy";

      // The cache is cleared before the exit search so it does not reuse the path just rejected.
      Log($"Clearing any existing cached path for {mGameState.CurrentServer}");
      mCardStrategyHints.RunnerPathCache.Remove(mGameState.CurrentServer.InstanceID);
      mCardStrategyHints.ExpiredRunnerPathCaches.RemoveAll(instanceId => instanceId == mGameState.CurrentServer.InstanceID);
      RunPath bestExitStrategyRP = CalculateRun(
        session: mGameState.HACK_GetGameSession(),
        cardDatabase: mCardDatabase,
        cardStrategyHints: mCardStrategyHints,
        aiKnowledgeStream: mAiKnowledgeStream,
        progressFunc: mProgressFunc,
        runCalculatorFlags: new RunCalculatorFlags(true, true, false, false),
        logFunc: Log
      );
      if (bestExitStrategyRP.MCSTNodes.Count > 0) {
        DecisionResponse genericResponse = bestExitStrategyRP.MCSTNodes[0].Response;
        bestExitStrategyRP.MCSTNodes.RemoveAt(0);
        return genericResponse;
      }
      Log("None found");

      return null;
    }

    /// <summary>
    /// Pays AmountToPay from card sources first, using each card once, then takes the rest from the
    /// pool and asserts that the pool covers it. For example, 5 to pay with one card offering 2
    /// gives 2 from the card and 3 from the pool.
    /// </summary>
    public static SelectCreditSourcesResponse GetBestCreditSourcesResponse(SelectCreditSourcesRequest creds) {
      var resp = new SelectCreditSourcesResponse { ChosenSources = new List<CreditSource>() };
      int amount = creds.AmountToPay;
      while (amount > 0) {
        CreditSource? cardSource;
        cardSource = creds.LegalSources.FirstOrDefault(src => (src.Type == CreditSourceType.Card && src.Amount > 0 && !resp.ChosenSources.Any(chosen => chosen.CardId == src.CardId)));
        if (cardSource != null) {
          int amountFromSource = Math.Min(amount, cardSource.Amount);
          var responseSource = new CreditSource { Amount = amountFromSource, CardId = cardSource.CardId, Type = cardSource.Type };
          resp.ChosenSources.Add(responseSource);
          amount -= amountFromSource;
        }
        else {
          var poolSource = creds.LegalSources.FirstOrDefault(src => src.Type == CreditSourceType.Pool);
          int amountFromSource = Math.Min(amount, poolSource.Amount);
          var responseSource = new CreditSource { Amount = amountFromSource, Type = CreditSourceType.Pool };
          resp.ChosenSources.Add(responseSource);
          amount -= amountFromSource;
          Asserts.True(amount == 0, "");
        }
      }
      return resp;
    }

    private static int GetSumOfCostModifiersForIce(GameSession session, CardInstance iceCard) {
      // Total of every state effect's cost modifier for this ice, leaving out effects the ice owns
      // itself.
      return session.GameState.GetStateEffects().Where(e => e.Owner != iceCard).Sum(e => e.GetCostModifier(iceCard));
    }

    /// <summary>
    /// Works from a session already in a run and before breach, and never submits to that session;
    /// all simulation happens on copies. It reuses the server's cached path when still valid. It
    /// checks whether breach requirements and unknown ice are affordable, returning an empty
    /// RunPath when not. It then searches a copy with adjusted credits and caches the result.
    /// </summary>
    public static RunPath CalculateRun(GameSession session, CardDatabase cardDatabase, CardStrategyHints cardStrategyHints, AiKnowledgeStream aiKnowledgeStream, Action<int, float>? progressFunc, RunCalculatorFlags runCalculatorFlags = default, PlayerActionType requiredFinalActionType = PlayerActionType.None, Action<string>? logFunc = null) {
      if (session.TimingEngine.GetRunState() == RunState.None) {
        throw new Exception("CalculateRun was called for a session that is not in a run state");
      }
      if (session.TimingEngine.GetRunState() == RunState.Success_Breach || session.TimingEngine.GetRunState() == RunState.Success_BreachReplacement) {
        throw new Exception("CalculateRun was called for a session that has already breached (or breach replacement)");
      }

      // This is a big nasty function, but it basically checks whether there's a reasonable series of moves that would lead to a successful run without putting the Runner in immediate harm.

      Server server = session.GameState.CurrentServer;

      int runnerTrashPower = CardStrategyHints.GetRunTrashBudget(session.GameState);
      int runnerGripSize = session.GameState.Grip.Count;

      // A cached path with unmet starting requirements is returned as is while it is empty or its
      // first response still satisfies the current request, so the caller can work on the
      // requirements first.
      if (cardStrategyHints.RunnerPathCache.ContainsKey(server.InstanceID)) {
        if ((cardStrategyHints.RunnerPathCache[server.InstanceID].RequiredStartingTrashBudget > 0 || cardStrategyHints.RunnerPathCache[server.InstanceID].RequiredStartingGripCount > 0)) {
          if ((runnerTrashPower < cardStrategyHints.RunnerPathCache[server.InstanceID].RequiredStartingTrashBudget || runnerGripSize < cardStrategyHints.RunnerPathCache[server.InstanceID].RequiredStartingGripCount) && (cardStrategyHints.RunnerPathCache[server.InstanceID].MCSTNodes.Count < 1 || (cardStrategyHints.RunnerPathCache[server.InstanceID].MCSTNodes.Count > 0 && session.GetCurrentRequest().IsSatisfiedBy(cardStrategyHints.RunnerPathCache[server.InstanceID].MCSTNodes[0].Response, session)))) {
            // There are requirements not met, but the path can still be followed - i.e. we'll break out of the loop below and configure this path to begin in the meantime
            return cardStrategyHints.RunnerPathCache[server.InstanceID];
          }
        }
        // This case checks whether the previous best path path for the server is still valid, if not it flags so we can recalculate below
        else if (cardStrategyHints.RunnerPathCache[server.InstanceID].CardsRezzedThisTurn == session.GameState.TurnHistory.CountWhere<RezRecord>()) {
          RunPath pathForTargetServer = cardStrategyHints.RunnerPathCache[server.InstanceID];
          for (int i = 0; i < pathForTargetServer.MCSTNodes.Count; i++) {
            GameSession simulation = session.GameState.HACK_GetGameSession().CreateCopy();
            simulation.AutochooseAccessWhenOneChoice = false;
            simulation.GameState.CorpCredits += cardStrategyHints.RunnerPathCache[server.InstanceID].ModificationToCorpCredits;
            if (simulation.GameState.CorpCredits < 0) {
              simulation.GameState.CorpCredits = 0;
            }
            simulation.GameState.RunnerCredits += cardStrategyHints.RunnerPathCache[server.InstanceID].ModificationToRunnerCredits;
            if (simulation.GameState.RunnerCredits < 0) {
              simulation.GameState.RunnerCredits = 0;
            }
            bool pathIsOk = true;
            for (int j = i; j < pathForTargetServer.MCSTNodes.Count; j++) {
              DecisionRequest request = simulation.GetCurrentRequest();
              if (request == null || request.DecidingPlayer != pathForTargetServer.MCSTNodes[j].DecidingPlayer) {
                pathIsOk = false;
                break;
              }
              if (!request.IsSatisfiedBy(pathForTargetServer.MCSTNodes[j].Response, simulation)) {
                pathIsOk = false;
                break;
              }
              simulation.SubmitResponse(pathForTargetServer.MCSTNodes[j].Response);
            }
            if (pathIsOk) {
              logFunc?.Invoke($"Using cached run path: " + string.Join(" > ", pathForTargetServer.MCSTNodes.Select(node => MonteCarloSearchTree.GetResponseAsString(node.Response, node.Parent.Session, node.DecidingPlayer)).ToList()));
              // Removes the steps already taken; for example, a match starting at index 2 drops
              // the first two nodes.
              pathForTargetServer.MCSTNodes.RemoveRange(0, i);
              return pathForTargetServer;
            }
          }
        }
        logFunc?.Invoke($"Cached run path no longer suitable, recalculating ({(cardStrategyHints.RunPlanning.IsRunToTax ? "tax run" : "preferred run")}):");
      }
      else {
        logFunc?.Invoke($"Calculating run path ({(cardStrategyHints.RunPlanning.IsRunToTax ? "tax run" : "preferred run")}):");
      }

      int requiredStartingGripCount = 0;
      int requiredStartingTrashBudget = 0;
      int requiredExtraCardsAtBreach = 0;
      int requiredExtraCreditsAtBreach = 0;
      int modificationToCorpSimulationCredits = 0;
      int modificationToRunnerSimulationCredits = 0;

      // Complete access and make purchases maxTrashCredit so Runner has absolute worst case money
      if (!runCalculatorFlags.AllowJackOut || session.GameState.IceRemainingInRun <= 0) {
        requiredExtraCardsAtBreach = cardStrategyHints.GetRequiredExtraCardsAtBreach(session.GameState, server);
        int extraCardsAtBreachDifference = Math.Max(0, requiredExtraCardsAtBreach - runnerGripSize);

        List<CardInstance> cardsPossiblyAccessed = cardStrategyHints.GetPossibleCardsThatCouldBeAccessed(session.GameState, server);
        // The maximum trash cost is demanded only when every card that could be accessed is known
        // and none of them is an agenda.
        if (!cardsPossiblyAccessed.Any(c => !cardStrategyHints.IsCardKnownToRunner(c))) {
          if (!cardsPossiblyAccessed.Any(c => c.Info.Type == CardType.Agenda)) {
            requiredExtraCreditsAtBreach = cardStrategyHints.GetMaxTrashCreditCostThatCouldBeAccessed(session.GameState, server);
          }
        }

        foreach (CardInstance ci in session.GameState.ActiveCardInstances) {
          requiredExtraCreditsAtBreach += cardStrategyHints.GetModificationToRequiredExtraCreditsAtBreach(session.GameState, ci, server);
        }
        int extraCreditsAtBreachDifference = Math.Max(0, requiredExtraCreditsAtBreach - runnerTrashPower);

        int clicksAtBreach = session.GameState.GetRemainingClicks(PlayerSide.Runner);
        if (extraCardsAtBreachDifference + extraCreditsAtBreachDifference > clicksAtBreach) {
          logFunc?.Invoke($"Breach save requirements not met ({runnerGripSize}/{requiredExtraCardsAtBreach} cards, {runnerTrashPower}/{requiredExtraCreditsAtBreach} credits). Skipping search.");
          return new RunPath(session.GameState);
        }

        if (extraCardsAtBreachDifference + extraCreditsAtBreachDifference > 0) {
          // With high run potential the full amounts become the path's starting requirements, and
          // the in-search checks drop to what the Runner has. In the example above that is 3 - 2 =
          // 1 card and 4 - 1 = 3 credits, with 1 extra credit granted to the simulation.
          if (cardStrategyHints.IsRunPotentialHigh()) {
            // Desire to do the run and meet requirements at breach - allow the search to meet extra credit and card requirements, and check later
            requiredStartingGripCount = requiredExtraCardsAtBreach;
            requiredStartingTrashBudget = requiredExtraCreditsAtBreach;
            logFunc?.Invoke($"Meeting breach save requires additional ({extraCardsAtBreachDifference}/{requiredExtraCardsAtBreach} cards, {extraCreditsAtBreachDifference}/{requiredExtraCreditsAtBreach} credits).");

            requiredExtraCardsAtBreach -= extraCardsAtBreachDifference;
            requiredExtraCreditsAtBreach -= extraCreditsAtBreachDifference;
            modificationToRunnerSimulationCredits = extraCreditsAtBreachDifference;
          }
          else {
            // Don't desire to run now if it's risky, so better off doing something else
            logFunc?.Invoke($"Close to breach save requirements ({runnerGripSize}/{requiredExtraCardsAtBreach} cards, {runnerTrashPower}/{requiredExtraCreditsAtBreach} credits) but low potential. Skipping search.");
            return new RunPath(session.GameState);
          }
        }
        else {
          logFunc?.Invoke($"Breach save requirements ({requiredExtraCardsAtBreach} cards, {requiredExtraCreditsAtBreach} credits) may be possible.");
        }
      }
      else {
        logFunc?.Invoke($"No need to breach, so skipping credit and card save requirements.");
      }

      var corpIsNotAllowedToRezTheseIceIds = new List<int>();
      // When the run must not jack out and some ice is unknown, a budget estimate decides whether
      // to go on. If it does, the unknown ice are barred from being rezzed in the search, and
      // their estimated break cost is charged to the Runner's simulated credits.
      if (!runCalculatorFlags.AllowJackOut) {
        // If there are any unknown ice, simulate a failed run instead - i.e. break all ice, and then bottom out
        List<CardInstance> allUnknownIce = server.Ice.Where(c => !aiKnowledgeStream.IsCardKnown(c)).ToList();
        if (allUnknownIce.Count > 0) {
          string debugMessage = $"of the {server.Ice.Count} ice in server, there's {allUnknownIce.Count} unknown. ";
          if (server.Ice.Count > allUnknownIce.Count) {
            debugMessage += $"(known are {string.Join(", ", server.Ice.Where(c => cardStrategyHints.IsCardKnownToRunner(c)).Select(c => c.Info.Title).ToList())}) ";
          }
          // A breaker covers barriers, code gates or sentries when it has the matching subtype or
          // is an AI and is not limited in strength; the first such card in the rig is used.
          CardInstance? bestBreaker = session.GameState.Rig.FirstOrDefault(c => ((c.GetFinalSubtypes().Contains(Subtype.Fracter) || c.GetFinalSubtypes().Contains(Subtype.AI)) && !cardStrategyHints.IsIcebreakerWithLimitedStrength(session.GameState, c)));
          CardInstance? bestDecoder = session.GameState.Rig.FirstOrDefault(c => ((c.GetFinalSubtypes().Contains(Subtype.Decoder) || c.GetFinalSubtypes().Contains(Subtype.AI)) && !cardStrategyHints.IsIcebreakerWithLimitedStrength(session.GameState, c)));
          CardInstance? bestKiller = session.GameState.Rig.FirstOrDefault(c => ((c.GetFinalSubtypes().Contains(Subtype.Killer) || c.GetFinalSubtypes().Contains(Subtype.AI)) && !cardStrategyHints.IsIcebreakerWithLimitedStrength(session.GameState, c)));

          // Corp credits are measured as available for rezzing the first unknown ice.
          int corpCreds = session.GameState.GetTotalCreditsForExpenditure(PlayerSide.Corporation, SpendingType.Rez, allUnknownIce.First());

          int iceCostModifier = allUnknownIce.Sum(iceCard => GetSumOfCostModifiersForIce(session, iceCard));

          debugMessage += $"Corp has got {corpCreds} cred{(iceCostModifier != 0 ? " and total rez cost is modified by " + iceCostModifier : "")}. ";
          List<Subtype> subtypes = new List<Subtype>();
          int costTally = 0;
          int advancementTally = 0;
          foreach (CardInstance cc in allUnknownIce) {
            var costsForIce = new List<int>();

            // Estimates each unknown ice's rez cost from the cards it could be. One candidate uses
            // its cost, and several use the middle of the sorted costs, the upper one for an even
            // count: [2, 5, 8] gives 5 and [2, 5] gives 5. The subtypes of every candidate are
            // collected.
            foreach (CardInstance possibleIceCard in aiKnowledgeStream.GetPossibleCards(cc, session.GameState).Keys) {
              subtypes.AddRange(possibleIceCard.GetFinalSubtypes());
              costsForIce.Add(possibleIceCard.Info.Cost);
            }

            if (costsForIce.Count == 1) {
              costTally += costsForIce[0];
            }
            else {
              costsForIce.Sort();
              costTally += costsForIce[costsForIce.Count / 2];
            }
            advancementTally += cc.AdvancementTokens;
          }

          // Corp credits after cost modifiers are clamped between 0 and the tallied costs, then
          // spread over the unknown ice, which is a non-empty list here. For example, 10 credits
          // with modifier -2 and a tally of 9 give 9, and 3 ice give 3 each.
          int corpCredsLessModifications = Math.Clamp(corpCreds - iceCostModifier, 0, costTally);
          int averageCostPerIce = corpCredsLessModifications / allUnknownIce.Count;
          int averageAdvancementPerIce = advancementTally / allUnknownIce.Count;
          // Estimated credits to break one unknown ice: 3 average cost and no advancements give
          // ceil(0.6 * 4) = 3, and 4 with 1 advancement gives ceil(0.6 * 6.8) = 5.
          int breakWidth = (int)Math.Ceiling(0.6 * (averageCostPerIce + 1.8 * averageAdvancementPerIce + 1));

          bool canBreak = true;
          bool concerningBarrier = false;
          bool concerningCodGate = false;
          bool concerningSentry = false;
          bool concerningSubtype = false;
          // If the Corp cannot afford any rez, break cost is 0 and breaking is assumed. Otherwise
          // a possible subtype with no matching breaker blocks the run unless every unknown ice
          // has a compatible breaker installed; concerningSubtype records that this fallback test
          // was used.
          if (corpCredsLessModifications > 0) {
            concerningBarrier = subtypes.Contains(Subtype.Barrier);
            concerningCodGate = subtypes.Contains(Subtype.CodeGate);
            concerningSentry = subtypes.Contains(Subtype.Sentry);

            canBreak = (bestBreaker != null || !concerningBarrier) && (bestDecoder != null || !concerningCodGate) && (bestKiller != null || !concerningSentry);
            if (!canBreak) {
              canBreak = !allUnknownIce.Any(ic => !cardStrategyHints.IsCompatibleBreakerInstalled(session.GameState, ic, null, PlayerSide.Runner));
              concerningSubtype = true;
            }
          }
          else {
            breakWidth = 0;
          }

          int runnerCreds = session.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner);
          int modifications = 0;
          foreach (CardInstance ci in session.GameState.ActiveCardInstances) {
            modifications += cardStrategyHints.GetModificationToRunBudget(session.GameState, ci, server);
          }
          // The run budget is the Runner's base credit pool plus each active card's run-budget
          // modification.
          runnerCreds += modifications;

          // Tax runs go ahead even when breaking looks impossible. The budget becomes the smallest
          // credit total among the breakers needed for the concerning subtypes, or the base pool
          // when the fallback test was used.
          if (canBreak || cardStrategyHints.RunPlanning.IsRunToTax) {
            var credPools = new List<int>();
            if (concerningBarrier && bestBreaker != null) {
              credPools.Add(session.GameState.GetTotalCreditsForExpenditure(PlayerSide.Runner, SpendingType.Use, bestBreaker));
            }
            if (concerningCodGate && bestDecoder != null) {
              credPools.Add(session.GameState.GetTotalCreditsForExpenditure(PlayerSide.Runner, SpendingType.Use, bestDecoder));
            }
            if (concerningSentry && bestKiller != null) {
              credPools.Add(session.GameState.GetTotalCreditsForExpenditure(PlayerSide.Runner, SpendingType.Use, bestKiller));
            }
            if (concerningSubtype) {
              credPools.Add(session.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner));
            }
            if (credPools.Count > 0) {
              runnerCreds = credPools.Min();
            }
            // Counts only unknown ice among the first IceRemainingInRun entries of the server's
            // ice; 2 such ice at 3 each cost 6, while a tax run only has to afford one, that is 3.
            int worstCaseBreakCost = server.Ice.GetRange(0, session.GameState.IceRemainingInRun).Count(c => allUnknownIce.Contains(c)) * breakWidth;
            if (runnerCreds >= worstCaseBreakCost || cardStrategyHints.RunPlanning.IsRunToTax && runnerCreds >= breakWidth) {
              if (cardStrategyHints.RunPlanning.IsRunToTax) {
                debugMessage += $"This is a run to tax but can maybe break the first unknown ice ({breakWidth} cost, {runnerCreds} budget). ";
              }
              else {
                debugMessage += $"Can probably break the unknown ice ({worstCaseBreakCost} cost, {runnerCreds} budget). ";
              }
              // The simulation is charged the estimated cost net of run-budget modifications, and
              // the unknown ice are listed so that ValidAction forbids rezzing them.
              modificationToRunnerSimulationCredits = -worstCaseBreakCost + modifications;
              corpIsNotAllowedToRezTheseIceIds = allUnknownIce.Select(c => c.InstanceID).ToList();
            }
            else {
              logFunc?.Invoke(debugMessage + $"Probably not able to break the unknown ice ({worstCaseBreakCost} cost, {runnerCreds} budget). ");
              return new RunPath(session.GameState);
            }
          }
          else {
            logFunc?.Invoke(debugMessage + $"Not feeling confident that I have the breakers I need (only have {string.Join(", ", session.GameState.InstalledIcebreakers().Select(c => c.Info.Title))}). ");
            return new RunPath(session.GameState);
          }

          // Facing a possible sentry that cannot be broken, the search is skipped if damage is not
          // allowed, if fewer than 3 cards are in grip, or, for a non-tax run, if current overdraw
          // is negative.
          if (!runCalculatorFlags.AllowJackOut && !canBreak && concerningSentry && (bestKiller == null || runnerCreds < breakWidth)) {
            if (!runCalculatorFlags.AllowDamage) {
              logFunc?.Invoke(debugMessage + "Might wait until it is not so dangerous (I don't want to take damage right now).");
              return new RunPath(session.GameState);
            }
            if (session.GameState.Grip.Count < 3) {
              logFunc?.Invoke(debugMessage + $"Might wait until it is not so dangerous (only {session.GameState.Grip.Count} cards in grip!).");
              return new RunPath(session.GameState);
            }
            if (!cardStrategyHints.RunPlanning.IsRunToTax && CardStrategyHints.GetCurrentOverDraw(session.GameState, PlayerSide.Runner) < 0) {
              logFunc?.Invoke(debugMessage + $"Might wait until a full hand for non-tax run (currently {session.GameState.Grip.Count} cards in hand, {CardStrategyHints.GetCurrentOverDraw(session.GameState, PlayerSide.Runner)} overdraw).");
              return new RunPath(session.GameState);
            }
          }
          logFunc?.Invoke(debugMessage);
        }
        else {
          logFunc?.Invoke("No unknown ice, so that's good.");
        }
      }

      // Desimulate
      var oldSession = session;
      // From here on the search uses a copy, so the credit changes do not touch the caller's
      // session.
      session = session.GameState.HACK_GetGameSession().CreateCopy();

      // A modification that would push credits below zero is dropped entirely rather than clamped;
      // for example, -5 with 3 credits leaves 3.
      if (modificationToCorpSimulationCredits < -session.GameState.CorpCredits) {
        modificationToCorpSimulationCredits = 0;
      }
      session.GameState.CorpCredits += modificationToCorpSimulationCredits;
      if (modificationToRunnerSimulationCredits < -session.GameState.RunnerCredits) {
        modificationToRunnerSimulationCredits = 0;
      }
      session.GameState.RunnerCredits += modificationToRunnerSimulationCredits;
      string modicationString = (corpIsNotAllowedToRezTheseIceIds.Count == 0 ? "" : " and not allowed to rez unknown ice");
      logFunc?.Invoke($"Modification to simulation: Corp {modificationToCorpSimulationCredits} credits ({oldSession.GameState.CorpCredits} to {session.GameState.CorpCredits}){modicationString}, Runner {modificationToRunnerSimulationCredits} credits ({oldSession.GameState.RunnerCredits} to {session.GameState.RunnerCredits})");

      // Records what the Runner knows and the starting totals that the utility function compares
      // final states against.
      List<int> knownCardIDs = session.GameState.AllCardInstances.Where(c => cardStrategyHints.IsCardKnownToRunner(c)).Select(c => c.InstanceID).ToList();
      var successfulAccessTypes = new List<PlayerActionType> { PlayerActionType.BasicAccessTrash, PlayerActionType.StealAccessedCard, PlayerActionType.ReturnAccessedCard };

      int initialVirusCounters = session.GameState.Rig.Sum(c => c.VirusCounters);
      int initialCorpField = session.GameState.GetInstalledCorpCards().Count;
      int attackedServerID = session.GameState.TurnHistory.GetMostRecentRunStart().InitialTarget.InstanceID;

      int initialCardsInAttackedServerOrRoot = session.GameState.GetServerByID(attackedServerID)?.GetCardsInServerOrRoot()?.Count ?? 0;
      int initialRnDCards = session.GameState.RnD.Deck.Count;
      int initialHQCards = session.GameState.HQ.Hand.Count;
      int initialCorpCredits = session.GameState.CorpCredits;
      // Starting Runner credits are taken before the simulation's modification, so the
      // modification itself counts toward the measured change.
      int initialRunnerCredits = session.GameState.RunnerCredits - modificationToRunnerSimulationCredits;
      int initialRemainingClicks = session.GameState.GetRemainingClicks(PlayerSide.Runner);
      int initialDamage = session.GameState.TurnHistory.OfType<DamageRecord>().Sum(dr => dr.AmountSuccessful);
      int initialCoreDamage = session.GameState.TurnHistory.OfType<DamageRecord>().Sum(dr => dr.Type == DamageType.Core ? dr.AmountSuccessful : 0);
      int initialGripCards = session.GameState.Grip.Count;
      int initialRigCards = session.GameState.Rig.Count;
      int initialHostedRunnerCards = session.GameState.Rig.Sum(rc => rc.HostChildren.Count(hc => hc.Info.Side == PlayerSide.Runner));
      int initialTags = session.GameState.Tags;
      int initialScoreDiff = session.GameState.RunnerScore - session.GameState.CorpScore;

      var mcts = new MonteCarloSearchTree(PlayerSide.Runner,
        cardDatabase,
        cardStrategyHints,
        400,
        100,
        (sr, decision) => {
          // A line succeeds when the card whose ability or action is resolving is one the hints
          // say counts as run success on activation, or when the run reaches breach or breach
          // replacement.
          CardInstance? cardThatActivated = null;
          var stateStack = sr.GameState.HACK_GetTimingEngine().DEBUG_GetStateStack();
          if (stateStack.Count > 0) {
            RulesStateMachine currentState = stateStack[stateStack.Count - 1];
            if (currentState is ExecutionContext executionContext) {
              cardThatActivated = executionContext.AbilityActivation?.Data.SourceCard;
            }
            else if (currentState is ActionProcedure actionProcedure) {
              cardThatActivated = actionProcedure.PendingAction.Card1;
            }
            if (cardThatActivated != null) {
              if (cardStrategyHints.IsCardUsefulFor(sr.GameState, cardThatActivated, CardStrategyHints.For.ActivationIsRunSuccess)) {
                return true;
              }
            }
          }
          return sr.TimingEngine.GetRunState() == RunState.Success_Breach || sr.TimingEngine.GetRunState() == RunState.Success_BreachReplacement;
        },
        (tc, decision) => {
          // A line ends when the run is over, or damage was taken while not allowed, or core
          // damage was taken unless jacking out is serious. It also ends when grip or trash
          // credits fall below breach needs, or a cannot-steal effect appears while not tolerated.
          // An access to an unknown card, or a trash, steal or return on access, ends it too.
          if (tc.TimingEngine.GetRunState() == RunState.None)
            return true;
          if (!runCalculatorFlags.AllowDamage && tc.GameState.TurnHistory.OfType<DamageRecord>().Sum(dr => dr.AmountSuccessful) > initialDamage) {
            return true;
          }

          // Jacking out is serious when the Corp is within 2 points of winning and run potential
          // is high, or whenever jack out is allowed.
          bool recognizesSeriousJackingOut = tc.GameState.GetWinningTotal(PlayerSide.Corporation) - tc.GameState.CorpScore <= 2 && cardStrategyHints.IsRunPotentialHigh() || runCalculatorFlags.AllowJackOut;

          if (tc.GameState.TurnHistory.OfType<DamageRecord>().Sum(dr => dr.Type == DamageType.Core ? dr.AmountSuccessful : 0) > initialCoreDamage && !recognizesSeriousJackingOut) {
            return true;
          }
          if (tc.GameState.Grip.Count < requiredExtraCardsAtBreach) {
            return true;
          }
          if (tc.GameState.GetTotalCreditsForExpenditure(PlayerSide.Runner, SpendingType.TrashCorp) < requiredExtraCreditsAtBreach) {
            return true;
          }
          if (!runCalculatorFlags.AllowPreventSteal && tc.GameState.GetStateEffects().Any(e => (e is CannotStealState))) {
            return true;
          }
          if (decision is ChooseNextAccessResponse cnar) {
            CardInstance? accessedCard = tc.GameState.GetInstanceFromId(cnar.KnownCardId);
            if (accessedCard == null || !knownCardIDs.Contains(accessedCard.InstanceID)) {
              return true;
            }
          }
          if (decision is AvailableActionsResponse aar && successfulAccessTypes.Contains(aar.ChosenAction.Type)) {
            // Could vary:
            // - Accessing last card in HQ/RnD
            // - Archives/centrals usually have multiple cards accessed, but could have just one if last resort
            return true;
          }
          return false;
        },
        (to, decision, succeeded) => {
          Server server = to.GameState.GetServerByID(attackedServerID);
          int cardsInAttackedServerOrRoot = 0;
          if (server != null) {
            cardsInAttackedServerOrRoot = server.GetCardsInServerOrRoot().Count;
          }
          bool methodAccessSuccesful = false;
          PlayerActionType finalActionType = PlayerActionType.None;
          if (decision != null) {
            if (decision is AvailableActionsResponse aar) {
              finalActionType = aar.ChosenAction.Type;
              if (successfulAccessTypes.Contains(finalActionType)) {
                methodAccessSuccesful = true;
              }
            }
          }
          double utilityValue = 0;
          // The following values don't represent pure money, but rather a generic idea of "added benefit" score. Creds have a higher value, while removing ice and breaking breakers was judged lowest to encourage convention.
          double runnerCorpCreditValueDifference = to.GameState.CorpCredits - modificationToCorpSimulationCredits < 4 ? 0.007 : 0.001;
          // Damage weights fall as the grip grows. At 0 cards, core damage costs 0.456 per point,
          // and at 5 cards about 0.009. The grip card weight is 1.5 at 0 cards and about 0.2 at 2.
          double runnerDamageCoreValueDifference = 0.006 + 0.45 * Math.Exp(-1.0 * to.GameState.Grip.Count);
          double runnerDamageCardValueDifference = 1.5 * Math.Exp(-1.0 * to.GameState.Grip.Count);

          bool runJustEndedOrPassedSuccessMethod = methodAccessSuccesful || succeeded;

          // A required final action overrides success, so only a line ending in that action type
          // counts.
          if (requiredFinalActionType != PlayerActionType.None) {
            runJustEndedOrPassedSuccessMethod = finalActionType == requiredFinalActionType;
          }

          // With jack out allowed, only finished lines score, using absolute totals with no
          // success bonus.
          if (runCalculatorFlags.AllowJackOut) {
            // If allowing jack out, the utility value should measure expenditures and current regrets, but not loss of cards / Corp destroying assets in the initial attempt. That way we prefer attempts with lower overall value, for later retries.
            if (runJustEndedOrPassedSuccessMethod || to.TimingEngine.GetRunState() == RunState.None) {

              // Just equally discounting spent and saved credits for now
              utilityValue += -runnerCorpCreditValueDifference * (to.GameState.CorpCredits - modificationToCorpSimulationCredits);
              utilityValue += -0.01 * to.GameState.GetInstalledCorpCards().Count;
              utilityValue += -0.009 * to.GameState.RnD.Deck.Count;
              utilityValue += -0.009 * to.GameState.HQ.Hand.Count;
              utilityValue += +0.003 * to.GameState.Rig.Sum(c => c.VirusCounters);
              utilityValue += +0.0065 * to.GameState.RunnerCredits;
              utilityValue += +0.008 * to.GameState.GetRemainingClicks(PlayerSide.Runner);
              utilityValue += -runnerDamageCoreValueDifference * to.GameState.TurnHistory.OfType<DamageRecord>().Sum(dr => dr.AmountSuccessful);
              utilityValue += -runnerDamageCoreValueDifference * to.GameState.TurnHistory.OfType<DamageRecord>().Sum(dr => dr.Type == DamageType.Core ? dr.AmountSuccessful : 0);
              utilityValue += -0.024 * to.GameState.Tags;
              utilityValue += 0.03 * to.GameState.Rig.Count;
              utilityValue += 0.01 * to.GameState.Rig.Sum(rc => rc.HostChildren.Count(hc => hc.Info.Side == PlayerSide.Runner));
              utilityValue += 0.3 * (to.GameState.RunnerScore - to.GameState.CorpScore);
            }
          }
          else {
            // Successful lines score 1 plus weighted changes from the start, and other lines score
            // 0. With no simulation modification, a success costing 4 credits and one click scores
            // 1 - 0.026 - 0.008 = 0.966.
            if (runJustEndedOrPassedSuccessMethod) {
              // final turn, add full reward for breaking into core
              utilityValue = 1;
              utilityValue += -runnerCorpCreditValueDifference * (to.GameState.CorpCredits - modificationToCorpSimulationCredits - initialCorpCredits);
              utilityValue += -0.01 * (to.GameState.GetInstalledCorpCards().Count - initialCorpField);
              utilityValue += -0.1 * (cardsInAttackedServerOrRoot - initialCardsInAttackedServerOrRoot);
              utilityValue += -0.009 * (to.GameState.RnD.Deck.Count - initialRnDCards);
              utilityValue += -0.009 * (to.GameState.HQ.Hand.Count - initialHQCards);
              utilityValue += +0.003 * (to.GameState.Rig.Sum(c => c.VirusCounters) - initialVirusCounters);
              utilityValue += +0.0065 * (to.GameState.RunnerCredits - initialRunnerCredits);
              utilityValue += +0.008 * (to.GameState.GetRemainingClicks(PlayerSide.Runner) - initialRemainingClicks);
              utilityValue += -runnerDamageCoreValueDifference * (to.GameState.TurnHistory.OfType<DamageRecord>().Sum(dr => dr.AmountSuccessful) - initialDamage);
              utilityValue += -runnerDamageCoreValueDifference * (to.GameState.TurnHistory.OfType<DamageRecord>().Sum(dr => dr.Type == DamageType.Core ? dr.AmountSuccessful : 0) - initialCoreDamage);
              utilityValue += +runnerDamageCardValueDifference * (to.GameState.Grip.Count - initialGripCards);
              utilityValue += -0.024 * (to.GameState.Tags - initialTags);
              utilityValue += 0.03 * (to.GameState.Rig.Count - initialRigCards);
              utilityValue += 0.01 * (to.GameState.Rig.Sum(rc => rc.HostChildren.Count(hc => hc.Info.Side == PlayerSide.Runner)) - initialHostedRunnerCards);
              utilityValue += 0.3 * (to.GameState.RunnerScore - to.GameState.CorpScore - initialScoreDiff);

            }
          }
          return utilityValue;
        },
        MonteCarloSearchTree.LogMode.Concise
      ) {
        ProgressFunc = progressFunc,
        AllowJackOut = runCalculatorFlags.AllowJackOut,
        ValidAction = (CGameState gameState, AvailableActionModel action, List<AvailableActionModel> actions) => {
          // Automatic pump and break shortcuts are never searched, so the search works with
          // individual abilities.
          if (action.Type == PlayerActionType.AutoPump || action.Type == PlayerActionType.AutoBreak || action.Type == PlayerActionType.AutoPumpAndBreak) {
            return false;
          }
          // When a basic trash is offered, only the access option that agrees with the hints'
          // trash decision is allowed.
          if (action.Type == PlayerActionType.ReturnAccessedCard || action.Type == PlayerActionType.BasicAccessTrash) {
            if (actions.Any(a => a.Type == PlayerActionType.BasicAccessTrash) && (action.Type == PlayerActionType.BasicAccessTrash) != cardStrategyHints.GetWhetherToBasicTrashAccessedCard(gameState, actions)) {
              return false;
            }
          }
          // During an encounter, passing priority is refused when a strength-boosting ability
          // appears in the history records read before the first IceEncounteredRecord met; each
          // card is tested once.
          if (action.Type == PlayerActionType.PassPriority && gameState.EncounteredIce != null) {
            List<int> activatedCards = new List<int>();
            var reverseTurnHistory = gameState.TurnHistory.OfType<HistoricalRecord>();
            reverseTurnHistory.Reverse();
            foreach (HistoricalRecord record in reverseTurnHistory) {
              if (record is AbilityUsedRecord aur && !activatedCards.Contains(aur.Card.InstanceID)) {
                if (System.Text.RegularExpressions.Regex.IsMatch(aur.AbilityUsed.DescriptionString, @"\+\d+ strength")) {
                  return false;
                }
                activatedCards.Add(aur.Card.InstanceID);
              }
              if (record is IceEncounteredRecord) {
                // Don't go further back than the current turn's encounter
                break;
              }
            }
          }
          // Rezzes are searched only for ICE or upgrades in the current server, and never for the
          // unknown ice barred above.
          if (action.Type == PlayerActionType.Rez) {
            var rezCard = gameState.GetInstanceFromId(action.Card1Id);
            // No point if the rez action is for a card behind us
            if ((rezCard.Info.Type != CardType.Upgrade && rezCard.Info.Type != CardType.ICE) || rezCard.Server != gameState.CurrentServer) {
              return false;
            }
            if (rezCard.Info.Type == CardType.ICE && rezCard.Server == gameState.CurrentServer && corpIsNotAllowedToRezTheseIceIds.Contains(rezCard.InstanceID)) {
              return false;
            }
          }
          // Icebreaker abilities are refused outside an encounter. During one, only compatible
          // breakers may act. A '+N' or '-N' strength ability is refused once a subroutine is
          // broken or when the breaker's strength already meets the ice's. Before any break,
          // another card's strength boost among the records read up to the encounter record
          // refuses the action.
          if (action.Type == PlayerActionType.Activate) {
            var ice = gameState.EncounteredIce;
            if (ice == null) {
              var card = gameState.GetInstanceFromId(action.Card1Id);
              if (card.GetFinalSubtypes().Contains(Subtype.Icebreaker)) {
                return false;
              }
            }
            else {
              var breakerCard = gameState.GetInstanceFromId(action.Card1Id);
              if (!cardStrategyHints.IsCompatibleBreakerForIce(gameState, breakerCard, ice, PlayerSide.Runner)) {
                return false;
              }
              bool boostsStrength = false, lowersStrength = false;
              Ability? chosenAbility = null;
              chosenAbility = breakerCard.GetFinalPaidAbilities().FirstOrDefault(aa => aa.AbilityId == action.AbilityId);
              if (chosenAbility != null) {
                boostsStrength = Regex.IsMatch(chosenAbility.DescriptionString, @"\+\d+ strength");
                lowersStrength = Regex.IsMatch(chosenAbility.DescriptionString, @"\-\d+ strength");
              }
              bool anySubBroken = gameState.HACK_GetTimingEngine().GetBrokenSubroutines().Any(isBroken => isBroken);
              if (boostsStrength || lowersStrength) {
                if (anySubBroken || breakerCard.GetFinalStrength() >= ice.GetFinalStrength()) {
                  return false;
                }
              }
              if (!anySubBroken) {
                var reverseTurnHistory = gameState.TurnHistory.OfType<HistoricalRecord>();
                reverseTurnHistory.Reverse();
                foreach (HistoricalRecord record in reverseTurnHistory) {
                  if (record is AbilityUsedRecord aur && aur.Card.InstanceID != action.Card1Id && Regex.IsMatch(aur.AbilityUsed.DescriptionString, @"\+\d+ strength")) {
                    return false;
                  }
                  if (record is IceEncounteredRecord) {
                    // Don't go further back than the current turn's encounter
                    break;
                  }
                }
              }
            }
            if (cardStrategyHints.IsActionExcluded(gameState, actions, action, new List<CardStrategyHints.For>())) {
              return false;
            }
          }
          if (action.Type == PlayerActionType.SelectTrigger && cardStrategyHints.IsActionExcluded(gameState, actions, action, new List<CardStrategyHints.For>())) {
            return false;
          }
          return true;
        }
      };

      // If there's a card on the field that we might want to consider, the search needs to go wide rather than walking down to a terminal state
      bool goingWide = false;
      // Stops at the first card that the hints flag for going wide.
      foreach (CardInstance ci in session.GameState.AllCardInstances) {
        if (cardStrategyHints.IsCardUsefulFor(session.GameState, ci, CardStrategyHints.For.MCTSGoWide)) {
          goingWide = true;
          if (logFunc != null) {
            logFunc.Invoke($"Going wide due to {ci}");
            break;
          }
          break;
        }
      }

      // The starting requirements computed above are stored on the result, which is then cached
      // for the server and returned.
      RunPath result = mcts.GetBestActions(session, modificationToCorpSimulationCredits, modificationToRunnerSimulationCredits, goingWide);
      result.RequiredStartingGripCount = requiredStartingGripCount;
      result.RequiredStartingTrashBudget = requiredStartingTrashBudget;
      cardStrategyHints.RunnerPathCache[server.InstanceID] = result;

      return result;
    }

    /// <summary>
    /// Plays the action on a session copy, answering install trashes, tutor choices, follow-up
    /// installs, payments and priority passes, then starts a run on the server if needed. If the
    /// copy ends in a run, CalculateRun evaluates it. Otherwise an empty RunPath is returned, or,
    /// when clicks remain, it throws.
    /// </summary>
    private RunPath PredictAndCalculateRun(Server server, AvailableActionModel action, RunCalculatorFlags runCalculatorFlags, PlayerActionType requiredFinalActionType = PlayerActionType.None) {
      RunPath rp = new(mGameState);

      GameSession sessionCopy = mGameState.HACK_GetGameSession().CreateCopy();

      List<string> responseLog = new List<string> { action.GetAvailableActionString(sessionCopy.GameState) };

      sessionCopy.SubmitResponse(new AvailableActionsResponse() { ChosenAction = action });

      // An install that needs room is answered with the hints' best trash choices.
      if (sessionCopy.GetCurrentRequest() is ChooseCardsRequest ccreq && ccreq.Reason == ChooseCardsRequestReason.InstallTrash) {
        var cardsToTrash = mCardStrategyHints.GetBestTrashChoices(sessionCopy.GameState, ccreq);
        responseLog.Add("Pick cards to trash on install: " + string.Join(", ", cardsToTrash));
        sessionCopy.SubmitResponse(new ChooseCardsResponse() { ChosenCards = cardsToTrash.Select(c => c.InstanceID).ToList() });
      }

      // For a tutor event, card choices are answered with hints. While an install is offered
      // without a run, the card picked by the resolving ability's hint is installed. A failed pick
      // or any other request ends the loop.
      if (action.Type == PlayerActionType.PlayEventOrOp && mCardStrategyHints.IsCardUsefulFor(sessionCopy.GameState, sessionCopy.GameState.GetInstanceFromId(action.Card1Id), CardStrategyHints.For.IcebreakerTutor)) {
        while (true) {
          if (sessionCopy.GetCurrentRequest() is ChooseCardsRequest ccReq) {
            var resp = mCardStrategyHints.GetBestChooseCardsResponseOrNull(sessionCopy.GameState, sessionCopy.TimingEngine.DEBUG_GetStateStack()[sessionCopy.TimingEngine.DEBUG_GetStateStack().Count - 1], ccReq);
            if (resp != null) {
              responseLog.Add($"Pick cards for {ccReq.Reason}: {string.Join(", ", sessionCopy.GameState.GetInstanceListFromIds(resp.ChosenCards))}");
              sessionCopy.SubmitResponse(resp);
            }
            else {
              responseLog.Add($"Fail to pick any cards for {ccReq.Reason}");
              break;
            }
          }
          else if (sessionCopy.GetCurrentRequest() is AvailableActionsRequest aaReq && aaReq.Actions.Any(a => a.Type == PlayerActionType.InstallRunner) && !aaReq.Actions.Any(a => a.Type == PlayerActionType.Run)) {
            AvailableActionModel? installAction = null;
            RulesStateMachine s = sessionCopy.TimingEngine.DEBUG_GetStateStack()[sessionCopy.TimingEngine.DEBUG_GetStateStack().Count - 1];
            if (s is ExecutionContext ec) {
              var abilityData = ec.AbilityActivation?.Data;
              var nonWastefulOptions = aaReq.Actions.Where(aam => (aam.Type == PlayerActionType.InstallRunner && mCardStrategyHints.IsBasicWastefulInstallCheckPassed(sessionCopy.GameState, sessionCopy.GameState.GetInstanceFromId(aam.Card1Id), aaReq.Actions, aam))).ToList();
              var hintData = new AvailableActionsForAbilityHintData(sessionCopy.GameState, CardStrategyHints.GenerateAvailableActionTuplesForState(sessionCopy.GameState, nonWastefulOptions), abilityData);
              installAction = mCardStrategyHints.GetBestAvailableActionModelOrNull(hintData, CardStrategyHints.For.ResolvingAbilityAction);
            }
            if (installAction != null) {
              responseLog.Add(installAction.GetAvailableActionString(sessionCopy.GameState));
              sessionCopy.SubmitResponse(new AvailableActionsResponse() { ChosenAction = installAction });
            }
            else {
              responseLog.Add($"Fail to install a card");
              break;
            }
          }
          else {
            break;
          }
        }
      }

      // Passes priority, or takes the first trigger when every action is a trigger, and pays
      // credit costs, until another kind of request appears or a run has begun.
      while (sessionCopy.GetCurrentRequest() is SelectCreditSourcesRequest || (sessionCopy.GetCurrentRequest() is AvailableActionsRequest aaReq2 && !(!aaReq2.Actions.Any(at => at.Type == PlayerActionType.PassPriority) && aaReq2.Actions.Any(bc => bc.Type != PlayerActionType.SelectTrigger)) && sessionCopy.TimingEngine.GetRunState() == RunState.None)) {
        if (sessionCopy.GetCurrentRequest() is AvailableActionsRequest passReq) {
          var bestResponse = passReq.Actions.FirstOrDefault(at => at.Type == PlayerActionType.PassPriority) ?? passReq.Actions.First(bc => bc.Type == PlayerActionType.SelectTrigger);
          responseLog.Add(bestResponse.GetAvailableActionString(sessionCopy.GameState));
          sessionCopy.SubmitResponse(new AvailableActionsResponse() { ChosenAction = bestResponse });
        }
        else if (sessionCopy.GetCurrentRequest() is SelectCreditSourcesRequest scsr) {
          responseLog.Add(scsr.ToString());
          sessionCopy.SubmitResponse(GetBestCreditSourcesResponse(scsr));
        }
      }

      // When an action window remains, the run on the target server is taken; a server prompt is
      // answered with the same server.
      if (sessionCopy.GetCurrentRequest() is AvailableActionsRequest aaReq3) {
        var runAction = aaReq3.Actions.FirstOrDefault(cc => cc.Type == PlayerActionType.Run && cc.ServerId == server.InstanceID);
        if (runAction != null) {
          responseLog.Add(runAction.GetAvailableActionString(sessionCopy.GameState));
          sessionCopy.SubmitResponse(new AvailableActionsResponse() { ChosenAction = runAction });
        }
      }

      if (sessionCopy.GetCurrentRequest() is SelectServerRequest) {
        responseLog.Add(server.ToString());
        sessionCopy.SubmitResponse(new SelectServerResponse() { Choice = server.InstanceID });
      }

      if (sessionCopy.TimingEngine.GetRunState() == RunState.None && sessionCopy.GameState.GetRemainingClicks(PlayerSide.Runner) > 0) {
        string extra = "";
        if (sessionCopy.GetCurrentRequest() is AvailableActionsRequest lastOne) {
          extra += " " + string.Join("; ", lastOne.Actions.Select(a => a.GetAvailableActionString(sessionCopy.GameState)));
          extra += "; Ice: " + string.Join(", ", server.Ice.Select(c => c.Info.Title));
          extra += "; Root: " + string.Join(", ", server.Root.Select(c => c.Info.Title));
          extra += "; Rig: " + string.Join(", ", sessionCopy.GameState.Rig.Select(c => c.Info.Title));
        }
        throw new NotImplementedException("Unsupported run-predict action: " + action.GetAvailableActionString(sessionCopy.GameState) + "; Request is " + sessionCopy.GetCurrentRequest() + extra + " | Response log: " + string.Join(", ", responseLog));
      }

      if (sessionCopy.TimingEngine.GetRunState() != RunState.None) {
        Log($"Checking run predicted after: " + string.Join(", ", responseLog));
        rp = CalculateRun(sessionCopy, mCardDatabase, mCardStrategyHints, mAiKnowledgeStream, mProgressFunc, runCalculatorFlags, requiredFinalActionType, Log);
      }

      return rp;
    }

    /// <summary>
    /// Rebuilds ServerList for every server with exactly one legal run action. Each server gets a
    /// base potential from what might be accessed, a small seeded random term, and extra potential
    /// plus possibly a better action from the hints.
    /// </summary>
    private void CalculateServerPotentials(List<AvailableActionModel> legalOptions) {

      mCardStrategyHints.ServerList.Clear();
      foreach (Server serverToCheck in mGameState.Servers) {
        double thisServerPotential = 0;
        PlayerActionType requiredFinalActionType = PlayerActionType.None;
        var correspondingAction = legalOptions.SingleOrDefault(action => action.Type == PlayerActionType.Run && action.ServerId == serverToCheck.InstanceID);
        if (correspondingAction != null) {

          if (serverToCheck is CentralServer serverC) {
            if (serverC.GetCardsInServer().Count > 0) {
              // A known top card of R&D scores its agenda points plus 1, so a 2-point agenda gives
              // 3, and scores 0 if it is not an agenda. An unknown top card scores 1.0, raised to
              // 1.3 when HQ is empty.
              if (serverC == mGameState.RnD) {
                CardInstance topRnDCardIfKnown = mGameState.RnDTop(1)[0];
                if (mCardStrategyHints.IsCardKnownToRunner(topRnDCardIfKnown)) {
                  if (topRnDCardIfKnown.Info.Type == CardType.Agenda) {
                    thisServerPotential = topRnDCardIfKnown.GetFinalAgendaPoints() + 1.0;
                  }
                  else {
                    thisServerPotential = 0.0;
                  }
                }
                else {
                  thisServerPotential = 1.0;
                  if (mGameState.HQ.Hand.Count == 0) {
                    thisServerPotential = 1.3;
                  }
                }

              }
              else if (serverC == mGameState.Archives) {
                // Archives scores 0.2 per card the Runner cannot see, so 3 hidden cards give 0.6.
                int hiddenCount = 0;
                foreach (CardInstance ci in mGameState.Archives.Discard) {
                  if (!ci.CanBeSeenByPlayer(PlayerSide.Runner)) {
                    hiddenCount++;
                  }
                }
                thisServerPotential = 0.2 * hiddenCount;
              }
              else {
                // HQ scores 4 times the probability that its first card is an agenda, so a
                // probability of 0.25 gives 1.0.
                var hqCardTypeToProbability = mAiKnowledgeStream.GetCardTypeProbabilities(mGameState.HQ.Hand[0]);
                if (hqCardTypeToProbability.ContainsKey(CardType.Agenda)) {
                  thisServerPotential = 4 * hqCardTypeToProbability[CardType.Agenda];
                }
              }
            }
          }
          else if (serverToCheck is RemoteServer serverR) {
            // Averages over every distinct non-upgrade card the root cards could be. Agendas score
            // points plus 1, hostile assets the larger of 1 and their advancement tokens, and
            // other assets 0.1 per estimated credit. A possible 2-point agenda (3) and a 5-credit
            // asset (0.5) average 1.75.
            List<double> cardValues = new List<double>();
            var possibleCards = new List<CardInstance>();
            foreach (CardInstance ci in serverR.Root) {
              foreach (CardInstance pc in mAiKnowledgeStream.GetPossibleCards(ci, mGameState).Keys) {
                if (pc.Info.Type != CardType.Upgrade && !possibleCards.Contains(pc)) {
                  possibleCards.Add(pc);
                }
              }
            }
            if (possibleCards.Count > 0) {
              foreach (CardInstance ci in possibleCards) {
                double expectedAccessValue = 0;
                if (ci.Info.Type == CardType.Agenda) {
                  expectedAccessValue = ci.GetFinalAgendaPoints() + 1;
                }
                else if (ci.Info.Type == CardType.Asset) {
                  // A server whose possible cards include no agenda requires the run line to end
                  // in a basic trash.
                  if (!possibleCards.Any(c => c.Info.Type == CardType.Agenda)) {
                    requiredFinalActionType = PlayerActionType.BasicAccessTrash;
                  }
                  if (ci.GetFinalSubtypes().Contains(Subtype.Hostile)) {
                    expectedAccessValue = Math.Max(1.0, 1 * ci.AdvancementTokens);
                  }
                  else {
                    int estimatedCredValue = 0;
                    if (ci.IsRezzed) {
                      estimatedCredValue = ci.Credits;
                    }
                    else {
                      estimatedCredValue = Math.Max(mCardStrategyHints.GetCreditEconomyValue(mGameState, ci), mCardStrategyHints.GetInitialHostedCreditsValue(mGameState, ci));
                    }
                    expectedAccessValue = RUN_PATH_VALUE_THRESHOLD * estimatedCredValue;
                  }
                }
                cardValues.Add(expectedAccessValue);
              }
              thisServerPotential += cardValues.Average();
            }
          }

          // Seeded by server id plus turn number, the noise is repeatable within a turn and stays
          // below 0.01, enough to order servers of equal potential.
          var rand = new Random(serverToCheck.InstanceID + mGameState.TurnNumber);
          thisServerPotential += rand.NextDouble() * 0.01;

          mCardStrategyHints.ServerList[serverToCheck] = new StrategyServerCache();
          mCardStrategyHints.ServerList[serverToCheck].Potential = thisServerPotential;
          mCardStrategyHints.ServerList[serverToCheck].BestAction = correspondingAction;
          mCardStrategyHints.ServerList[serverToCheck].RequiredFinalActionType = requiredFinalActionType;

          // RunPlanning points at this server only while the hints compute extra potential, and is
          // then restored.
          var oldPotential = mCardStrategyHints.RunPlanning.Potential;
          var oldServer = mCardStrategyHints.RunPlanning.Server;
          var oldIsRunToTax = mCardStrategyHints.RunPlanning.IsRunToTax;
          mCardStrategyHints.RunPlanning.Potential = thisServerPotential;
          mCardStrategyHints.RunPlanning.Server = serverToCheck;
          mCardStrategyHints.RunPlanning.IsRunToTax = false;
          var (extraPotential, extraAccesses) = mCardStrategyHints.GetExtraPotentialForRunOnServer(mGameState, legalOptions, serverToCheck);
          mCardStrategyHints.RunPlanning.Potential = oldPotential;
          mCardStrategyHints.RunPlanning.Server = oldServer!;
          mCardStrategyHints.RunPlanning.IsRunToTax = oldIsRunToTax;

          // Extra potential is added to the base. An action supplied with it replaces the plain
          // run as the server's best action.
          mCardStrategyHints.ServerList[serverToCheck].Potential += extraPotential.Value;
          mCardStrategyHints.ServerList[serverToCheck].ExtraAccesses = extraAccesses;

          if (extraPotential.Action != null) {
            mCardStrategyHints.ServerList[serverToCheck].BestAction = extraPotential.Action;
          }
        }
      }
      Log(string.Join(", ", mCardStrategyHints.ServerList.Select(s => s.Key.ToString() + (s.Value.BestAction.Card1Id != -1 ? " with " + mGameState.GetInstanceFromId(s.Value.BestAction.Card1Id)?.Info.Title : "") + ": " + s.Value.Potential.ToString("F2")).ToList()) ?? "");
    }
  }
}
