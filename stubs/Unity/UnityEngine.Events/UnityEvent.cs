// Stand-in for Unity: UnityEvent with run-time listeners only.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> mListeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            mListeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            mListeners.Clear();
        }

        /// <summary>
        /// Calls the listeners in the order they were added.
        /// </summary>
        public void Invoke()
        {
            foreach (UnityAction listener in mListeners.ToArray())
            {
                listener();
            }
        }
    }
}
