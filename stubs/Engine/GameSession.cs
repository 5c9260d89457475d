// Stand-in for the game's rules engine and server: one match of the plain game (no card abilities), asked and answered one decision at a time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Netrunner.Protocol;

namespace Netrunner.Engine
{
    /// <summary>
    /// A match from two decks: GetCurrentRequest names the decision the match waits on, and
    /// SubmitResponse answers it. CreateCopy gives a copy to play on without touching this one.
    /// </summary>
    public partial class GameSession
    {
        public CGameState GameState { get; private set; }
        public TimingEngine TimingEngine { get; private set; }
        public int RandomSeed { get; set; }
        /// <summary>
        /// Told of every card the match shows, hides, moves or advances, and of each access and
        /// breach; left null in copies.
        /// </summary>
        public IAIKnowledgeEventStream AIKnowledgeEventStream { get; set; }
        /// <summary>
        /// When set, each submitted response first keeps a copy of the session as it stood.
        /// </summary>
        public bool StorePreviousSessions { get; set; }
        /// <summary>
        /// When set, a breach with a single way to go on accesses that card without asking.
        /// </summary>
        public bool AutochooseAccessWhenOneChoice { get; set; } = true;

        private GameSession mPreviousSession;

        /// <summary>
        /// Each deck list holds its identity at index 0; the seed shuffles the decks and drives
        /// every random choice of the match.
        /// </summary>
        public GameSession(List<CardInfo> corpDeck, List<CardInfo> runnerDeck, int seed)
        {
            RandomSeed = seed;
            TimingEngine = new TimingEngine(this);
            GameState = new CGameState(this, corpDeck, runnerDeck, seed);
            TimingEngine.Start(GameState);
        }

        /// <summary>
        /// Null once the match has ended.
        /// </summary>
        public DecisionRequest GetCurrentRequest()
        {
            return TimingEngine.CurrentRequest;
        }

        /// <summary>
        /// Throws, changing nothing, when the current request does not accept the response.
        /// </summary>
        public void SubmitResponse(DecisionResponse response)
        {
            var request = GetCurrentRequest();
            if (request == null || !request.IsSatisfiedBy(response, this))
                throw new InvalidOperationException($"{response?.GetType().Name ?? "null"} does not answer the current {request?.GetType().Name ?? "request (the match has ended)"}");
            if (StorePreviousSessions)
                mPreviousSession = Copy();
            TimingEngine.Apply(response);
        }

        /// <summary>
        /// The session as it stood before the last response submitted while StorePreviousSessions
        /// was set; null when there was none.
        /// </summary>
        public GameSession GetPreviousSession()
        {
            return mPreviousSession;
        }

        /// <summary>
        /// A deep copy with its own state, random number generator and seed, which plays on alone.
        /// It shares this session's previous sessions but keeps none of its own, and has no
        /// knowledge stream.
        /// </summary>
        public GameSession CreateCopy()
        {
            var copy = Copy();
            copy.StorePreviousSessions = false;
            return copy;
        }

        private GameSession Copy()
        {
            var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = (GameSession)CopyObject(this, copies, this);
            copy.AIKnowledgeEventStream = null;
            return copy;
        }

        /// <summary>
        /// Copies the object graph field by field, each object once. Card data, delegates,
        /// comparers, knowledge streams and other sessions are shared, not copied.
        /// </summary>
        private static object CopyObject(object source, Dictionary<object, object> copies, GameSession root)
        {
            if (source == null)
                return null;
            var type = source.GetType();
            if (mSharedTypes.GetOrAdd(type, IsShared) || (source is GameSession && source != root))
                return source;
            if (!type.IsValueType && copies.TryGetValue(source, out var existing))
                return existing;
            if (source is Array array)
            {
                var arrayCopy = (Array)array.Clone();
                copies[source] = arrayCopy;
                if (!mSharedTypes.GetOrAdd(type.GetElementType(), IsShared) || !type.GetElementType().IsSealed)
                {
                    for (int i = 0; i < array.Length; i++)
                        arrayCopy.SetValue(CopyObject(array.GetValue(i), copies, root), i);
                }
                return arrayCopy;
            }
            var copy = RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType)
                copies[source] = copy;
            foreach (var field in mFields.GetOrAdd(type, GetAllFields))
                field.SetValue(copy, CopyObject(field.GetValue(source), copies, root));
            return copy;
        }

        private static readonly ConcurrentDictionary<Type, bool> mSharedTypes = new ConcurrentDictionary<Type, bool>();
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> mFields = new ConcurrentDictionary<Type, FieldInfo[]>();

        private static bool IsShared(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(CardInfo).IsAssignableFrom(type)
                || typeof(Delegate).IsAssignableFrom(type) || typeof(Type).IsAssignableFrom(type) || typeof(IAIKnowledgeEventStream).IsAssignableFrom(type)
                || type.GetInterfaces().Any(i => i.IsGenericType
                    && (i.GetGenericTypeDefinition() == typeof(IEqualityComparer<>) || i.GetGenericTypeDefinition() == typeof(IComparer<>)));
        }

        private static FieldInfo[] GetAllFields(Type type)
        {
            var fields = new List<FieldInfo>();
            for (var t = type; t != null; t = t.BaseType)
                fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return fields.ToArray();
        }
    }
}
