using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;
using Xunit;

public class EngineCostTests
{
    [Fact]
    public void ActionCostsFollowTheIceTaxAndTheActionsOverrides()
    {
        var corp = new List<CardInfo> { new CardInfo { Side = PlayerSide.Corporation, Type = CardType.Identity, Title = "Corp" } };
        var runner = new List<CardInfo> { new CardInfo { Side = PlayerSide.Runner, Type = CardType.Identity, Title = "Runner" } };
        corp.AddRange(Enumerable.Range(0, 20).Select(i => new CardInfo { Side = PlayerSide.Corporation, Type = CardType.ICE, Title = "Wall", Cost = 4 }));
        runner.AddRange(Enumerable.Range(0, 20).Select(i => new CardInfo { Side = PlayerSide.Runner, Type = CardType.Event, Title = "Event" }));
        var session = new GameSession(corp, runner, 1);
        var gs = session.GameState;
        for (int i = 0; i < 2; i++)
        {
            var install = ((AvailableActionsRequest)session.GetCurrentRequest()).Actions.First(a => a.Type == PlayerActionType.InstallCorp && a.ServerId == gs.HQ.InstanceID);
            session.SubmitResponse(new AvailableActionsResponse { ChosenAction = install });
        }

        var third = new AvailableAction { Type = PlayerActionType.InstallCorp, Card1 = gs.HQ.Hand[0], Server = gs.HQ };
        Assert.Equal((1, 2), (gs.GetActionCost(third).Clicks, gs.GetActionCost(third).Credits));
        third.IgnoreInstallCosts = true;
        Assert.Equal(0, gs.GetActionCost(third).Credits);

        var rez = new AvailableAction { Type = PlayerActionType.Rez, Card1 = gs.HQ.Ice[0], IgnoreInstallCosts = true };
        Assert.Equal(4, gs.GetActionCost(rez).Credits);
        rez.CreditCostModifier = -10;
        Assert.Equal(0, gs.GetActionCost(rez).Credits);
        rez.CreditCostModifier = 0;

        Assert.Single(LegalActions.ProcessProposedAction(PlayerSide.Corporation, rez, gs));
        gs.CorpCredits = 3;
        Assert.Empty(LegalActions.ProcessProposedAction(PlayerSide.Corporation, rez, gs));
    }
}
