/*
 * Plays the corp and runner strategies against real GameSession matches. A test builds a match
 * from the generator's decks, or from one side's deck of repeated titles. It plays some steps
 * itself through the Take and Offered helpers imported from EngineTests, then asks a strategy to
 * answer and checks the request accepts the answer before submitting it. Other tests call the
 * pieces behind the strategies directly: the card strategy hints, the knowledge stream, the Monte
 * Carlo search tree and the card strategy connector. One test plays both strategies through a
 * whole match and logs every decision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Ai;
using Netrunner.Engine;
using Netrunner.Protocol;
using Xunit;
using Xunit.Abstractions;
using static EngineTests;

/// <summary>
/// The strategies register themselves in static tables (the connector, the blocked search trees),
/// so their tests share this one class and run one at a time.
/// </summary>
public class AiStrategyTests
{
    /// <summary>
    /// Static, so every test and both NewMatch overloads look cards up in the same database.
    /// </summary>
    private static readonly CardDatabase mDb = new CardDatabase();
    /// <summary>
    /// Only the full-match test writes to it, one line per decision.
    /// </summary>
    private readonly ITestOutputHelper mOutput;

    public AiStrategyTests(ITestOutputHelper output)
    {
        mOutput = output;
    }

    /// <summary>
    /// Uses the test generator's default decks for both sides; the seed is passed through
    /// unchanged.
    /// </summary>
    private static GameSession NewMatch(int seed)
    {
        var settings = new TestGeneratorSettings();
        return new GameSession(settings.GetCorpDeckCards(mDb), settings.GetRunnerDeckCards(mDb), seed);
    }

    /// <summary>
    /// Asks the strategy for the current request, checks the request accepts the answer, and submits it.
    /// </summary>
    private static DecisionResponse Answer(IStrategy strategy, GameSession session)
    {
        // The check runs before submission. A refused answer then fails here, naming the request
        // type and the response, instead of somewhere inside the session.
        var request = session.GetCurrentRequest();
        var response = strategy.GetResponse(request);
        Assert.True(request.IsSatisfiedBy(response, session), request.GetType().Name + " refused " + response);
        session.SubmitResponse(response);
        return response;
    }

    [Fact]
    public void EachSidesStrategyAnswersItsOpeningActionsRequest()
    {
        var session = NewMatch(1);
        var gs = session.GameState;
        var corp = new CorpStrategy(mDb, gs);
        var runner = new RunnerStrategy(mDb, gs);
        // Creating a strategy attaches its knowledge stream to the session, and the second
        // strategy reuses that same stream instead of making its own.
        Assert.Same(corp.KnowledgeStream, session.AIKnowledgeEventStream);
        Assert.Same(corp.KnowledgeStream, runner.KnowledgeStream);

        Assert.IsType<AvailableActionsRequest>(session.GetCurrentRequest());
        Assert.IsType<AvailableActionsResponse>(Answer(corp, session));
        // The corp keeps answering until a request is addressed to the runner, which covers its
        // remaining clicks and any end-of-turn choices.
        while (session.GetCurrentRequest().DecidingPlayer == PlayerSide.Corporation)
            Answer(corp, session);

        // Turn 2 is the runner's first turn.
        Assert.Equal(2, gs.TurnNumber);
        Assert.IsType<AvailableActionsRequest>(session.GetCurrentRequest());
        Assert.IsType<AvailableActionsResponse>(Answer(runner, session));
        // One click is spent by the runner's first answer, leaving 3.
        Assert.Equal(3, gs.GetRemainingClicks(PlayerSide.Runner));
    }

    [Fact]
    public void CorpStrategyDiscardsDownToItsHandSizeAtEndOfTurn()
    {
        var session = NewMatch(1);
        var corp = new CorpStrategy(mDb, session.GameState);
        // Three extra draws make the hand too large at end of turn: it ends at 5 after 4 discards,
        // so it held 9.
        for (int i = 0; i < 3; i++)
            Take(session, PlayerActionType.ClickToDraw);

        var request = Assert.IsType<ChooseCardsRequest>(session.GetCurrentRequest());
        Assert.Equal(ChooseCardsRequestReason.EotDiscard, request.Reason);
        Assert.Equal(4, Assert.IsType<ChooseCardsResponse>(Answer(corp, session)).ChosenCards.Count);
        Assert.Equal(5, session.GameState.HQ.Hand.Count);
    }

    [Fact]
    public void RunnerStrategyDecidesToGoOnPastIceAndWhatToDoWithTheCardItAccesses()
    {
        var session = NewMatch(1);
        var gs = session.GameState;
        var runner = new RunnerStrategy(mDb, gs);
        // The corp's turn is scripted: ice on HQ, two credits. The runner then starts a run on HQ.
        Take(session, PlayerActionType.InstallCorp, a => gs.GetInstanceFromId(a.Card1Id).IsIce && a.ServerId == gs.HQ.InstanceID);
        Take(session, PlayerActionType.ClickForCredit);
        Take(session, PlayerActionType.ClickForCredit);
        Take(session, PlayerActionType.Run, a => a.ServerId == gs.HQ.InstanceID);
        Take(session, PlayerActionType.PassPriority);
        // The corp leaves the ice unrezzed, so the runner passes it.
        Take(session, PlayerActionType.PassPriority);

        Assert.IsType<JackOutOrContinueDecisionRequest>(session.GetCurrentRequest());
        var answers = new List<DecisionResponse>();
        // Every request until the run ends goes to the runner strategy. The list keeps each answer
        // so the first and last can be checked.
        while (gs.RunState != RunState.None)
            answers.Add(Answer(runner, session));

        // The first answer is the choice to go on past the unrezzed ice.
        Assert.Equal(JackOutDecision.Continue, Assert.IsType<JackOutOrContinueDecisionResponse>(answers[0]).Choice);
        // The last answer is what to do with the accessed card; any of the three access actions is
        // accepted.
        var access = Assert.IsType<AvailableActionsResponse>(answers.Last()).ChosenAction.Type;
        Assert.Contains(access, new[] { PlayerActionType.StealAccessedCard, PlayerActionType.BasicAccessTrash, PlayerActionType.ReturnAccessedCard });
        Assert.True(gs.TurnHistory.SuccessfulRun());
    }

    [Fact]
    public void KnowledgeStreamRemembersACardAccessedInHqAfterItIsHiddenAgain()
    {
        var session = NewMatch(1);
        var gs = session.GameState;
        var knowledge = new RunnerStrategy(mDb, gs).KnowledgeStream;
        // The corp installs both its agendas, so the runner accesses a card it does not steal.
        Take(session, PlayerActionType.InstallCorp, a => gs.GetInstanceFromId(a.Card1Id).Info.Type == CardType.Agenda);
        // ServerId -1 puts the second agenda in a new remote.
        Take(session, PlayerActionType.InstallCorp, a => gs.GetInstanceFromId(a.Card1Id).Info.Type == CardType.Agenda && a.ServerId == -1);
        Take(session, PlayerActionType.ClickForCredit);
        // Before the run, each slot of HQ is equally likely to hold any card the runner has not seen.
        var before = knowledge.GetPossibleCards(gs.HQ.Hand[0], gs);
        Take(session, PlayerActionType.Run, a => a.ServerId == gs.HQ.InstanceID);
        Take(session, PlayerActionType.PassPriority);

        // The return action on offer names the accessed card.
        var accessed = gs.GetInstanceFromId(Offered(session, PlayerActionType.ReturnAccessedCard).Card1Id);
        // While being accessed, the card is face up to the runner.
        Assert.True(knowledge.IsCardKnown(accessed));
        Take(session, PlayerActionType.ReturnAccessedCard);

        // Once it goes back, the stream no longer knows where the card is. Instead it raises its
        // chance in every HQ slot above the baseline, and each slot's chances still sum to 1 to
        // two places.
        Assert.False(knowledge.IsCardKnown(accessed));
        foreach (var card in gs.HQ.Hand)
        {
            var possible = knowledge.GetPossibleCards(card, gs);
            Assert.True(possible[accessed] > before[accessed]);
            Assert.Equal(1f, possible.Values.Sum(), 2);
        }
    }

    [Fact]
    public void SearchPicksThePathThatSucceedsOnCopiesOfTheSessionAlsoWhenGoingWide()
    {
        var session = NewMatch(1);
        var gs = session.GameState;
        // The corp's hints let the tree simulate the corp's decisions.
        var hints = new CorpStrategy(mDb, gs).HACK_GetCardStrategyHints();
        var request = session.GetCurrentRequest();
        int handCount = gs.HQ.Hand.Count;

        foreach (bool goWide in new[] { false, true })
        {
            // Drawing, the second of the opening actions, is the only success, and every other value is 0.
            var tree = new MonteCarloSearchTree(PlayerSide.Corporation, mDb, hints, 15, 4,
                (s, r) => r is AvailableActionsResponse a && a.ChosenAction.Type == PlayerActionType.ClickToDraw,
                (s, r) => false, (s, r, succeeded) => succeeded ? 1 : 0, MonteCarloSearchTree.LogMode.Off);
            // Searched both narrow and wide, with the same expectations for each.
            var path = tree.GetBestActions(session, goWide: goWide);

            var first = Assert.IsType<AvailableActionsResponse>(path.MCSTNodes[0].Response);
            Assert.Equal(PlayerActionType.ClickToDraw, first.ChosenAction.Type);
            Assert.True(request.IsSatisfiedBy(first, session));
            // The node holds its own copy of the session, never the live one.
            Assert.NotSame(session, path.MCSTNodes[0].Session);
            // In that copy the draw has already taken effect.
            Assert.Equal(handCount + 1, path.MCSTNodes[0].Session.GameState.HQ.Hand.Count);
        }
        // The search left the live session untouched: same request, same hand size and all three
        // clicks.
        Assert.Same(request, session.GetCurrentRequest());
        Assert.Equal((handCount, 3), (gs.HQ.Hand.Count, gs.GetRemainingClicks(PlayerSide.Corporation)));
    }

    [Fact]
    public void ConnectorLendsEachStrategyToOneUserAtATime()
    {
        var gs = NewMatch(1).GameState;
        var corp = new CorpStrategy(mDb, gs);
        var runner = new RunnerStrategy(mDb, gs);
        var corpHints = corp.HACK_GetCardStrategyHints();

        // Beginning returns the strategy that owns the hints, and a second begin on the same hints
        // throws.
        Assert.Same(corp, CardStrategyConnector.BeginUsingCorp(corpHints));
        Assert.Throws<Exception>(() => CardStrategyConnector.BeginUsingCorp(corpHints));
        // While it is lent, the strategy may start no search of its own.
        Assert.Throws<Exception>(() => corp.GetGeneralBestDecisionUntilPassPriority());
        CardStrategyConnector.EndUsingCorp(corpHints);
        // Ending twice is refused just as beginning twice is.
        Assert.Throws<Exception>(() => CardStrategyConnector.EndUsingCorp(corpHints));

        var runnerHints = runner.GetCardStrategyHints();
        Assert.Same(runner, CardStrategyConnector.BeginUsingRunner(runnerHints));
        Assert.Throws<Exception>(() => CardStrategyConnector.BeginUsingRunner(runnerHints));
        CardStrategyConnector.EndUsingRunner(runnerHints);

        // A key that both sides use stays blocked until both are done with it.
        CardStrategyConnector.Setup(corpHints, runner);
        CardStrategyConnector.BeginUsingCorp(corpHints);
        CardStrategyConnector.BeginUsingRunner(corpHints);
        CardStrategyConnector.EndUsingCorp(corpHints);
        // The corp side has ended, but the runner side still holds the key, so the corp's search
        // stays blocked.
        Assert.Throws<Exception>(() => corp.GetGeneralBestDecisionUntilPassPriority());
        CardStrategyConnector.EndUsingRunner(corpHints);
        // With both sides done, the search runs and returns a decision.
        Assert.NotNull(corp.GetGeneralBestDecisionUntilPassPriority());
    }

    [Fact]
    public void RunnerStrategyChoosesTheBestOfTheServersOffered()
    {
        var session = NewMatch(1);
        var gs = session.GameState;
        var runner = new RunnerStrategy(mDb, gs);
        var servers = runner.GetCardStrategyHints().ServerList;
        // R&D has the highest potential but is not offered. Of HQ (1) and Archives (0), HQ must
        // win.
        servers[gs.RnD] = new StrategyServerCache { Potential = 2 };
        servers[gs.HQ] = new StrategyServerCache { Potential = 1 };
        servers[gs.Archives] = new StrategyServerCache { Potential = 0 };

        var request = new SelectServerRequest { DecidingPlayer = PlayerSide.Runner, OptionIds = { gs.HQ.InstanceID, gs.Archives.InstanceID } };
        Assert.Equal(gs.HQ.InstanceID, Assert.IsType<SelectServerResponse>(runner.GetResponse(request)).Choice);
    }

    [Fact]
    public void KnowledgeStreamFollowsCardsSwappedOrMovedToSlotsItMustWorkOut()
    {
        var session = NewMatch(1, PlayerSide.Corporation, "Anoetic Void");
        var gs = session.GameState;
        var knowledge = new RunnerStrategy(mDb, gs).KnowledgeStream;
        // One card is installed at HQ's root and one in a new remote, then both are rezzed.
        Take(session, PlayerActionType.InstallCorp, a => a.ServerId == gs.HQ.InstanceID);
        Take(session, PlayerActionType.InstallCorp, a => a.ServerId == -1);
        Take(session, PlayerActionType.Rez);
        Take(session, PlayerActionType.Rez);
        var remote = gs.RemoteServers.Single();
        // Each root holds exactly one card.
        CardInstance inHq = gs.HQ.Root.Single(), inRemote = remote.Root.Single();

        // An upgrade is tracked apart from other root cards only in a central server.
        knowledge.CardsSwapped(inHq, CardInstanceZoneType.CorpInstalled, 0, gs.HQ, inRemote, CardInstanceZoneType.CorpInstalled, 0, remote);
        // The same swap is reported again with index -1. After both reports, the stream must know
        // both cards.
        knowledge.CardsSwapped(inHq, CardInstanceZoneType.CorpInstalled, -1, gs.HQ, inRemote, CardInstanceZoneType.CorpInstalled, -1, remote);
        Assert.True(knowledge.IsCardKnown(inHq) && knowledge.IsCardKnown(inRemote));

        // The top card of R&D goes to the bottom.
        var top = gs.RnD.Deck[0];
        // Reported as a move from index 0 to index -1 within R&D.
        knowledge.CardMoved(top, top, CardInstanceZoneType.RnD, CardInstanceZoneType.RnD, 0, gs.RnD, -1, gs.RnD);
        // The bottom slot's chances must still form a whole distribution.
        Assert.Equal(1f, knowledge.GetPossibleCards(gs.RnD.Deck.Last(), gs).Values.Sum(), 3);
    }

    [Fact]
    public void BothStrategiesPlayAMatchToItsEnd()
    {
        var session = NewMatch(9);
        var gs = session.GameState;
        // Each request goes to the strategy for the side that must decide it.
        var strategies = new Dictionary<PlayerSide, IStrategy> { { PlayerSide.Corporation, new CorpStrategy(mDb, gs) }, { PlayerSide.Runner, new RunnerStrategy(mDb, gs) } };
        var request = session.GetCurrentRequest();
        // The loop stops when no request remains or after 5000 decisions, so a match that never
        // ends cannot hang the test.
        for (int decisions = 0; request != null && decisions < 5000; decisions++, request = session.GetCurrentRequest())
        {
            var response = strategies[request.DecidingPlayer].GetResponse(request);
            Assert.True(request.IsSatisfiedBy(response, session), request.GetType().Name + " refused " + response);
            // Chosen actions are printed by their action string, and any other response as JSON.
            mOutput.WriteLine($"Turn {gs.TurnNumber} {request.DecidingPlayer} {request.GetType().Name}: "
                + (response is AvailableActionsResponse a ? a.ChosenAction.GetAvailableActionString(gs) : Newtonsoft.Json.JsonConvert.SerializeObject(response)));
            session.SubmitResponse(response);
        }

        Assert.Equal(MatchState.Ended, gs.MatchState);
        // The match must end with a winner, not a draw or an abandoned state.
        Assert.NotEqual(PlayerSide.None, session.TimingEngine.GetMatchWinner());
    }

    /// <summary>
    /// A match in which the side's whole deck is copies of the given cards.
    /// </summary>
    private static GameSession NewMatch(int seed, PlayerSide side, params string[] titles)
    {
        var settings = new TestGeneratorSettings();
        // 50 divided by the number of titles sets the copies: one title gives 50, two give 25
        // each, three give 16 each (48 cards).
        string deck = string.Join("\n", Enumerable.Repeat(titles, 50 / titles.Length).SelectMany(t => t));
        settings.CorpDeck = side == PlayerSide.Corporation ? deck : "";
        settings.RunnerDeck = side == PlayerSide.Runner ? deck : "";
        return new GameSession(settings.GetCorpDeckCards(mDb), settings.GetRunnerDeckCards(mDb), seed);
    }

    /// <summary>
    /// The corp's turn: an ice on HQ (so the runner's credit pool counts as low), the rest for credits or the given install.
    /// </summary>
    private static void CorpTurnWithIceOnHq(GameSession session, Func<AvailableActionModel, bool> install = null)
    {
        var gs = session.GameState;
        Take(session, PlayerActionType.InstallCorp, a => gs.GetInstanceFromId(a.Card1Id).IsIce && a.ServerId == gs.HQ.InstanceID);
        // Take gets no filter when a plain credit click is wanted.
        Take(session, install == null ? PlayerActionType.ClickForCredit : PlayerActionType.InstallCorp, install);
        Take(session, PlayerActionType.ClickForCredit);
    }

    [Theory]
    [InlineData("Hantu", true)]
    [InlineData("Byte!", true)]
    [InlineData("Botulus", false)]
    [InlineData("Chromatophores", false)]
    public void RunnerStrategyWeighsTheCardInItsGrip(string title, bool oneInstalled)
    {
        // Installed, Hantu and Byte! ask their own hints about the rig; a Trojan is weighed on the ice it would be hosted on.
        var session = NewMatch(1, PlayerSide.Runner, title);
        var runner = new RunnerStrategy(mDb, session.GameState);
        CorpTurnWithIceOnHq(session);
        // Hantu and Byte! cases first install a copy, so the strategy weighs a grip card while one
        // is already in the rig.
        if (oneInstalled)
            Take(session, PlayerActionType.InstallRunner);

        // Only acceptance of the answer is checked, so the case passes unless weighing the card
        // fails or yields a refused response.
        Answer(runner, session);
    }

    [Fact]
    public void CorpStrategyAnswersWithSpinDoctorToInstall()
    {
        var session = NewMatch(1, PlayerSide.Corporation, "Spin Doctor");

        Assert.IsType<AvailableActionsResponse>(Answer(new CorpStrategy(mDb, session.GameState), session));
    }

    [Fact]
    public void RunnerStrategyChoosesWhetherToTrashACampaignItAccesses()
    {
        // Seed 2, with a corp deck of 25 Nico Campaign and 25 Ice Wall.
        var session = NewMatch(2, PlayerSide.Corporation, "Nico Campaign", "Ice Wall");
        var gs = session.GameState;
        var runner = new RunnerStrategy(mDb, gs);
        // The second click installs the campaign in a new remote.
        CorpTurnWithIceOnHq(session, a => gs.GetInstanceFromId(a.Card1Id).Info.Type == CardType.Asset);
        // The corp leaves the campaign unrezzed.
        Take(session, PlayerActionType.PassPriority);
        Take(session, PlayerActionType.Run, a => a.ServerId == gs.RemoteServers.Single().InstanceID);
        Take(session, PlayerActionType.PassPriority);

        // Trashing must be on offer before the runner decides.
        Offered(session, PlayerActionType.BasicAccessTrash);
        var access = Assert.IsType<AvailableActionsResponse>(Answer(runner, session)).ChosenAction.Type;
        // Trashing or returning are both accepted answers.
        Assert.Contains(access, new[] { PlayerActionType.BasicAccessTrash, PlayerActionType.ReturnAccessedCard });
    }

    [Fact]
    public void KnowledgeStreamSumsTheChanceOfEachTypeOverItsTitles()
    {
        var session = NewMatch(1);
        var gs = session.GameState;
        var knowledge = new RunnerStrategy(mDb, gs).KnowledgeStream;
        Take(session, PlayerActionType.InstallCorp, a => gs.GetInstanceFromId(a.Card1Id).Info.Type == CardType.Agenda);
        // The agenda is the single root card of the only remote.
        var remote = gs.RemoteServers.Single().Root.Single();

        var types = knowledge.GetCardTypeProbabilities(remote);
        var possible = knowledge.GetPossibleCards(remote, gs);
        // The agenda chance must equal the sum over all possible cards of that type, to three
        // places.
        Assert.Equal(possible.Where(p => p.Key.Info.Type == CardType.Agenda).Sum(p => p.Value), types[CardType.Agenda], 3);
        // The chances over all types add to 1.
        Assert.Equal(1f, types.Values.Sum(), 3);
    }

    [Fact]
    public void RunnerStrategyKeepsAtTheDiscardACardItsHintCallsWorthKeeping()
    {
        // Open Market is registered worth keeping while the runner's credit pool is low.
        var session = NewMatch(1, PlayerSide.Runner, "Open Market");
        var gs = session.GameState;
        var runner = new RunnerStrategy(mDb, gs);
        CorpTurnWithIceOnHq(session);
        // The runner weighs its grip as it answers an actions request; the test takes its own actions.
        runner.GetResponse(session.GetCurrentRequest());
        // Every grip card has the same title, so only this card's identity shows whether the hint
        // kept it.
        var first = gs.Grip[0];
        // Four draws push the grip over its limit, which forces an end-of-turn discard.
        for (int i = 0; i < 4; i++)
            Take(session, PlayerActionType.ClickToDraw);

        // Every card has the same title, so without the hint the first would be the first discarded.
        Assert.Equal(4, Assert.IsType<ChooseCardsResponse>(Answer(runner, session)).ChosenCards.Count);
        // The remembered card survived the discard.
        Assert.Contains(first, gs.Grip);
    }

    [Fact]
    public void MadaniHostingNothingResolvesItsInstallAbilityWithoutAHostedProgram()
    {
        var session = NewMatch(1, PlayerSide.Runner, "Madani");
        var gs = session.GameState;
        var hints = new RunnerStrategy(mDb, gs).GetCardStrategyHints();
        CorpTurnWithIceOnHq(session);
        Take(session, PlayerActionType.InstallRunner);
        var actions = Assert.IsType<AvailableActionsRequest>(session.GetCurrentRequest()).Actions;
        // The ability's source is the single rig card, the Madani just installed.
        var ability = new AbilityInvocationData(gs, session.TimingEngine) { SourceCard = gs.Rig.Single() };

        // With no pass offered, the hint names no action.
        Assert.Null(hints.GetBestAvailableActionModelsOrNull(new AvailableActionsForAbilityHintData(gs, CardStrategyHints.GenerateAvailableActionTuplesForState(gs, actions), ability), CardStrategyHints.For.ResolvingAbilityAction));
    }

    [Fact]
    public void AbilityCardChoicesPickFromTheOfferedCards()
    {
        var session = NewMatch(1, PlayerSide.Runner, "Sure Gamble");
        var gs = session.GameState;
        var hints = new CorpStrategy(mDb, gs).HACK_GetCardStrategyHints();
        // Each choice builds the source card afresh from its title, so it needs no copy of that
        // card in play.
        Func<string, List<CardInstance>, List<CardInstance>> choose = (source, cards) => hints.GetBestCardInstancesOrNull(new CardChoiceForAbilityHintData(gs, cards,
            new AbilityInvocationData(gs, session.TimingEngine) { SourceCard = new CardInstance(gs, mDb.GetCardInfoFromName(source), -1) }));

        // The grip holds no console, fracter, killer or AI, so Anoetic Void chooses none.
        Assert.Empty(choose("Anoetic Void", gs.Grip));
        // An agenda is the best card to move from Archives to HQ.
        var agenda = gs.AllCardInstances.First(c => c.Info.Type == CardType.Agenda);
        // Both candidates are taken from all card instances in the game.
        var operation = gs.AllCardInstances.First(c => c.Info.Type == CardType.Operation);
        Assert.Equal(new[] { agenda }, choose("Maglectric Rapid (748 Mod)", new List<CardInstance> { operation, agenda }));
    }

    [Fact]
    public void CorpHintsWeighRezzingAnIceOfNoServer()
    {
        // As a free ice install is weighed outside a run, where the run server is null.
        var gs = NewMatch(1).GameState;
        // No assertion: the test passes if weighing the rez with a null server completes without
        // an exception.
        new CorpStrategy(mDb, gs).HACK_GetCardStrategyHints().IsIceWorthRezzing(gs, gs.HQ.Hand.First(c => c.IsIce), null);
    }

    [Fact]
    public void CorpHintsResolveTheBestSubroutineOnTheCardThatHoldsIt()
    {
        var session = NewMatch(1);
        var gs = session.GameState;
        var shadow = gs.AllCardInstances.First(c => c.Info.Title == "Shadow");
        var iceWall = gs.AllCardInstances.First(c => c.Info.Title == "Ice Wall");
        // Shadow gains credits and traces for a tag; Ice Wall's one subroutine ends the run.
        var request = new SelectSubroutinesRequest { Cards = { shadow.InstanceID, iceWall.InstanceID }, OptionsPerCard = { new List<int> { 0, 1 }, new List<int> { 0 } }, Minimum = 1, Maximum = 1 };

        var response = new CorpStrategy(mDb, gs).HACK_GetCardStrategyHints().GetBestSubroutineToResolve(gs, null, request);
        // Out of Shadow's two subroutines and Ice Wall's one, with exactly one to pick, Ice Wall's
        // subroutine 0 is chosen.
        Assert.Equal((iceWall.InstanceID, 0), (response.ChosenCards.Single(), response.ChosenIndices.Single()));
    }

    [Fact]
    public void TheBestHintedActionIsOneThatNoHintExcludes()
    {
        var session = NewMatch(1);
        var gs = session.GameState;
        var hints = new CorpStrategy(mDb, gs).HACK_GetCardStrategyHints();
        // Clicking for credit and drawing, both taken from the actions on offer.
        var actions = new List<AvailableActionModel> { Offered(session, PlayerActionType.ClickForCredit), Offered(session, PlayerActionType.ClickToDraw) };
        hints.AddHintFunction(CardStrategyHints.For.DefensiveAction, data => new List<HintResult> { new HintResult { AvailableActionModels = actions } });
        // Both actions are hinted as defensive, but the Exclude hint removes the first. The draw
        // is left as the best.
        hints.AddHintFunction(CardStrategyHints.For.Exclude, data => new List<HintResult> { new HintResult { AvailableActionModels = actions.Take(1).ToList() } });

        Assert.Same(actions[1], hints.GetBestAvailableActionModelOrNull(new AvailableActionsHintData(gs, actions), CardStrategyHints.For.DefensiveAction));
    }

    [Fact]
    public void CorpHintsChooseTheArchivedCardsToMove()
    {
        var gs = NewMatch(2, PlayerSide.Corporation, "Hostile Takeover", "Ice Wall").GameState;
        var hints = new CorpStrategy(mDb, gs).HACK_GetCardStrategyHints();
        var iceWall = new List<CardInstance> { gs.RnD.Deck.First(c => c.Info.Title == "Ice Wall") };
        // HQ already holds an agenda.
        Assert.Contains(gs.HQ.Hand, c => c.Info.Type == CardType.Agenda);

        // With Ice Wall the only candidate, both the single and the ranged choice move it to HQ.
        Assert.Same(iceWall[0], hints.GetBestCardToMoveFromArchivesToHQOrNull(gs, iceWall, gs.HQ));
        Assert.Equal(iceWall, hints.GetBestCardsToMoveFromArchivesToHQ(gs, iceWall, 0, 1, gs.HQ));
        // Only the agenda has a strong reason to go on top of R&D.
        var agenda = gs.RnD.Deck.First(c => c.Info.Type == CardType.Agenda);
        // Up to two cards may go to R&D, yet from Ice Wall and the agenda only the agenda is
        // chosen.
        Assert.Equal(new[] { agenda }, hints.GetBestCardsToMoveFromArchivesToRnD(gs, iceWall.Append(agenda).ToList(), 0, 2, true));
    }

    [Fact]
    public void RunnerHintsCountTheFreeMemoryOnce()
    {
        var gs = NewMatch(1).GameState;

        // The hints must report the game's free memory itself, not counted twice.
        Assert.Equal(gs.GetTotalFreeMemory(), new RunnerStrategy(mDb, gs).GetCardStrategyHints().GetAvailableMemory(gs));
    }
}
