/*
 * Builds the AI's strategy hints for one card. Each fluent method registers one or more closures
 * with the shared CardStrategyHints registry under a For purpose key, then returns the same
 * builder so calls can chain. When a closure is later invoked with a hint-data object, it checks
 * whether the data concerns this card by comparing a card title with the stored name, and returns
 * an empty list when it does not. Matching data produces HintResult entries carrying booleans,
 * numbers, chosen cards, servers, or action models with primary, secondary and tertiary scores. A
 * data type the closure does not handle raises NotImplementedException, so each purpose must be
 * queried with the data shape its registration expects.
 */
using Netrunner.Engine;
using Netrunner.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Netrunner.Ai
{
    // This class provides a fluent DSL for card creators to provide strategy hints in a card file
    public class CardStrategyHint
    {
        /// <summary>
        /// Title that every registered closure compares, by exact string equality, against a card's
        /// Info.Title to decide whether hint data concerns this card.
        /// </summary>
        private readonly string mCardName;
        /// <summary>
        /// Registry that receives every closure this builder creates; it also supplies the card
        /// database and shared helpers such as the wasteful-install check.
        /// </summary>
        private readonly CardStrategyHints mCardStrategyHints;
        /// <summary>
        /// Side the card belongs to, read from the card database at construction; only
        /// OnlyInstallIf reads it, to pick the Corp or Runner install action type.
        /// </summary>
        private readonly PlayerSide mPlayerSide;

        /// <summary>
        /// Validates the name against the card database before any hint can be added, so a misspelt
        /// title fails here instead of producing closures that never match.
        /// </summary>
        public CardStrategyHint(CardStrategyHints cardStrategyHints, string cardName)
        {
            mCardStrategyHints = cardStrategyHints;
            mCardName = cardName;

            var cardInfo = cardStrategyHints.GetCardDatabase().GetCardInfoFromName(cardName);
            if (cardInfo == null)
            {
                // A null lookup means no card with this exact title exists, so construction stops
                // and the caller receives no builder to register hints with.
                throw new NotImplementedException($"No card has been implemented with name: \"{cardName}\"");
            }
            mPlayerSide = cardInfo.Side;
        }

        #region Strength
        /// <summary>
        /// Marks the card as able to raise its strength. For matching card-specific data the
        /// closure answers true; for any other card it returns an empty list rather than false, so
        /// callers see no answer instead of a negative one.
        /// </summary>
        public CardStrategyHint CanGainStrength()
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.CanGainStrength, (data) =>
            {
                var results = new List<HintResult>();
                // The pattern match both tests the type and binds the typed variable; any other
                // data type falls through to the throw below.
                if (data is CardSpecificHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { BooleanValue = true });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.CanGainStrength?");
                // An empty list here means the hint has nothing to say about the queried card.
                return results;
            });
            // Returning the builder itself is what lets card files chain several hint methods in
            // one expression.
            return this;
        }
        #endregion

        #region Corp
        /// <summary>
        /// Registers the advancement cap as a function of the card data, so the limit is computed
        /// each time the hint is queried rather than once when the card file is built.
        /// </summary>
        public CardStrategyHint LimitAdvancementTo(Func<CardSpecificHintData, int> valueFunc)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.AdvancementLimit, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        // The value function runs once per matching query and its result is
                        // returned unchanged as IntValue.
                        results.Add(new HintResult { IntValue = valueFunc(cardHintData) });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.AdvancementLimit?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Registers a fixed hand-size increase; the captured value is returned as IntValue for
        /// every query about this card.
        /// </summary>
        public CardStrategyHint IncreasesMaxHandSize(int value)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.MaxHandSize, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { IntValue = value });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.MaxHandSize?");
                return results;
            });
            return this;
        }
        #endregion

        #region Runner
        /// <summary>
        /// Same fixed-value pattern as the hand-size hint, reported under the RemoveTags purpose.
        /// </summary>
        public CardStrategyHint RemovesTags(int value)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.RemoveTags, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { IntValue = value });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.RemoveTags?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Fixed memory-unit amount, reported under the MemoryUnits purpose for matching card data.
        /// </summary>
        public CardStrategyHint ProvidesMemoryUnits(int value)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.MemoryUnits, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { IntValue = value });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.MemoryUnits?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Registers two closures from one value function. DefensiveAction ranks this card's
        /// install and rez actions, and DefensiveValue reports the raw defensive value for a given
        /// card and server.
        /// </summary>
        public CardStrategyHint ProvidesDefence(Func<CardSpecificServerHintData, double> valueFunc)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.DefensiveAction, (data) =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsHintData availableActionHintData)
                {
                    // Only actions whose Card1Id resolves to a card with this title are kept;
                    // through the null-conditional, an action with no resolvable card simply fails
                    // the title test.
                    var cardActions = availableActionHintData.AvailableActionModels.Where(option =>
                        availableActionHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title == mCardName).ToList();

                    foreach (var option in cardActions)
                    {
                        // Each action is evaluated against the server named in that action, so the
                        // same card can score differently from one server to another.
                        var cardHintData = new CardSpecificServerHintData(availableActionHintData.GameState, availableActionHintData.GameState.GetInstanceFromId(option.Card1Id), availableActionHintData.GameState.GetServerByID(option.ServerId));
                        double value = valueFunc(cardHintData);
                        // A value of zero or less drops the action entirely. The value itself
                        // never reaches the result; only whether it is positive matters.
                        if (value > 0)
                        {
                            // Install outranks rez. A positive value on an InstallCorp action
                            // gives PrimaryScore 2, on a Rez action 1; on any other type the score
                            // stays 0 and nothing is added.
                            int score = 0;
                            if (option.Type == PlayerActionType.InstallCorp)
                            {
                                score = 2;
                            }
                            else if (option.Type == PlayerActionType.Rez)
                            {
                                score = 1;
                            }
                            if (score > 0)
                            {
                                results.Add(new HintResult { AvailableActionModels = new List<AvailableActionModel> { option }, PrimaryScore = score, SecondaryScore = 0 });
                            }
                        }
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.DefensiveAction?");
                return results;
            });

            // This second closure uses the same valueFunc as the one above, so the value that
            // ranks actions and the value reported here come from one function.
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.DefensiveValue, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificServerHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { DoubleValue = valueFunc(cardHintData) });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.DefensiveValue?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Fixed ability-use value, reported as DoubleValue for matching card-and-server data.
        /// </summary>
        public CardStrategyHint ProvidesAbilityUseValue(double value)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.AbilityUseValue, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificServerHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { DoubleValue = value });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.AbilityUseValue?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Reports which cards this card can fetch, computed by the function at query time,
        /// together with a fixed count stored as IntValue.
        /// </summary>
        public CardStrategyHint ProvidesCardsOnDemand(Func<CardSpecificHintData, List<CardInstance>> cardsProvidedFunc, int number)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.CardsOnDemand, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        // The list returned by the function is stored as is; no check is made that
                        // its length agrees with number.
                        results.Add(new HintResult { CardInstances = cardsProvidedFunc(cardHintData), IntValue = number });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.AdvancementLimit?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Registers a probability for reaching HQ through Archives. The range is checked each time
        /// the hint is queried, not at registration.
        /// </summary>
        public CardStrategyHint ProvidesChanceBackdoorIntoHQFromArchives(Func<CardSpecificHintData, double> chanceFunc)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.BackdoorIntoHQFromArchives, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        var chance = chanceFunc(cardHintData);
                        // The bounds are inclusive: 0 and 1 pass, while 1.2 or -0.1 throws,
                        // aborting the whole query instead of being clamped.
                        if (chance < 0)
                        {
                            throw new Exception("Chance must not be less than zero");
                        }
                        if (chance > 1)
                        {
                            throw new Exception("Chance must not be greater than one");
                        }
                        results.Add(new HintResult { DoubleValue = chance });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.BackdoorFromHQIntoArchives?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Registers, under the given purpose, which of this card's available actions should
        /// replace the currently ranked actions whenever the predicate returns true for that
        /// option.
        /// </summary>
        public CardStrategyHint IsBetterActionForPurposeIf(
            CardStrategyHints.For forPurpose,
            Func<ActionReplacementHintData, bool> valueFunc)
        {
            mCardStrategyHints.AddHintFunction(forPurpose, (data) =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsRankedActionsHintData availableActionsRankedActionsHintData)
                {
                    // Both checks run before filtering by title, so a query with missing or empty
                    // ranked actions throws even when this card has no actions on offer.
                    if (availableActionsRankedActionsHintData.RankedActionTuples == null)
                    {
                        throw new Exception("Can't be null");
                    }
                    // FirstOrDefault returns null both for an empty list and for a null first
                    // entry, so either case throws.
                    if (availableActionsRankedActionsHintData.RankedActions.FirstOrDefault() == null)
                    {
                        throw new Exception("IsBetterActionForPurposeIf was called with no response to replace?");
                    }
                    // Candidates are this card's actions of any type, selected by the title of the
                    // card each action names.
                    var cardActions = availableActionsRankedActionsHintData.AvailableActionModels.Where(option =>
                        availableActionsRankedActionsHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title == mCardName).ToList();

                    foreach (var option in cardActions)
                    {
                        // Every candidate sees the full ranked tuples, so the predicate can
                        // compare this option against what it would replace.
                        var cardHintData = new ActionReplacementHintData(availableActionsRankedActionsHintData.GameState, option, availableActionsRankedActionsHintData.RankedActionTuples);
                        if (valueFunc(cardHintData))
                        {
                            // Scores are left at zero; the presence of a result alone marks the
                            // option as the better choice.
                            results.Add(new HintResult { AvailableActionModels = new List<AvailableActionModel> { option }, PrimaryScore = 0, SecondaryScore = 0 });
                        }
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.IsBetterActionForPurposeIf?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Shortcut for the ActionInsteadOfInstall purpose.
        /// </summary>
        public CardStrategyHint IsBetterActionThanInstallIf(Func<ActionReplacementHintData, bool> valueFunc)
        {
            return IsBetterActionForPurposeIf(CardStrategyHints.For.ActionInsteadOfInstall, valueFunc);
        }

        /// <summary>
        /// Shortcut for the ActionInsteadOfPlay purpose.
        /// </summary>
        public CardStrategyHint IsBetterActionThanPlayIf(Func<ActionReplacementHintData, bool> valueFunc)
        {
            return IsBetterActionForPurposeIf(CardStrategyHints.For.ActionInsteadOfPlay, valueFunc);
        }

        /// <summary>
        /// Shortcut for the ActionInsteadOfRun purpose.
        /// </summary>
        public CardStrategyHint IsBetterActionThanRunIf(Func<ActionReplacementHintData, bool> valueFunc)
        {
            return IsBetterActionForPurposeIf(CardStrategyHints.For.ActionInsteadOfRun, valueFunc);
        }

        /// <summary>
        /// Shared engine for the run-related hints. It registers one closure under the given
        /// purpose that ranks this card's actions by the value function and by the timing at which
        /// the card helps, and that also answers direct value queries for installed cards.
        /// </summary>
        public CardStrategyHint ProvidesAdditionalRunActionAndValue(CardStrategyHints.For forPurpose, Func<CardSpecificAvailableActionsServerHintData, double> valueFunc, CardStrategyHints.Timing timing)
        {
            mCardStrategyHints.AddHintFunction(forPurpose, (data) =>
            {
                var results = new List<HintResult>();
                // The two data types are tested in this order, so data matching both takes the
                // action-ranking branch.
                if (data is AvailableActionsServerHintData availableActionServerHintData)
                {
                    var cardActions = availableActionServerHintData.AvailableActionModels.Where(option =>
                        availableActionServerHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title == mCardName).ToList();

                    // This card's install actions, Corp or Runner, are gathered once so the
                    // wasteful-install check can compare each option against all of them.
                    var allCardInstallActions = cardActions.Where(aam =>
                            aam.Type == PlayerActionType.InstallCorp
                            || aam.Type == PlayerActionType.InstallRunner).ToList();

                    foreach (var option in cardActions)
                    {
                        // The hint data carries every available action and the run's target
                        // server, not just this option, so the value function can weigh the wider
                        // choice.
                        var cardHintData = new CardSpecificAvailableActionsServerHintData(availableActionServerHintData.GameState,
                            availableActionServerHintData.AvailableActionModels,
                            data.GameState.GetInstanceFromId(option.Card1Id),
                            availableActionServerHintData.Server);
                        double value = valueFunc(cardHintData);
                        // Non-positive values skip the option before any timing check, so an
                        // unsupported pairing of type and timing only throws when the value is
                        // positive.
                        if (value > 0)
                        {
                            int baseScore = 0;
                            // A Runner install is ranked only when the card helps once installed
                            // or through a click ability.
                            if (option.Type == PlayerActionType.InstallRunner
                                && (timing == CardStrategyHints.Timing.Installed
                                    || timing == CardStrategyHints.Timing.ClickAbility))
                            {
                                // An install that fails the registry's wasteful-install check is
                                // skipped outright, leaving no result for that option.
                                if (!mCardStrategyHints.IsBasicWastefulInstallCheckPassed(data.GameState, data.GameState.GetInstanceFromId(option.Card1Id), allCardInstallActions, option))
                                {
                                    continue;
                                }
                                // Base scores rank install at 4, click activation at 3 and play at
                                // 2.
                                baseScore = 4;
                            }
                            else if (option.Type == PlayerActionType.Activate
                                && timing == CardStrategyHints.Timing.ClickAbility)
                            {
                                baseScore = 3;
                            }
                            else if (option.Type == PlayerActionType.Activate
                                && timing == CardStrategyHints.Timing.Installed)
                            {
                                // With Installed timing, an Activate action gets no result from
                                // this branch, although the installed-card branch below still
                                // reports the card's value for card-specific queries.
                                baseScore = 0;
                            }
                            else if (option.Type == PlayerActionType.PlayEventOrOp
                                && timing == CardStrategyHints.Timing.PlayEventOrOp)
                            {
                                baseScore = 2;
                            }
                            else
                            {
                                // Any other pairing throws with the card, type and timing in the
                                // message; examples are an InstallCorp action, or a Runner install
                                // with PlayEventOrOp timing.
                                throw new NotImplementedException("Unknown ProvidesAdditionalRunActionAndValue combination for " + data.GameState.GetInstanceFromId(option.Card1Id).Info.Title + " (PlayerActionType." + option.Type + " + Timing." + timing + ")");
                            }
                            if (baseScore > 0)
                            {
                                // The value is the primary score and the base score is secondary.
                                // Two options both valued 2.5, one an install and one a click
                                // activation, are separated by 4 against 3.
                                results.Add(new HintResult { AvailableActionModels = new List<AvailableActionModel> { option }, DoubleValue = value, PrimaryScore = value, SecondaryScore = baseScore });
                            }
                        }
                    }
                }
                else if (data is CardSpecificAvailableActionsServerHintData cardData)
                {
                    // Direct value queries are answered only for Installed timing; for any other
                    // timing this branch returns an empty list.
                    if (timing == CardStrategyHints.Timing.Installed)
                    {
                        if (cardData.ThisCard.Info.Title == mCardName)
                        {
                            results.Add(new HintResult { DoubleValue = valueFunc(cardData) });
                        }
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.{forPurpose}?");
                return results;
            });
            return this;
        }
        /// <summary>
        /// Shortcut for the RunAssistance purpose.
        /// </summary>
        public CardStrategyHint ProvidesRunAssistance(Func<CardSpecificAvailableActionsServerHintData, double> valueFunc, CardStrategyHints.Timing timing)
        {
            return ProvidesAdditionalRunActionAndValue(CardStrategyHints.For.RunAssistance, valueFunc, timing);
        }

        /// <summary>
        /// Shortcut for the AdditionalRunPotential purpose.
        /// </summary>
        public CardStrategyHint ProvidesAdditionalRunPotential(Func<CardSpecificAvailableActionsServerHintData, double> valueFunc, CardStrategyHints.Timing timing)
        {
            return ProvidesAdditionalRunActionAndValue(CardStrategyHints.For.AdditionalRunPotential, valueFunc, timing);
        }

        /// <summary>
        /// Shortcut for the AdditionalRunAccess purpose.
        /// </summary>
        public CardStrategyHint ProvidesAdditionalRunAccess(Func<CardSpecificAvailableActionsServerHintData, double> valueFunc, CardStrategyHints.Timing timing)
        {
            return ProvidesAdditionalRunActionAndValue(CardStrategyHints.For.AdditionalRunAccess, valueFunc, timing);
        }

        /// <summary>
        /// Fixed-amount overload. It wraps the amount in a function so the main overload below does
        /// all the work.
        /// </summary>
        public CardStrategyHint ProvidesCreditEconomy(
           int amount,
           CardStrategyHints.Timing timing,
           CardStrategyHints.Uses usages = CardStrategyHints.Uses.One,
           int initialHostedCredits = 0,
           CardStrategyHints.Drawback drawback = CardStrategyHints.Drawback.None)
        {
            return ProvidesCreditEconomy(cardData => amount, timing, usages, initialHostedCredits, drawback);
        }

        /// <summary>
        /// Fixed-amount overload that takes a drawback but keeps single use and no hosted credits.
        /// </summary>
        public CardStrategyHint ProvidesCreditEconomy(
            int amount,
            CardStrategyHints.Timing timing,
            CardStrategyHints.Drawback drawback)
        {
            return ProvidesCreditEconomy(cardData => amount, timing, CardStrategyHints.Uses.One, 0, drawback);
        }

        /// <summary>
        /// Registers three closures: CreditEconomyAction ranks this card's actions by how well they
        /// gain credits, CreditEconomyValue reports the yield for a card, and InitialHostedCredits
        /// reports the given starting hosted amount.
        /// </summary>
        public CardStrategyHint ProvidesCreditEconomy(Func<CardSpecificHintData, int> valueFunc, CardStrategyHints.Timing timing, CardStrategyHints.Uses usages = CardStrategyHints.Uses.One, int initialHostedCredits = 0, CardStrategyHints.Drawback drawback = CardStrategyHints.Drawback.None)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.CreditEconomyAction, (data) =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsHintData availableActionHintData)
                {
                    // Actions are matched to this card by the title of the card each action names,
                    // whatever the action type.
                    var cardActions = availableActionHintData.AvailableActionModels.Where(option =>
                        availableActionHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title == mCardName).ToList();

                    foreach (var option in cardActions)
                    {
                        // Card data is built from the instance named by the action, so the yield
                        // function sees the specific copy involved.
                        var cardHintData = new CardSpecificHintData(availableActionHintData.GameState, data.GameState.GetInstanceFromId(option.Card1Id));
                        // A baseScore still at 0 after the branches below means the option is
                        // dropped.
                        var baseScore = 0;
                        // Net credits is the card's yield minus the cost of the action itself, which
                        // is priced only for an action that gives a result below. For example, a
                        // yield of 5 with an action costing 1 gives 4. Install costs are subtracted
                        // further below.
                        var credits = valueFunc(cardHintData);
                        // Click abilities, rez-time gains and played events or operations all get
                        // base score 3 when their timing matches.
                        if (option.Type == PlayerActionType.Activate
                            && timing == CardStrategyHints.Timing.ClickAbility)
                        {
                            baseScore = 3;
                        }
                        else if (option.Type == PlayerActionType.Rez
                            && timing == CardStrategyHints.Timing.Rez)
                        {
                            baseScore = 3;
                        }
                        else if (option.Type == PlayerActionType.Rez
                            && timing == CardStrategyHints.Timing.InstallCorpPreAction)
                        {
                            // A rez timed as a pre-action counts only in the Corp's pre-turn
                            // window; at any other time baseScore stays 0 and the action is
                            // dropped.
                            if (data.GameState.TurnState == TurnState.CorpPreTurnBeginsWindow)
                            {
                                baseScore = 3;
                            }
                        }
                        else if (option.Type == PlayerActionType.Rez
                            && timing == CardStrategyHints.Timing.ClickAbility)
                        {
                            // A rez for a click-ability card counts only while the Corp still has
                            // a click left to use it.
                            if (data.GameState.GetRemainingClicks(PlayerSide.Corporation) > 0)
                            {
                                baseScore = 3;
                            }
                        }
                        else if (option.Type == PlayerActionType.PlayEventOrOp
                            && timing == CardStrategyHints.Timing.PlayEventOrOp)
                        {
                            baseScore = 3;
                        }
                        else if (option.Type == PlayerActionType.InstallRunner)
                        {
                            // Runner installs charge the install cost against the yield, so a card
                            // yielding 6 and costing 2 keeps 4 net credits before action costs.
                            var installCost = data.GameState.GetInstallRunnerCardCost(data.GameState.GetInstanceFromId(option.Card1Id)).Credits;
                            credits -= installCost;
                            // With at least two Runner clicks left, a click-ability card can be
                            // installed and still used this turn: hosted-credit cards then score 3
                            // and others 2. In every other case the score is 1.
                            if (timing == CardStrategyHints.Timing.ClickAbility
                                && data.GameState.GetRemainingClicks(PlayerSide.Runner) > 1)
                            {
                                if (usages == CardStrategyHints.Uses.HostedCredits)
                                {
                                    baseScore = 3;
                                }
                                else
                                {
                                    baseScore = 2;
                                }
                            }
                            else
                            {
                                baseScore = 1;
                            }
                        }
                        else if (option.Type == PlayerActionType.InstallCorp)
                        {
                            // Corp installs subtract the card's rez cost from the yield.
                            var installCost = data.GameState.GetRezCost(data.GameState.GetInstanceFromId(option.Card1Id)).Credits;
                            credits -= installCost;
                            // If the Corp's base credit pool cannot cover the rez cost, baseScore
                            // stays 0 and the install is not suggested; otherwise scoring follows
                            // the Runner install pattern, using Corp clicks.
                            if (data.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) >= installCost)
                            {
                                if (timing == CardStrategyHints.Timing.ClickAbility
                                    && data.GameState.GetRemainingClicks(PlayerSide.Corporation) > 1)
                                {
                                    if (usages == CardStrategyHints.Uses.HostedCredits)
                                    {
                                        baseScore = 3;
                                    }
                                    else
                                    {
                                        baseScore = 2;
                                    }
                                }
                                else
                                {
                                    baseScore = 1;
                                }
                            }
                        }
                        var tertiaryScore = 0;
                        // Any drawback other than None sets TertiaryScore to -1; which drawback it
                        // is makes no difference here.
                        if (drawback != CardStrategyHints.Drawback.None)
                        {
                            tertiaryScore = -1;
                        }
                        if (baseScore > 0)
                        {
                            // SecondaryScore is net credits: yield, less any install or rez cost,
                            // less the action's own credit cost from GetActionCosts. A Corp
                            // install yielding 5 with rez cost 2 and action cost 0 gives 3.
                            results.Add(new HintResult { AvailableActionModels = new List<AvailableActionModel> { option }, PrimaryScore = baseScore, SecondaryScore = credits - CardStrategyHints.GetActionCosts(data.GameState, option).Credits, TertiaryScore = tertiaryScore });
                        }
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.CreditEconomyAction?");
                return results;
            });
            // Raw yield for a card, independent of any action or timing and not reduced by any
            // cost.
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.CreditEconomyValue, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { IntValue = valueFunc(cardHintData) });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.CreditEconomyValue?");
                return results;
            });
            // Reports the initialHostedCredits argument captured at registration, 0 by default.
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.InitialHostedCredits, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { IntValue = initialHostedCredits });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.InitialHostedCredits?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Registers one CardEconomy closure that, given action data, ranks this card's actions by
        /// cards gained and, given card-specific data, reports the raw card count.
        /// </summary>
        public CardStrategyHint ProvidesCardEconomy(Func<CardSpecificHintData, int> valueFunc, CardStrategyHints.Timing timing)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.CardEconomy, (data) =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsHintData availableActionHintData)
                {
                    var cardActions = availableActionHintData.AvailableActionModels.Where(option =>
                        availableActionHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title == mCardName).ToList();

                    foreach (var option in cardActions)
                    {
                        var cardHintData = new CardSpecificHintData(availableActionHintData.GameState, data.GameState.GetInstanceFromId(option.Card1Id));
                        var baseScore = 0;
                        // Play and install options reduce this count by one below, so an event
                        // drawing 3 nets 2.
                        int cards = valueFunc(cardHintData);

                        // Click-ability draws rank highest at 4; rez-based gains use the same
                        // window and click checks as the credit hint, scoring 3.
                        if (option.Type == PlayerActionType.Activate
                            && timing == CardStrategyHints.Timing.ClickAbility)
                        {
                            baseScore = 4;
                        }
                        else if (option.Type == PlayerActionType.Rez
                            && timing == CardStrategyHints.Timing.Rez)
                        {
                            baseScore = 3;
                        }
                        else if (option.Type == PlayerActionType.Rez
                            && timing == CardStrategyHints.Timing.InstallCorpPreAction)
                        {
                            // Outside the Corp's pre-turn window this rez stays at 0 and is
                            // dropped.
                            if (data.GameState.TurnState == TurnState.CorpPreTurnBeginsWindow)
                            {
                                baseScore = 3;
                            }
                        }
                        else if (option.Type == PlayerActionType.Rez
                            && timing == CardStrategyHints.Timing.ClickAbility)
                        {
                            // Without a Corp click left, this rez stays at 0 and is dropped.
                            if (data.GameState.GetRemainingClicks(PlayerSide.Corporation) > 0)
                            {
                                baseScore = 3;
                            }
                        }
                        else if (option.Type == PlayerActionType.PlayEventOrOp
                            && timing == CardStrategyHints.Timing.PlayEventOrOp)
                        {
                            cards--; // For the card itself
                            baseScore = 2;
                        }
                        else if (option.Type == PlayerActionType.InstallRunner)
                        {
                            cards--; // For the card itself
                            // As with credits, two or more Runner clicks let an install and a use
                            // fit in the same turn, which scores 2 instead of 1.
                            if (timing == CardStrategyHints.Timing.ClickAbility
                                && data.GameState.GetRemainingClicks(PlayerSide.Runner) > 1)
                            {
                                baseScore = 2;
                            }
                            else
                            {
                                baseScore = 1;
                            }
                        }
                        else if (option.Type == PlayerActionType.InstallCorp)
                        {
                            cards--; // For the card itself
                            // The Corp's base credit pool must cover the rez cost; otherwise
                            // baseScore stays 0 and the option is dropped.
                            var baseCredits = data.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation);
                            var rezCost = data.GameState.GetRezCost(data.GameState.GetInstanceFromId(option.Card1Id)).Credits;
                            if (baseCredits >= rezCost)
                            {
                                if (timing == CardStrategyHints.Timing.ClickAbility
                                    && data.GameState.GetRemainingClicks(PlayerSide.Corporation) > 1)
                                {
                                    baseScore = 2;
                                }
                                else
                                {
                                    baseScore = 1;
                                }
                            }
                        }
                        // Only baseScore decides whether the option is kept; a zero or negative
                        // card count does not remove it.
                        if (baseScore > 0)
                        {
                            // The net card count appears as both DoubleValue and SecondaryScore
                            // and can be zero or negative: playing a card that draws 1 gives 0.
                            results.Add(new HintResult { AvailableActionModels = new List<AvailableActionModel> { option }, DoubleValue = cards, PrimaryScore = baseScore, SecondaryScore = cards });
                        }
                    }
                }
                else if (data is CardSpecificHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { IntValue = valueFunc(cardHintData) });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.CardEconomy?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Fixed-count overload that wraps the amount in a function.
        /// </summary>
        public CardStrategyHint ProvidesCardEconomy(int amount, CardStrategyHints.Timing timing)
        {
            return ProvidesCardEconomy(cardData => amount, timing);
        }

        /// <summary>
        /// Generic numeric modifier: registers a closure under any purpose that returns the
        /// function's value for matching card-specific data.
        /// </summary>
        public CardStrategyHint Modifies(Func<CardSpecificHintData, int> valueFunc, CardStrategyHints.For forPurpose)
        {
            mCardStrategyHints.AddHintFunction(forPurpose, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { IntValue = valueFunc(cardHintData) });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.{forPurpose}?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Shortcut for the ModifyEffectiveFreeMemory purpose.
        /// </summary>
        public CardStrategyHint ModifiesEffectiveFreeMemory(Func<CardSpecificHintData, int> valueFunc)
        {
            return Modifies(valueFunc, CardStrategyHints.For.ModifyEffectiveFreeMemory);
        }

        /// <summary>
        /// Same as Modifies, but for purposes queried with player-specific card data.
        /// </summary>
        public CardStrategyHint ModifiesPlayer(Func<CardSpecificPlayerHintData, int> valueFunc, CardStrategyHints.For forPurpose)
        {
            mCardStrategyHints.AddHintFunction(forPurpose, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificPlayerHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { IntValue = valueFunc(cardHintData) });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.{forPurpose}?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Shortcut for the ModifyBasicDraw purpose.
        /// </summary>
        public CardStrategyHint ModifiesBasicDraw(Func<CardSpecificPlayerHintData, int> valueFunc)
        {
            return ModifiesPlayer(valueFunc, CardStrategyHints.For.ModifyBasicDraw);
        }

        /// <summary>
        /// Shortcut for the ModifyMaxOverdraw purpose.
        /// </summary>
        public CardStrategyHint ModifiesMaxOverdraw(Func<CardSpecificPlayerHintData, int> valueFunc)
        {
            return ModifiesPlayer(valueFunc, CardStrategyHints.For.ModifyMaxOverdraw);
        }

        /// <summary>
        /// Same pattern for purposes queried with card-and-server data.
        /// </summary>
        public CardStrategyHint ModifiesServer(Func<CardSpecificServerHintData, int> valueFunc, CardStrategyHints.For forPurpose)
        {
            mCardStrategyHints.AddHintFunction(forPurpose, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificServerHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { IntValue = valueFunc(cardHintData) });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.{forPurpose}?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Shortcut for the ModifyRunBudget purpose.
        /// </summary>
        public CardStrategyHint ModifiesRunBudget(Func<CardSpecificServerHintData, int> valueFunc)
        {
            return ModifiesServer(valueFunc, CardStrategyHints.For.ModifyRunBudget);
        }
        /// <summary>
        /// Shortcut for the ModifyRequiredExtraCreditsAtBreach purpose.
        /// </summary>
        public CardStrategyHint ModifiesRequiredExtraCreditsAtBreach(Func<CardSpecificServerHintData, int> valueFunc)
        {
            return ModifiesServer(valueFunc, CardStrategyHints.For.ModifyRequiredExtraCreditsAtBreach);
        }
        /// <summary>
        /// Boolean counterpart of Modifies: returns the predicate's answer, true or false, for
        /// matching card data and an empty list for other cards.
        /// </summary>
        public CardStrategyHint CanUseIf(CardStrategyHints.For forPurpose, Func<CardSpecificHintData, bool> func)
        {
            mCardStrategyHints.AddHintFunction(forPurpose, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardSpecificHintData cardHintData)
                {
                    if (cardHintData.ThisCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { BooleanValue = func(cardHintData) });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For." + forPurpose + "?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Always answers true for this card under the given purpose.
        /// </summary>
        public CardStrategyHint CanUse(CardStrategyHints.For forPurpose)
        {
            return CanUseIf(forPurpose, (data) => true);
        }

        /// <summary>
        /// Registers the predicate under the WorthKeeping purpose.
        /// </summary>
        public CardStrategyHint IsWorthKeepingIf(Func<CardSpecificHintData, bool> func)
        {
            return CanUseIf(CardStrategyHints.For.WorthKeeping, func);
        }

        /// <summary>
        /// Registers the predicate under the Obsolete purpose.
        /// </summary>
        public CardStrategyHint IsObsoleteIf(Func<CardSpecificHintData, bool> func)
        {
            return CanUseIf(CardStrategyHints.For.Obsolete, func);
        }

        /// <summary>
        /// Registers the predicate under the LimitedStrength purpose.
        /// </summary>
        public CardStrategyHint IsLimitedStrengthIf(Func<CardSpecificHintData, bool> func)
        {
            return CanUseIf(CardStrategyHints.For.LimitedStrength, func);
        }

        /// <summary>
        /// Registers the predicate under the MCTSGoWide purpose.
        /// </summary>
        public CardStrategyHint RunMultipleSimulationsIf(Func<CardSpecificHintData, bool> func)
        {
            return CanUseIf(CardStrategyHints.For.MCTSGoWide, func);
        }

        /// <summary>
        /// Matches on the icebreaker in the data rather than on a ThisCard field, so the predicate
        /// is asked only when this card is the breaker being paired with a piece of ice.
        /// </summary>
        public CardStrategyHint IsCompatibleBreakerIf(Func<IcebreakerIceHintData, bool> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.CompatibleIcebreaker, (data) =>
            {
                var results = new List<HintResult>();
                if (data is IcebreakerIceHintData cardHintData)
                {
                    if (cardHintData.IcebreakerCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { BooleanValue = func(cardHintData) });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.CompatibleBreaker?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Matches on the source card, so the predicate decides for each target whether this card
        /// gives a reason to trash it.
        /// </summary>
        public CardStrategyHint GivesReasonToTrashTargetCardIf(Func<TargetCardHintData, bool> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.ReasonToTrash, (data) =>
            {
                var results = new List<HintResult>();
                if (data is TargetCardHintData cardHintData)
                {
                    if (cardHintData.SourceCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { BooleanValue = func(cardHintData) });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.ReasonToTrash?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Registers an Exclude closure that returns those of this card's actions, of the given
        /// type, that the predicate rejects; a true answer keeps an action available.
        /// </summary>
        public CardStrategyHint OnlyIf(PlayerActionType playerActionType, Func<AvailableActionsActionSpecificForPurposesHintData, bool> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.Exclude, (data) =>
            {
                var results = new List<HintResult>();
                var invalidActionModels = new List<AvailableActionModel>();
                // Single-action data: one action is checked, and the title and type tests
                // short-circuit so the predicate runs only for this card's actions of the right
                // type.
                if (data is AvailableActionsActionSpecificForPurposesHintData cardsHintData)
                {
                    if (cardsHintData.ThisCard.Info.Title == mCardName
                        && cardsHintData.AvailableAction.Type == playerActionType
                        && !func(cardsHintData))
                    {
                        invalidActionModels.Add(cardsHintData.AvailableActionModel);
                    }
                }
                else if (data is AvailableActionsHintData availableActionHintData)
                {
                    // Whole-list data: every action naming this card is collected first, then
                    // filtered by type inside the loop.
                    var actions = availableActionHintData.AvailableActionModels.Where(option =>
                        availableActionHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title == mCardName).ToList();

                    foreach (var option in actions)
                    {
                        if (option.Type == playerActionType)
                        {
                            // Each candidate is wrapped with the full action list and the query's
                            // purposes before the predicate sees it.
                            var cardHintData = new AvailableActionsActionSpecificForPurposesHintData(availableActionHintData.GameState, availableActionHintData.AvailableActionModels, option, availableActionHintData.ForPurposes);
                            if (!func(cardHintData))
                            {
                                invalidActionModels.Add(option);
                            }
                        }
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.Exclude?");

                // All rejected actions go into a single HintResult; when none are rejected the
                // list stays empty rather than holding an empty result.
                if (invalidActionModels.Count > 0)
                {
                    results.Add(new HintResult { AvailableActionModels = invalidActionModels });
                }
                return results;
            });
            return this;
        }


        /// <summary>
        /// Restricts playing this card, as an event or operation, to when the predicate holds.
        /// </summary>
        public CardStrategyHint OnlyPlayIf(Func<AvailableActionsActionSpecificForPurposesHintData, bool> func)
        {
            return OnlyIf(PlayerActionType.PlayEventOrOp, func);
        }
        /// <summary>
        /// Picks the install action type from the card's side; a card of any other side throws when
        /// this method is called.
        /// </summary>
        public CardStrategyHint OnlyInstallIf(Func<AvailableActionsActionSpecificForPurposesHintData, bool> func)
        {
            if (mPlayerSide == PlayerSide.Corporation)
            {
                return OnlyIf(PlayerActionType.InstallCorp, func);
            }
            else if (mPlayerSide == PlayerSide.Runner)
            {
                return OnlyIf(PlayerActionType.InstallRunner, func);
            }
            throw new Exception("Incompatible PlayerSide for " + mCardName);
        }
        /// <summary>
        /// Keeps the install only if no installed card shares this title or the predicate allows
        /// another copy. With one copy already installed and the predicate false, the install is
        /// excluded.
        /// </summary>
        public CardStrategyHint OnlyInstallOneCopyExceptIf(Func<AvailableActionsActionSpecificForPurposesHintData, bool> func)
        {
            return OnlyInstallIf(data =>
            {
                return !data.GameState.GetInstalledCards().Any(c => c.Info.Title == data.ThisCard.Info.Title) || func(data);
            }
            );
        }
        /// <summary>
        /// Never allows a second installed copy of this card.
        /// </summary>
        public CardStrategyHint OnlyInstallOneCopy()
        {
            return OnlyInstallOneCopyExceptIf(data => false);
        }
        /// <summary>
        /// Install filter that reads the Runner's remaining clicks whatever the card's side; with
        /// two or more Runner clicks left, the install always passes.
        /// </summary>
        public CardStrategyHint AvoidInstallLastClickExceptIf(Func<AvailableActionsActionSpecificForPurposesHintData, bool> func)
        {
            return OnlyInstallIf(data =>
            {
                var result = true;
                // With fewer than two clicks left, the install passes only if it costs no click,
                // the Runner's hand is over-full, or the predicate agrees. One click left, a
                // clicked install, a normal hand and a false predicate excludes the install.
                if (data.GameState.GetRemainingClicks(PlayerSide.Runner) < 2)
                {
                    if (CardStrategyHints.IsClicklessAction(data.GameState, data.AvailableActionModel))
                    {
                        result = true;
                    }
                    else if (CardStrategyHints.IsHandOverfull(data.GameState, PlayerSide.Runner))
                    {
                        result = true;
                    }
                    else if (func(data))
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                return result;
            }
            );
        }
        /// <summary>
        /// Same rule, with no exceptions beyond clickless installs and an over-full hand.
        /// </summary>
        public CardStrategyHint AvoidInstallLastClick()
        {
            return AvoidInstallLastClickExceptIf(data => false);
        }
        /// <summary>
        /// Restricts rezzing this card to when the predicate holds.
        /// </summary>
        public CardStrategyHint OnlyRezIf(Func<AvailableActionsActionSpecificForPurposesHintData, bool> func)
        {
            return OnlyIf(PlayerActionType.Rez, func);
        }
        /// <summary>
        /// Restricts scoring this card to when the predicate holds.
        /// </summary>
        public CardStrategyHint OnlyScoreIf(Func<AvailableActionsActionSpecificForPurposesHintData, bool> func)
        {
            return OnlyIf(PlayerActionType.Score, func);
        }
        /// <summary>
        /// Restricts activating this card to when the predicate holds.
        /// </summary>
        public CardStrategyHint OnlyActivateIf(Func<AvailableActionsActionSpecificForPurposesHintData, bool> func)
        {
            return OnlyIf(PlayerActionType.Activate, func);
        }
        /// <summary>
        /// Restricts trashing this card on access to when the predicate holds.
        /// </summary>
        public CardStrategyHint OnlyTrashOnAccessIf(Func<AvailableActionsActionSpecificForPurposesHintData, bool> func)
        {
            return OnlyIf(PlayerActionType.BasicAccessTrash, func);
        }
        /// <summary>
        /// Restricts selecting this card's triggers to when the predicate holds.
        /// </summary>
        public CardStrategyHint OnlySelectTriggerIf(Func<AvailableActionsActionSpecificForPurposesHintData, bool> func)
        {
            return OnlyIf(PlayerActionType.SelectTrigger, func);
        }

        /// <summary>
        /// Registers a SelectTrigger closure that lets the function choose, for each trigger of
        /// this card, between selecting it and passing priority.
        /// </summary>
        public CardStrategyHint SelectTriggerOrPassPriority(Func<CardSpecificAvailableActionsHintData, PlayerActionType> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.SelectTrigger, (data) =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsHintData availableActionHintData)
                {
                    // Only this card's trigger-selection actions are considered; its other actions
                    // are ignored here.
                    var actions = availableActionHintData.AvailableActionModels.Where(option =>
                        availableActionHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title == mCardName
                        && option.Type == PlayerActionType.SelectTrigger).ToList();
                    // The first pass-priority action in the full list, if there is one, is kept as
                    // the fallback answer.
                    AvailableActionModel passPriority =
                        availableActionHintData.AvailableActionModels.FirstOrDefault(option => option.Type == PlayerActionType.PassPriority);

                    foreach (var option in actions)
                    {
                        // The hint data lists only this card's trigger actions, not every
                        // available action.
                        var cardHintData = new CardSpecificAvailableActionsHintData(availableActionHintData.GameState, actions, availableActionHintData.GameState.GetInstanceFromId(option.Card1Id));
                        // Any returned type other than SelectTrigger counts as declining that
                        // trigger.
                        if (func(cardHintData) == PlayerActionType.SelectTrigger)
                        {
                            results.Add(new HintResult { AvailableActionModels = new List<AvailableActionModel> { option } });
                        }
                    }
                    // Passing is suggested only when this card offered at least one trigger, all
                    // of them were declined and passing is available; if any trigger was chosen,
                    // pass priority is not added.
                    if (actions.Count > 0 && results.Count < 1 && passPriority != null)
                    {
                        results.Add(new HintResult { AvailableActionModels = new List<AvailableActionModel> { passPriority } });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.SelectTrigger?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Registers two closures that share one chooser. Under SelectTrigger it previews what
        /// resolving this card's trigger would offer and decides whether to take it; under
        /// ResolvingAbilityAction it picks the actual actions while the ability resolves.
        /// </summary>
        public CardStrategyHint ChooseResolutionTimeActions(Func<AvailableActionsHintData, List<AvailableActionModel>> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.SelectTrigger, (data) =>
            {
                var results = new List<HintResult>();
                if (data is AvailableActionsHintData availableActionHintData)
                {
                    var actions = availableActionHintData.AvailableActionModels.Where(option =>
                        availableActionHintData.GameState.GetInstanceFromId(option.Card1Id)?.Info.Title == mCardName).ToList();
                    AvailableActionModel passPriority = availableActionHintData.AvailableActionModels.FirstOrDefault(option =>
                        option.Type == PlayerActionType.PassPriority);

                    foreach (var currentOption in actions)
                    {
                        // Every action of this card must be a trigger selection; a mix of types
                        // throws before any preview is built.
                        if (currentOption.Type != PlayerActionType.SelectTrigger)
                        {
                            throw new NotImplementedException("Mixed action types not supported");
                        }
                        // Triggers come from the session returned by CreateCopy, fetched afresh
                        // for each option. The one whose activation id matches this option is
                        // taken, and First throws if none matches.
                        var triggers = data.GameState.HACK_GetGameSession().CreateCopy().TimingEngine.GetActivatableReactionWindowInstances();
                        var trigger = triggers.First(t => t.AbilityActivationId == currentOption.TriggerId);
                        // Only the first instruction is previewed; when it carries a nested cost,
                        // the first instruction run on payment is previewed instead.
                        var instruction = trigger.Ability.Instructions[0];
                        if (instruction.NestedCost != null)
                        {
                            instruction = instruction.NestedCost.IfPaidInstructions[0];
                        }
                        // The instruction's resolution-time actions are expanded through
                        // LegalActions.ProcessProposedAction for the player who resolves them,
                        // giving the concrete actions that player could take.
                        var availableActions = instruction.ResolutionTimeActionsFunc(trigger.Data).ToList();
                        var predictedActions = availableActions.SelectMany(aa => LegalActions.ProcessProposedAction(
                                    instruction.ResolutionTimeActionsPlayer,
                                    aa,
                                    trigger.Data.GameState
                                )).ToList();

                        // The predicted actions reach the chooser where an
                        // AvailableActionsHintData is expected, the same parameter type used
                        // during actual resolution below.
                        var cardHintData = new PredictedActionsHintData(
                            availableActionHintData.GameState,
                            predictedActions,
                            availableActionHintData.ForPurposes);

                        // A non-empty selection takes the trigger, an empty one suggests passing
                        // priority if that is available, and null gives no answer for this option.
                        var selectedActions = func(cardHintData);
                        if (selectedActions != null)
                        {
                            if (selectedActions.Count > 0)
                            {
                                results.Add(new HintResult { AvailableActionModels = new List<AvailableActionModel> { currentOption } });
                            }
                            else if (passPriority != null)
                            {
                                results.Add(new HintResult { AvailableActionModels = new List<AvailableActionModel> { passPriority } });
                            }
                        }

                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.SelectTrigger?");
                return results;
            });

            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.ResolvingAbilityAction, (data) =>
            {
                var results = new List<HintResult>();
                // Answers only while an ability whose source is this card is resolving.
                if (data is AvailableActionsForAbilityHintData availableActionHintData)
                {
                    if (availableActionHintData.AbilityInvocationData.SourceCard.Info.Title == mCardName)
                    {
                        // The chooser's list is returned as is, an empty list included; null
                        // leaves the result list empty.
                        var selectedActions = func(availableActionHintData);
                        if (selectedActions != null)
                        {
                            results.Add(new HintResult { AvailableActionModels = selectedActions });
                        }
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.ResolvingAbilityAction?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Single-choice wrapper: a null choice becomes an empty list, which under SelectTrigger
        /// suggests passing priority rather than selecting the trigger.
        /// </summary>
        public CardStrategyHint ChooseResolutionTimeAction(Func<AvailableActionsHintData, AvailableActionModel> func)
        {
            return ChooseResolutionTimeActions(data =>
            {
                var availableActions = new List<AvailableActionModel>();
                var action = func(data);
                if (action != null)
                {
                    availableActions.Add(action);
                }
                return availableActions;
            });
        }

        /// <summary>
        /// Returns the chooser's subroutine indexes in the order it gives them; null leaves the
        /// result list empty.
        /// </summary>
        public CardStrategyHint PrioritiseSubsToBreak(Func<BreakSubroutinesHintData, List<int>> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.BreakSubs, (data) =>
            {
                var results = new List<HintResult>();
                if (data is BreakSubroutinesHintData breakSubHintData)
                {
                    if (breakSubHintData.ThisCard.Info.Title == mCardName)
                    {
                        var selectedIndexes = func(breakSubHintData);
                        if (selectedIndexes != null)
                        {
                            results.Add(new HintResult { IntList = selectedIndexes });
                        }
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.BreakSubs?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// A null choice still yields a result holding an empty card list, unlike the subroutine
        /// chooser, which yields no result for null.
        /// </summary>
        public CardStrategyHint ChooseCard(Func<CardChoiceForAbilityHintData, CardInstance> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.CardsChoice, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardChoiceForAbilityHintData cardChoiceHintData)
                {
                    if (cardChoiceHintData.AbilityInvocationData.SourceCard.Info.Title == mCardName)
                    {
                        var selectedCardInstances = new List<CardInstance>();
                        var selectedCard = func(cardChoiceHintData);
                        if (selectedCard != null)
                        {
                            selectedCardInstances.Add(selectedCard);
                        }
                        results.Add(new HintResult { CardInstances = selectedCardInstances });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.CardChoice?");
                return results;
            });
            return this;
        }
        /// <summary>
        /// Passes the chooser's list through unchanged, with no null check.
        /// </summary>
        public CardStrategyHint ChooseCards(Func<CardChoiceForAbilityHintData, List<CardInstance>> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.CardsChoice, (data) =>
            {
                var results = new List<HintResult>();
                if (data is CardChoiceForAbilityHintData cardChoiceHintData)
                {
                    if (cardChoiceHintData.AbilityInvocationData.SourceCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { CardInstances = func(cardChoiceHintData) });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.CardChoice?");
                return results;
            });
            return this;
        }

        /// <summary>
        /// Returns the chosen card and subroutine index together, unpacked from the tuple into
        /// CardInstance and SimpleIndex.
        /// </summary>
        public CardStrategyHint ChooseSubroutineToResolve(Func<ResolveSubroutinesHintData, (CardInstance card, int index)> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.ResolveSubs, (data) =>
            {
                var results = new List<HintResult>();
                if (data is ResolveSubroutinesHintData resolveSubHintData)
                {
                    if (resolveSubHintData.AbilityInvocationData.SourceCard.Info.Title == mCardName)
                    {
                        var selectedIndex = func(resolveSubHintData);
                        results.Add(new HintResult { CardInstance = selectedIndex.card, SimpleIndex = selectedIndex.index });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.ResolveSubs?");
                return results;
            });
            return this;
        }
        /// <summary>
        /// Returns the chosen server as is, including null.
        /// </summary>
        public CardStrategyHint ChooseServer(Func<ServerChoiceForAbilityHintData, Server> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.ServerChoice, (data) =>
            {
                var results = new List<HintResult>();
                if (data is ServerChoiceForAbilityHintData serverChoiceHintData)
                {
                    if (serverChoiceHintData.AbilityInvocationData.SourceCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { Server = func(serverChoiceHintData) });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.ServerChoice?");
                return results;
            });
            return this;
        }
        /// <summary>
        /// Returns the chooser's option index as SimpleIndex for abilities sourced from this card.
        /// </summary>
        public CardStrategyHint ChooseSimple(Func<SimpleChoiceForAbilityHintData, int> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.SimpleChoice, (data) =>
            {
                var results = new List<HintResult>();
                if (data is SimpleChoiceForAbilityHintData simpleChoiceHintData)
                {
                    if (simpleChoiceHintData.AbilityInvocationData.SourceCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { SimpleIndex = func(simpleChoiceHintData) });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.SimpleChoice?");
                return results;
            });
            return this;
        }
        /// <summary>
        /// Returns the chosen number as IntValue for abilities sourced from this card.
        /// </summary>
        public CardStrategyHint ChooseNumeric(Func<NumericChoiceForAbilityHintData, int> func)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.NumericChoice, (data) =>
            {
                var results = new List<HintResult>();
                if (data is NumericChoiceForAbilityHintData numericChoiceHintData)
                {
                    if (numericChoiceHintData.AbilityInvocationData.SourceCard.Info.Title == mCardName)
                    {
                        results.Add(new HintResult { IntValue = func(numericChoiceHintData) });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.NumericChoice?");
                return results;
            });
            return this;
        }
        /// <summary>
        /// Registers a check on a search session and its response. When the check passes, the
        /// result carries overrideFunc itself, not yet invoked, for the caller to apply.
        /// </summary>
        public CardStrategyHint OverrideMCTSSessionResponseIf(
            Func<GameSession, DecisionResponse, bool> checkFunc,
            Func<GameSession, DecisionResponse, GameSession> overrideFunc)
        {
            mCardStrategyHints.AddHintFunction(CardStrategyHints.For.OverrideMCTSResponseSession, (data) =>
            {
                var results = new List<HintResult>();
                if (data is SessionResponseHintData hintData)
                {
                    // No title test is applied: the check function alone decides whether this
                    // override applies to a given session and response.
                    if (checkFunc(hintData.Session, hintData.Response))
                    {
                        results.Add(new HintResult { SessionResponseOverride = overrideFunc });
                    }
                }
                else throw new NotImplementedException($"{data.GetType()} was hinted For.OverrideMCTSResponseSession?");
                return results;
            });
            return this;
        }
        #endregion
    }
}
