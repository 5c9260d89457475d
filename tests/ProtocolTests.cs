/*
 * Tests that protocol requests accept only valid responses through IsSatisfiedBy, and that the
 * protocol's model types compare and copy as expected. Each test builds a request or model by hand
 * and checks a response or copy against it. The second argument to IsSatisfiedBy is passed as null
 * throughout.
 */
using System.Collections.Generic;
using Netrunner.Protocol;
using Xunit;

public class ProtocolTests
{
    /// <summary>
    /// Wraps the given sources in a response. The list is a fresh copy of the params array.
    /// </summary>
    private static SelectCreditSourcesResponse Pay(params CreditSource[] sources)
    {
        return new SelectCreditSourcesResponse { ChosenSources = new List<CreditSource>(sources) };
    }

    [Fact]
    public void SelectCreditSourcesRequestAcceptsOnlyTheExactTotalWithinEachSourcesLimit()
    {
        // The request asks for exactly 4 credits, with at most 3 from the pool and at most 2 from
        // card 7.
        var request = new SelectCreditSourcesRequest
        {
            AmountToPay = 4,
            LegalSources = new List<CreditSource>
            {
                new CreditSource { Type = CreditSourceType.Pool, Amount = 3 },
                new CreditSource { Type = CreditSourceType.Card, CardId = 7, Amount = 2 }
            }
        };

        // 2 from the pool plus 2 from card 7 makes 4, and each amount is within its source's
        // limit, so this is accepted.
        Assert.True(request.IsSatisfiedBy(Pay(new CreditSource { Type = CreditSourceType.Pool, Amount = 2 }, new CreditSource { Type = CreditSourceType.Card, CardId = 7, Amount = 2 }), null));
        // 3 from the pool is within its limit, but it only makes 3 of the 4 needed.
        Assert.False(request.IsSatisfiedBy(Pay(new CreditSource { Type = CreditSourceType.Pool, Amount = 3 }), null));
        // 4 from the pool makes the right total but goes over the pool's limit of 3.
        Assert.False(request.IsSatisfiedBy(Pay(new CreditSource { Type = CreditSourceType.Pool, Amount = 4 }), null));
        // The total is right, but card 8 is not one of the legal sources.
        Assert.False(request.IsSatisfiedBy(Pay(new CreditSource { Type = CreditSourceType.Pool, Amount = 2 }, new CreditSource { Type = CreditSourceType.Card, CardId = 8, Amount = 2 }), null));
        // 6 + (-2) makes exactly 4, so this rejection must come from the amounts themselves: 6 is
        // over the pool's 3, and the card's amount is negative.
        Assert.False(request.IsSatisfiedBy(Pay(new CreditSource { Type = CreditSourceType.Pool, Amount = 6 }, new CreditSource { Type = CreditSourceType.Card, CardId = 7, Amount = -2 }), null));
        // Card 7 listed twice gives 4 in all, and each entry alone fits its limit of 2. It is
        // still rejected.
        Assert.False(request.IsSatisfiedBy(Pay(new CreditSource { Type = CreditSourceType.Card, CardId = 7, Amount = 2 }, new CreditSource { Type = CreditSourceType.Card, CardId = 7, Amount = 2 }), null));
        // A response of a different type is refused, not treated as an error.
        Assert.False(request.IsSatisfiedBy(new ChooseCardsResponse(), null));
    }

    [Fact]
    public void SelectSubroutinesResponseFromRequestAndSubListNamesTheRequestsCardForEachIndex()
    {
        // Card 42 has subroutines 0 to 2 and Maximum is 3. Because all three indices are in
        // MaxBreakSet, at most 2 of them may be picked.
        var request = new SelectSubroutinesRequest { Cards = new List<int> { 42 }, OptionsPerCard = new List<List<int>> { new List<int> { 0, 1, 2 } }, Maximum = 3, MaxBreakSet = new List<int> { 0, 1, 2 }, MaxBreaksFromSet = 2 };

        // The factory pairs each index with the request's card, so two indices give card 42 twice.
        var response = SelectSubroutinesResponse.FromRequestAndSubList(request, new List<int> { 0, 2 });

        Assert.Equal(new List<int> { 42, 42 }, response.ChosenCards);
        Assert.Equal(new List<int> { 0, 2 }, response.ChosenIndices);
        Assert.True(request.IsSatisfiedBy(response, null));
        // Three indices fit Maximum 3, but all of them are in MaxBreakSet, and that is more than
        // MaxBreaksFromSet of 2.
        Assert.False(request.IsSatisfiedBy(SelectSubroutinesResponse.FromRequestAndSubList(request, new List<int> { 0, 1, 2 }), null));
        // Index 3 is not among card 42's options.
        Assert.False(request.IsSatisfiedBy(SelectSubroutinesResponse.FromRequestAndSubList(request, new List<int> { 3 }), null));
    }

    [Fact]
    public void ChooseCardsRequestChecksCountOptionsDuplicatesAndConstraintSums()
    {
        // The request takes 1 or 2 of cards 5, 6 and 7. The weights 1, 2 and 3 belong to those
        // options in order, and the sum of the chosen weights must lie between 2 and 4.
        var request = new ChooseCardsRequest
        {
            OptionIds = new List<int> { 5, 6, 7 },
            MinToChoose = 1,
            MaxToChoose = 2,
            Constraints = new List<ChooseCardsConstraint> { new ChooseCardsConstraint { Weights = new List<int> { 1, 2, 3 }, MinimumSum = 2, MaximumSum = 4 } }
        };

        // Cards 5 and 7 weigh 1 + 3 = 4, which is right on the upper bound.
        Assert.True(request.IsSatisfiedBy(new ChooseCardsResponse { ChosenCards = new List<int> { 5, 7 } }, null));
        // The count of 1 is allowed, but card 5's weight of 1 is below the minimum of 2.
        Assert.False(request.IsSatisfiedBy(new ChooseCardsResponse { ChosenCards = new List<int> { 5 } }, null));
        // Cards 6 and 7 weigh 2 + 3 = 5, which is over the maximum of 4.
        Assert.False(request.IsSatisfiedBy(new ChooseCardsResponse { ChosenCards = new List<int> { 6, 7 } }, null));
        // A count of 2 and a weight of 4 both fit, so the repeated card is what causes the
        // rejection.
        Assert.False(request.IsSatisfiedBy(new ChooseCardsResponse { ChosenCards = new List<int> { 6, 6 } }, null));
        // Card 8 is not one of the options.
        Assert.False(request.IsSatisfiedBy(new ChooseCardsResponse { ChosenCards = new List<int> { 8 } }, null));
    }

    [Fact]
    public void AvailableActionModelEqualityAndHashIgnoreSuggested()
    {
        // a and b differ only in Suggested, while c differs in ServerId.
        var a = new AvailableActionModel { Type = PlayerActionType.Run, ServerId = 3, Suggested = true };
        var b = new AvailableActionModel { Type = PlayerActionType.Run, ServerId = 3, Suggested = false };
        var c = new AvailableActionModel { Type = PlayerActionType.Run, ServerId = 4 };

        // The == operator compares values, not references.
        Assert.True(a == b);
        Assert.Equal(a.GetHashCode(), b.GetHashCode());
        Assert.True(a != c);
        // Equals(null) returns false rather than throwing.
        Assert.False(a.Equals(null));
        // The list lookup goes through Equals, so b is found by way of a.
        Assert.Contains(b, new List<AvailableActionModel> { a });
    }

    [Fact]
    public void CardInstanceModelAreEqualComparesStateButNotTitleAndSubtypesInOrder()
    {
        // Each call builds a new card with the same state, so cards differ only where the caller
        // passes a different title or subtype order.
        CardInstanceModel Model(string title, params Subtype[] subtypes) => new CardInstanceModel
        {
            InstanceId = 1, Title = title, Subtypes = new List<Subtype>(subtypes), Subroutines = new List<string> { "End the run." },
            Abilities = new List<AbilityModel> { new AbilityModel { AbilityId = 2, Text = "a" } }
        };

        var a = Model("Ice Wall", Subtype.Barrier, Subtype.AP);
        // The titles differ, but the cards still count as equal.
        Assert.True(CardInstanceModel.AreEqual(a, Model("Other", Subtype.Barrier, Subtype.AP)));
        // The same subtypes in reverse order make the cards unequal, so subtype order matters.
        Assert.False(CardInstanceModel.AreEqual(a, Model("Ice Wall", Subtype.AP, Subtype.Barrier)));
        var rezzed = Model("Ice Wall", Subtype.Barrier, Subtype.AP);
        rezzed.CardState = CardState.Rezzed;
        Assert.False(CardInstanceModel.AreEqual(a, rezzed));
        var otherAbility = Model("Ice Wall", Subtype.Barrier, Subtype.AP);
        // Only the nested ability's id changes, so abilities are compared by content.
        otherAbility.Abilities[0].AbilityId = 3;
        Assert.False(CardInstanceModel.AreEqual(a, otherAbility));
    }

    [Fact]
    public void GameStateModelShallowCopySharesCollectionsAndCopiesValues()
    {
        // CorpCredits is a value field and Grip is a list, so the two show the two sides of a
        // shallow copy.
        var model = new GameStateModel { CorpCredits = 5, Grip = new List<int> { 1 } };

        var copy = model.GetShallowCopy();
        copy.CorpCredits = 9;

        // Changing the copy's credits leaves the original at 5, while both objects keep the same
        // Grip list.
        Assert.NotSame(model, copy);
        Assert.Equal(5, model.CorpCredits);
        Assert.Same(model.Grip, copy.Grip);
    }
}
