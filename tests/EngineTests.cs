/*
 * Drives a GameSession directly through its request and response cycle. Helpers build small decks
 * around placeholder identities, find an action of a given type in the current
 * AvailableActionsRequest and submit it, run on a server, and end a side's turn. One test checks
 * the text that describes an install action. Another captures console output to see what a
 * knowledge event stream logs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;
using Xunit;

public class EngineTests
{
    private static CardInfo Card(PlayerSide side, CardType type, string title, int cost = 0)
    {
        return new CardInfo { Side = side, Type = type, Title = title, Cost = cost };
    }

    /// <summary>
    /// Identities, then for each side the given cards, padded with filler to the given size.
    /// </summary>
    private static GameSession NewSession(List<CardInfo> corpCards, List<CardInfo> runnerCards, int deckSize = 20, int seed = 1)
    {
        var corp = new List<CardInfo> { Card(PlayerSide.Corporation, CardType.Identity, "Corp") }.Concat(corpCards).ToList();
        var runner = new List<CardInfo> { Card(PlayerSide.Runner, CardType.Identity, "Runner") }.Concat(runnerCards).ToList();
        // Because the count includes the identity, padding stops at deckSize + 1 entries. For
        // example, deckSize 8 with eight given cards adds no filler.
        while (corp.Count <= deckSize)
            corp.Add(Card(PlayerSide.Corporation, CardType.Operation, "Op"));
        while (runner.Count <= deckSize)
            runner.Add(Card(PlayerSide.Runner, CardType.Event, "Event"));
        return new GameSession(corp, runner, seed);
    }

    internal static AvailableActionModel Offered(GameSession session, PlayerActionType type, Func<AvailableActionModel, bool> where = null)
    {
        // Fails if the current request is not an action request, and First throws if no offered
        // action matches.
        var request = Assert.IsType<AvailableActionsRequest>(session.GetCurrentRequest());
        return request.Actions.First(a => a.Type == type && (where == null || where(a)));
    }

    internal static void Take(GameSession session, PlayerActionType type, Func<AvailableActionModel, bool> where = null)
    {
        session.SubmitResponse(new AvailableActionsResponse { ChosenAction = Offered(session, type, where) });
    }

    private static void Run(GameSession session, Server server)
    {
        Take(session, PlayerActionType.Run, a => a.ServerId == server.InstanceID);
        Take(session, PlayerActionType.PassPriority);
    }

    private static void EndTurn(GameSession session, PlayerSide side)
    {
        // Keeps answering while this side decides. Discard requests get their first MinToChoose
        // options, and every other request is answered with ClickForCredit, which must then be
        // offered.
        while (session.GetCurrentRequest().DecidingPlayer == side)
        {
            if (session.GetCurrentRequest() is ChooseCardsRequest discard)
                session.SubmitResponse(new ChooseCardsResponse { ChosenCards = discard.OptionIds.Take(discard.MinToChoose).ToList() });
            else
                Take(session, PlayerActionType.ClickForCredit);
        }
    }

    [Fact]
    public void AnInstallIntoARemoteNamesItsCardAndServer()
    {
        var ice = Card(PlayerSide.Corporation, CardType.ICE, "Wall");
        var agenda = Card(PlayerSide.Corporation, CardType.Agenda, "Plan");
        // Eight corp cards with deckSize 8, so the corp deck holds no filler.
        var session = NewSession(new List<CardInfo> { ice, agenda, ice, agenda, ice, agenda, ice, agenda }, new List<CardInfo>(), deckSize: 8);
        var gs = session.GameState;

        // Installs an ICE with ServerId -1. Afterwards an agenda install with a different ServerId
        // is offered, and its text names the server "Server 1".
        Take(session, PlayerActionType.InstallCorp, a => gs.GetInstanceFromId(a.Card1Id).IsIce && a.ServerId == -1);
        var install = Offered(session, PlayerActionType.InstallCorp, a => gs.GetInstanceFromId(a.Card1Id).Info.Type == CardType.Agenda && a.ServerId != -1);
        Assert.Equal("InstallCorp Plan on Server 1", install.GetAvailableActionString(gs));
    }

    [Fact]
    public void KnowledgeStreamLogsTheEventsTheSessionRaises()
    {
        var session = NewSession(new List<CardInfo>(), new List<CardInfo>());
        session.AIKnowledgeEventStream = new TestAiKnowledgeEventStream();
        var output = new StringWriter();
        var console = Console.Out;
        // Standard output is swapped for a StringWriter. The finally block puts the console back
        // even when an action throws.
        Console.SetOut(output);
        try
        {
            Take(session, PlayerActionType.ClickToDraw);
            EndTurn(session, PlayerSide.Corporation);
            Run(session, session.GameState.HQ);
            Take(session, PlayerActionType.ReturnAccessedCard);
        }
        finally
        {
            Console.SetOut(console);
        }

        var lines = output.ToString().Split(Environment.NewLine);
        // Only each line's start and end are matched, so the bracketed part in the middle is left
        // unchecked.
        Assert.Contains(lines, l => l.StartsWith("CardMoved Op [") && l.EndsWith(" RnD HQ 0 R&D 6 HQ"));
        Assert.Contains(lines, l => l.StartsWith("CardSeen Op [") && l.Contains(" HQ HQ "));
        Assert.Contains(lines, l => l.StartsWith("AccessEnded Op ["));
        Assert.Contains(lines, l => l.StartsWith("CardHidden Op ["));
        Assert.Contains(lines, l => l.StartsWith("BreachEnded Op ["));
    }
}
