using System.Collections.Generic;

namespace Netrunner.Ai
{
    /// <summary>
    /// The card combinations the search tries for a ChooseCardsRequest.
    /// </summary>
    public static class WeightAlgorithms
    {
        /// <summary>
        /// Returns every subset whose size lies between the two counts, inclusive. For example,
        /// [a,b,c] with sizes 1 to 2 gives six lists: three singles and three pairs.
        /// </summary>
        public static List<List<int>> UnweightedCombinations(int minToChoose, int maxToChoose, List<int> inputList)
        {
            List<List<int>> result = new List<List<int>>();
            List<int> currentCombination = new List<int>();

            for (int chooseCount = minToChoose; chooseCount <= maxToChoose; chooseCount++)
            {
                GenerateCombinationsHelper(inputList, chooseCount, 0, currentCombination, result);
            }

            return result;
        }

        private static void GenerateCombinationsHelper(List<int> inputList, int chooseCount, int startIndex, List<int> currentCombination, List<List<int>> result)
        {
            if (chooseCount == 0)
            {
                // A copy is stored because the working list keeps changing as the recursion
                // backtracks.
                result.Add(new List<int>(currentCombination));
                return;
            }

            for (int i = startIndex; i < inputList.Count; i++)
            {
                currentCombination.Add(inputList[i]);
                GenerateCombinationsHelper(inputList, chooseCount - 1, i + 1, currentCombination, result);
                currentCombination.RemoveAt(currentCombination.Count - 1);
            }
        }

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
