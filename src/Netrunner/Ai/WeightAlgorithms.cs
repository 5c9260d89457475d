using System.Collections.Generic;

namespace Netrunner.Ai
{
    /// <summary>
    /// The card combinations the search tries for a ChooseCardsRequest.
    /// </summary>
    public static class WeightAlgorithms
    {
        /// <summary>
        /// Returns every subset of the options whose summed weight lies from minSum to maxSum and
        /// that is minimal: leaving out any one chosen option drops the sum below minSum. Weights
        /// are non-negative amounts, one per option. For example, options a, b, c weighing 1, 2, 3
        /// with sums 3 to 4 give [a,b] and [c], but not [a,c], which still reaches 3 without a.
        /// </summary>
        public static List<List<int>> MinimalCombinations(int minSum, int maxSum, List<int> optionIds, List<int> weights)
        {
            List<List<int>> result = new List<List<int>>();
            AddMinimalCombinations(minSum, maxSum, optionIds, weights, 0, new List<int>(), 0, result);
            return result;
        }

        private static void AddMinimalCombinations(int minSum, int maxSum, List<int> optionIds, List<int> weights, int startIndex, List<int> chosenIndices, int sum, List<List<int>> result)
        {
            // Once the sum reaches minSum, adding more options can only make the set non-minimal.
            if (sum >= minSum)
            {
                if (sum <= maxSum && chosenIndices.TrueForAll(index => sum - weights[index] < minSum))
                {
                    result.Add(chosenIndices.ConvertAll(index => optionIds[index]));
                }
                return;
            }

            for (int i = startIndex; i < optionIds.Count; i++)
            {
                if (sum + weights[i] <= maxSum)
                {
                    chosenIndices.Add(i);
                    AddMinimalCombinations(minSum, maxSum, optionIds, weights, i + 1, chosenIndices, sum + weights[i], result);
                    chosenIndices.RemoveAt(chosenIndices.Count - 1);
                }
            }
        }
    }
}
