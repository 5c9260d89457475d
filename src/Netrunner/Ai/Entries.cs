using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Ai
{
    /// <summary>
    /// The titles one card slot may hold, each with one probability per copy of that title. The
    /// lists handed out are the stored ones, so changing their elements changes the slot.
    /// </summary>
    public class Entries
    {
        private readonly Dictionary<string, List<float>> mProbabilities = new Dictionary<string, List<float>>();

        /// <summary>
        /// The number of titles still possible; 1 means the slot is certain.
        /// </summary>
        public int Count
        {
            get { return mProbabilities.Count; }
        }

        public IEnumerable<string> Keys
        {
            get { return mProbabilities.Keys; }
        }

        public bool Has(string title)
        {
            return mProbabilities.ContainsKey(title);
        }

        /// <summary>
        /// Appends one more copy's probability to the title, adding the title if it is missing.
        /// </summary>
        public void Add(string title, float probability)
        {
            if (!mProbabilities.TryGetValue(title, out List<float> probabilities))
            {
                probabilities = new List<float>();
                mProbabilities[title] = probabilities;
            }
            probabilities.Add(probability);
        }

        /// <summary>
        /// Stores the given list itself, so later Adds for the title append to it.
        /// </summary>
        public void Set(string title, List<float> probabilities)
        {
            mProbabilities[title] = probabilities;
        }

        public List<float> Get(string title)
        {
            return mProbabilities[title];
        }

        public List<float> Probabilities(string title)
        {
            return Get(title);
        }

        public void Remove(string title)
        {
            mProbabilities.Remove(title);
        }

        public void Clear()
        {
            mProbabilities.Clear();
        }

        /// <summary>
        /// A copy of the titles, safe to enumerate while the slot changes.
        /// </summary>
        public List<string> GetTitles()
        {
            return mProbabilities.Keys.ToList();
        }

        public override string ToString()
        {
            return "{" + string.Join(", ", mProbabilities.Select(entry => entry.Key + " " + string.Join("/", entry.Value.Select(p => p.ToString("F3"))))) + "}";
        }
    }
}
