using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Netrunner.Engine;

namespace Netrunner.Ai
{
    /// <summary>
    /// Reads ice subroutine texts: what each is worth to the corp in the current state, and
    /// whether, and how surely, it ends the run.
    /// </summary>
    public static class StrategySubroutineSelector
    {
        /// <summary>
        /// Definite ends the run outright; Uncertain ends it only on a condition (a trace, an if,
        /// an unless, a choice); None does not end it. Undefined asks for no certainty: when
        /// choosing, any subroutine qualifies, and when scoring, the text decides.
        /// </summary>
        public enum EtrCertainty
        {
            None,
            Definite,
            Uncertain,
            Undefined
        }

        private const double DEFINITE_ETR_SCORE = 3;
        private const double UNCERTAIN_ETR_SCORE = 1.5;
        /// <summary>
        /// Damage beyond the cards in the grip flatlines the runner.
        /// </summary>
        private const double FLATLINE_SCORE = 10;
        /// <summary>
        /// For a subroutine whose effect none of the rules below recognise.
        /// </summary>
        private const double OTHER_EFFECT_SCORE = 0.5;

        private static readonly string[] mConditionWords = { "trace", "if ", "unless", "may ", " or " };

        /// <summary>
        /// Scores one subroutine for the corp. An end-the-run subroutine is taken at the assumed
        /// certainty unless that is Undefined, when its own text decides. Effects that can do
        /// nothing now (trashing with no target, taking credits or clicks the runner lacks) score
        /// 0, and conditional effects count half.
        /// </summary>
        public static (double Score, EtrCertainty Etr) GetAggregateSubroutineScore(CGameState gameState, string subText, EtrCertainty assumed = EtrCertainty.Undefined)
        {
            string text = (subText ?? "").ToLowerInvariant();
            bool conditional = mConditionWords.Any(word => text.Contains(word));

            EtrCertainty etr = EtrCertainty.None;
            if (text.Contains("end the run"))
            {
                etr = assumed != EtrCertainty.Undefined ? assumed : conditional ? EtrCertainty.Uncertain : EtrCertainty.Definite;
            }
            double etrScore = etr == EtrCertainty.Definite ? DEFINITE_ETR_SCORE : etr == EtrCertainty.Uncertain ? UNCERTAIN_ETR_SCORE : 0;

            double effectScore = 0;
            bool recognised = false;

            foreach (Match damage in Regex.Matches(text, @"(\d+) (net|meat|core|brain) damage"))
            {
                int amount = int.Parse(damage.Groups[1].Value);
                effectScore += damage.Groups[2].Value == "net" || damage.Groups[2].Value == "meat" ? amount : 2 * amount;
                if (amount > gameState.Grip.Count)
                {
                    effectScore += FLATLINE_SCORE;
                }
                recognised = true;
            }

            Match tags = Regex.Match(text, @"(\d+) tags?\b");
            if (tags.Success)
            {
                effectScore += int.Parse(tags.Groups[1].Value);
                recognised = true;
            }

            Match trash = Regex.Match(text, @"trash (\d+) installed (program|resource|hardware|runner card)");
            if (trash.Success)
            {
                string kind = trash.Groups[2].Value;
                int targets = gameState.GetInstalledRunnerCards().Count(card => kind == "runner card"
                    || (kind == "program" && card.Info.Type == CardType.Program)
                    || (kind == "resource" && card.Info.Type == CardType.Resource)
                    || (kind == "hardware" && card.Info.Type == CardType.Hardware));
                effectScore += 2 * Math.Min(int.Parse(trash.Groups[1].Value), targets);
                recognised = true;
            }

            Match clicks = Regex.Match(text, @"runner loses (\d+) ?\[click\]");
            if (clicks.Success)
            {
                effectScore += Math.Min(int.Parse(clicks.Groups[1].Value), gameState.GetRemainingClicks(PlayerSide.Runner));
                recognised = true;
            }

            Match runnerCredits = Regex.Match(text, @"runner loses (\d+) ?(\[credit\]|credit)");
            if (runnerCredits.Success)
            {
                effectScore += 0.5 * Math.Min(int.Parse(runnerCredits.Groups[1].Value), gameState.RunnerCredits);
                recognised = true;
            }

            Match corpCredits = Regex.Match(text, @"corp gains (\d+) ?(\[credit\]|credit)");
            if (corpCredits.Success)
            {
                effectScore += 0.5 * int.Parse(corpCredits.Groups[1].Value);
                recognised = true;
            }

            if (!recognised && etr == EtrCertainty.None)
            {
                effectScore = OTHER_EFFECT_SCORE;
            }

            if (conditional)
            {
                effectScore /= 2;
            }

            return (etrScore + effectScore, etr);
        }

        /// <summary>
        /// Returns the index of the best-scoring subroutine of the requested certainty (Definite:
        /// only definite ends; Uncertain: any end of the run; None: no end of the run; Undefined:
        /// any), or -1 when none qualifies. With preferAvailable, only subroutines that can do
        /// something now (score above 0) qualify. Ties go to the lower index.
        /// </summary>
        public static int ChooseBestSubroutineIndex(CGameState gameState, List<string> subroutineTexts, EtrCertainty certainty, bool preferAvailable, Action<string> logFunc = null)
        {
            var scores = subroutineTexts.Select(text => GetAggregateSubroutineScore(gameState, text)).ToList();

            var candidates = Enumerable.Range(0, scores.Count).Where(index =>
                certainty == EtrCertainty.Undefined
                || (certainty == EtrCertainty.Uncertain && scores[index].Etr != EtrCertainty.None)
                || scores[index].Etr == certainty).ToList();

            if (preferAvailable)
            {
                candidates = candidates.Where(index => scores[index].Score > 0).ToList();
            }

            if (candidates.Count == 0)
            {
                logFunc?.Invoke($"No subroutine with ETR certainty {certainty}");
                return -1;
            }

            int bestIndex = candidates.OrderByDescending(index => scores[index].Score).First();
            logFunc?.Invoke($"Best subroutine ({certainty}): {subroutineTexts[bestIndex]} scoring {scores[bestIndex].Score:F2}");
            return bestIndex;
        }
    }
}
