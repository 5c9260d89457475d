/*
 * Runs one client's side of a match. Update drains the connection once per frame and passes each
 * parsed server message to Handle, then updates hand-card hover and the pile tooltip from the
 * pointer. Handle replaces GameState with the last snapshot in a message and redraws it through
 * ShowState. Each request goes either to the IStrategy for the request's side or to ShowRequest,
 * which builds ActionPanel, TracePanel or AbilityPicker choices. Every answer goes through
 * SendResponse, which hides those panels and tags the answer with the id of the last request
 * message. Because Handle checks a message's parts in a fixed order, state in a message is drawn
 * before a request in the same message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;
using UnityEngine;

namespace Netrunner.Client
{
    /// <summary>
    /// Talks to the server over one connection: reads its messages each frame, keeps the
    /// ClientGameState, shows it on the UI components, and answers each request through the
    /// IStrategy set for its side or through the UI.
    /// </summary>
    public class GameClient
    {
        private readonly IClientConnection mConnection;
        private readonly CardDatabase mCardDatabase;
        private readonly ImageCache mImageCache;
        private readonly List<HandCardObject> mHandCards = new List<HandCardObject>();
        private readonly Dictionary<int, HostedCounter> mCounters = new Dictionary<int, HostedCounter>();
        /// <summary>
        /// Overwritten by every request message, including ones a strategy answers, and echoed as
        /// ResponseId with the next answer.
        /// </summary>
        private int mRequestMessageId;
        /// <summary>
        /// The last request the UI answered, shown again if the server refuses the answer.
        /// </summary>
        private DecisionRequest mAnsweredRequest;

        /// <summary>
        /// These UI components are set from outside after construction. Update, Handle and
        /// ShowState use them without null checks, so all of them must be assigned before the first
        /// Update.
        /// </summary>
        public TempMainUI MainUI;
        public WorldStatsController WorldStats;
        public TurnSequence TurnSequence;
        public ActionPanel ActionPanel;
        public TracePanel TracePanel;
        public AbilityPickerHud AbilityPicker;
        public EncounterFrame EncounterFrame;
        public ZoneHoverTooltip ZoneTooltip;
        public NetrunnerCameraController CameraController;
        public HandCardObject HandCardTemplate;
        public HostedCounter CounterTemplate;

        /// <summary>
        /// Requests for a side with a strategy here are answered by it instead of the UI.
        /// </summary>
        public Dictionary<PlayerSide, IStrategy> Strategies = new Dictionary<PlayerSide, IStrategy>();

        public ClientGameState GameState { get; private set; }
        public PlayerSide AssignedSide { get; private set; }
        /// <summary>
        /// Always equals AssignedSide except when playing both sides: it starts as Corporation,
        /// then follows whichever side must decide.
        /// </summary>
        public PlayerSide ViewSide { get; private set; }
        /// <summary>
        /// The request the UI shows, null while none waits on this client.
        /// </summary>
        public DecisionRequest PendingRequest { get; private set; }

        public GameClient(IClientConnection connection, CardDatabase cardDatabase, ImageCache imageCache)
        {
            mConnection = connection;
            mCardDatabase = cardDatabase;
            mImageCache = imageCache;
        }

        /// <summary>
        /// Each deck entry becomes one title, so repeated cards stay as repeated titles.
        /// </summary>
        public void RequestMatch(List<CardInfo> corpDeck, List<CardInfo> runnerDeck)
        {
            Send(new ClientToServerMessage
            {
                RequestMatchMsg = new RequestMatchMessage
                {
                    CorpDeckList = corpDeck.Select(c => c.Title).ToArray(),
                    RunnerDeckList = runnerDeck.Select(c => c.Title).ToArray()
                }
            });
        }

        public void Update(float deltaTime)
        {
            // Every queued message is handled before the pointer logic, so hover and the tooltip
            // use the newest state.
            foreach (string text in mConnection.RetrieveMessages())
            {
                Handle(ProtocolJson.ReadServerMessage(text));
            }

            Vector3 pointer = CameraController.GetWorldPosFromMouse();
            foreach (HandCardObject card in mHandCards)
            {
                // The hover box reaches 0.5 either side of the card and 0.7 in depth. Hand cards
                // sit 1 unit apart, so neighbouring boxes touch but do not overlap: a card at x =
                // -1 is hovered for pointer x between -1.5 and -0.5.
                card.Hovered = Mathf.Abs(pointer.x - card.HomePosition.x) < 0.5f && Mathf.Abs(pointer.z - card.HomePosition.z) < 0.7f;
                card.ManualUpdate(deltaTime);
            }
            // Only pointer depths beyond 2 count as the pile area. The tooltip stays hidden until
            // the first state arrives.
            if (GameState != null && pointer.z > 2)
            {
                // The own piles lie on the far half of the table: the deck on the right, the discard on the left.
                bool runner = ViewSide == PlayerSide.Runner;
                if (pointer.x > 0)
                    ZoneTooltip.ShowDeck(runner ? GameState.StackSize : GameState.RnDSize);
                else if (runner)
                    ZoneTooltip.ShowHeap(GameState.Heap.Count);
                else
                    ZoneTooltip.ShowArchives(GameState.ArchivesContents.Count(c => c.Model?.CardState == CardState.FaceUp),
                        GameState.ArchivesContents.Count(c => c.Model?.CardState != CardState.FaceUp));
            }
            else
            {
                ZoneTooltip.Hide();
            }
        }

        private void Handle(ServerToClientMessage msg)
        {
            // A version mismatch only logs a warning; handling continues.
            if (msg.ConnectionInfoMsg != null && msg.ConnectionInfoMsg.ServerVersion != NetrunnerGlobals.ClientVersion)
            {
                ShowText($"Warning: server version {msg.ConnectionInfoMsg.ServerVersion} differs from client version {NetrunnerGlobals.ClientVersion}");
            }
            if (msg.MatchCreatedMsg != null)
            {
                AssignedSide = msg.MatchCreatedMsg.AssignedSide;
                // A Both assignment starts out viewed as Corporation.
                ViewSide = AssignedSide == PlayerSide.Runner ? PlayerSide.Runner : PlayerSide.Corporation;
                MainUI.SetViewSide(ViewSide);
                ShowText($"Match {msg.MatchCreatedMsg.MatchId} created, playing {AssignedSide}");
            }
            if (msg.FriendMatchWaitingMessage != null)
            {
                ShowText("Friend match code: " + msg.FriendMatchWaitingMessage.FriendMatchCode);
            }
            if (msg.GameLogEvents != null)
            {
                msg.GameLogEvents.ForEach(e => ShowText(e.Text));
            }
            // Only the last snapshot in a message is kept; earlier ones in the same message are
            // never drawn.
            if (msg.GameStates != null && msg.GameStates.Count > 0)
            {
                GameState = new ClientGameState(msg.GameStates.Last(), mCardDatabase);
                ShowState();
            }
            if (msg.ErrorMessage != null)
            {
                ShowText("Error: " + msg.ErrorMessage.Text);
                // After an error, the request last answered through SendResponse is shown again,
                // but only if no newer request is already waiting.
                if (PendingRequest == null && mAnsweredRequest != null)
                {
                    PendingRequest = mAnsweredRequest;
                    ShowRequest(PendingRequest);
                }
            }
            if (msg.MatchEndedMessage != null)
            {
                ShowText($"Match ended: {msg.MatchEndedMessage.Winner} wins ({msg.MatchEndedMessage.Reason}) {msg.MatchEndedMessage.Error}");
                PendingRequest = null;
                ActionPanel.Hide();
                AbilityPicker.gameObject.SetActive(false);
            }
            if (msg.Request != null)
            {
                // This is stored before the strategy runs, so a strategy's immediate answer
                // carries this request's id.
                mRequestMessageId = msg.MessageId;
                var request = (DecisionRequest)msg.Request.Request;
                if (Strategies.TryGetValue(msg.Request.Side, out IStrategy strategy))
                {
                    SendResponse(strategy.GetResponse(request));
                    return;
                }
                PendingRequest = request;
                // A single-side client never switches its view here.
                if (AssignedSide == PlayerSide.Both && ViewSide != msg.Request.Side)
                {
                    // Playing both sides, the view follows the side that decides.
                    ViewSide = msg.Request.Side;
                    MainUI.SetViewSide(ViewSide);
                    ShowState();
                }
                ShowRequest(request);
            }
        }

        private void ShowText(string text)
        {
            Debug.Log(text);
            GameLog.WriteLine(text);
            MainUI.AddLogMessages(new List<string> { text });
        }

        private void ShowState()
        {
            MainUI.Populate(GameState);
            WorldStats.Populate(GameState, ViewSide);
            TurnSequence.SetSide(GameState.ActivePlayer);
            TurnSequence.SetPhase(GetPhase(GameState.TurnState));
            EncounterFrame.gameObject.SetActive(GameState.EncounterState != EncounterState.None);
            EncounterFrame.IsSafe = GameState.BrokenSubroutines?.All(b => b) ?? true;

            // The hand shown follows ViewSide, not the side that was assigned.
            List<ClientCardInstance> hand = ViewSide == PlayerSide.Runner ? GameState.Grip : GameState.HQHand;
            // Hand objects are only ever added. Extra ones are deactivated below and reused when
            // the hand grows again.
            while (mHandCards.Count < hand.Count)
            {
                mHandCards.Add(UnityEngine.Object.Instantiate(HandCardTemplate));
            }
            for (int i = 0; i < mHandCards.Count; i++)
            {
                HandCardObject card = mHandCards[i];
                card.gameObject.SetActive(i < hand.Count);
                card.CardInstance = i < hand.Count ? hand[i] : null;
                card.IsOwnPlayerSide = AssignedSide == PlayerSide.Both || AssignedSide == ViewSide;
                // Cards are centred about x = 0: with three cards, i - 1.5 gives x = -1.5, -0.5
                // and 0.5.
                card.HomePosition = new Vector3(i - hand.Count / 2f, 0.2f, -4);
                card.ZoomedPosition = card.HomePosition + new Vector3(0, 1, 1);
                card.HomeScale = 1;
                card.ZoomedScale = 2;
            }

            // Counters for cards no longer in the state are hidden but stay in mCounters, so the
            // same object returns if the card does.
            foreach (var (id, counter) in mCounters.Where(c => !GameState.Cards.ContainsKey(c.Key)))
            {
                counter.gameObject.SetActive(false);
            }
            foreach (ClientCardInstance instance in GameState.Cards.Values)
            {
                CardInstanceModel m = instance.Model;
                // Advancement tokens take priority in the label. With no advancement, 2 virus
                // counters and 3 credits show "5", coloured green because viruses are present.
                int others = m.VirusCounters + m.PowerCounters + m.AgendaCounters + m.Credits;
                if (!mCounters.TryGetValue(instance.InstanceId, out HostedCounter counter))
                {
                    // A counter object is created only once a card first has something to show.
                    if (m.AdvancementTokens + others == 0)
                        continue;
                    counter = mCounters[instance.InstanceId] = UnityEngine.Object.Instantiate(CounterTemplate);
                }
                counter.gameObject.SetActive(m.AdvancementTokens + others > 0);
                counter.advancementFrame.SetActive(m.AdvancementTokens > 0);
                counter.genericCounterObject.SetActive(others > 0);
                counter.SetColor(m.VirusCounters > 0 ? Color.green : Color.white);
                counter.SetText((m.AdvancementTokens > 0 ? m.AdvancementTokens : others).ToString());
            }
        }

        /// <summary>
        /// Several turn states collapse into one phase, and any state not listed maps to None.
        /// </summary>
        private static TurnSequence.PhaseType GetPhase(TurnState turnState)
        {
            switch (turnState)
            {
                case TurnState.CorpTurnInitialize: case TurnState.CorpPreTurnBeginsWindow:
                case TurnState.RunnerTurnInitialize: case TurnState.RunnerPreTurnBeginsWindow:
                    return TurnSequence.PhaseType.PreTurn;
                case TurnState.CorpTurnBeginsCheckpoint: return TurnSequence.PhaseType.CorpTurnStart;
                case TurnState.RunnerTurnBegins: return TurnSequence.PhaseType.RunnerTurnStart;
                case TurnState.CorpDrawCheckpoint: return TurnSequence.PhaseType.Draw;
                case TurnState.CorpActionPhaseTimingWindow: case TurnState.RunnerActionPhaseTimingWindow:
                    return TurnSequence.PhaseType.PreClick;
                case TurnState.CorpAction: case TurnState.RunnerAction: return TurnSequence.PhaseType.Click;
                case TurnState.CorpEndActionPhaseCheckpoint: case TurnState.RunnerEndActionPhaseCheckpoint:
                    return TurnSequence.PhaseType.PostClick;
                case TurnState.CorpDiscardAndCheckpoint: case TurnState.RunnerDiscard: return TurnSequence.PhaseType.Discard;
                case TurnState.CorpPreEndOfTurnWindow: case TurnState.RunnerPreEndOfTurnWindow:
                    return TurnSequence.PhaseType.PostDiscard;
                case TurnState.CorpEndOfTurnCheckpoint: case TurnState.RunnerEndOfTurn: return TurnSequence.PhaseType.End;
                default: return TurnSequence.PhaseType.None;
            }
        }

        /// <summary>
        /// The trace case must stay above the general numeric case, since both match
        /// NumericDecisionRequest.
        /// </summary>
        private void ShowRequest(DecisionRequest request)
        {
            switch (request)
            {
                case AvailableActionsRequest r:
                    ShowActions(r.Actions);
                    break;
                case JackOutOrContinueDecisionRequest:
                    ActionPanel.ShowJackOutContinue(true, true,
                        () => SendResponse(new JackOutOrContinueDecisionResponse { Choice = JackOutDecision.Continue }),
                        () => SendResponse(new JackOutOrContinueDecisionResponse { Choice = JackOutDecision.JackOut }));
                    break;
                // The Corp side sees its base strength and the highest runner link it could face.
                // The Runner side sees its base link against the Corp's total, which is base
                // strength plus boost.
                case NumericDecisionRequest r when GameState.WaitReason == WaitReason.Trace:
                    Action<int> submit = boost => SendResponse(new NumericDecisionResponse { Value = boost });
                    if (r.DecidingPlayer == PlayerSide.Corporation)
                        TracePanel.ShowCorp(GameState.TraceBaseStrength, r.Maximum, r.MaxRunnerLinkIfTracing, submit);
                    else
                        TracePanel.ShowRunner(GameState.RunnerBaseLink, r.Maximum, GameState.TraceBaseStrength + GameState.TraceCorpBoost, submit);
                    break;
                case NumericDecisionRequest r:
                    // One button per allowed value: a minimum of 0 and maximum of 3 give 0, 1, 2
                    // and 3. Range throws if the maximum is more than one below the minimum.
                    var values = Enumerable.Range(r.Minimum, r.Maximum - r.Minimum + 1).ToList();
                    ActionPanel.ShowActionList(values.Select(v => v.ToString()).ToList(),
                        values.Select(v => (Action)(() => SendResponse(new NumericDecisionResponse { Value = v }))).ToList());
                    break;
                case ChooseCardsRequest r:
                    ShowCardChoice(r, new List<int>());
                    break;
                case SelectSubroutinesRequest r:
                    ShowSubroutineChoice(r, new List<int>());
                    break;
                case SelectSimpleOptionRequest r:
                    // Enabled flags are passed only when there is exactly one per option; any
                    // other count passes null.
                    ActionPanel.ShowActionList(r.Options,
                        r.Options.Select((o, i) => (Action)(() => SendResponse(new SelectSimpleOptionResponse { ChosenIndices = new List<int> { i } }))).ToList(),
                        r.EnabledOptions.Count == r.Options.Count ? r.EnabledOptions : null);
                    break;
                case SelectServerRequest r:
                    // The dictionary indexer throws for an option id that has no server name.
                    ActionPanel.ShowActionList(r.OptionIds.Select(id => GameState.ServerNames[id]).ToList(),
                        r.OptionIds.Select(id => (Action)(() => SendResponse(new SelectServerResponse { Choice = id }))).ToList());
                    break;
                case ChooseNextAccessRequest r:
                    // The KnownCard type itself is not offered. Instead, each known card id
                    // becomes its own entry, labelled with the card's title.
                    var choices = r.AvailableTypes.Where(t => t != NextAccessChoiceType.KnownCard)
                        .Select(t => new ChooseNextAccessResponse { ChoiceType = t })
                        .Concat(r.KnownCardIds.Select(id => new ChooseNextAccessResponse { ChoiceType = NextAccessChoiceType.KnownCard, KnownCardId = id }))
                        .ToList();
                    ActionPanel.ShowActionList(
                        choices.Select(c => c.ChoiceType == NextAccessChoiceType.KnownCard ? CardTitle(c.KnownCardId) : c.ChoiceType.ToString()).ToList(),
                        choices.Select(c => (Action)(() => SendResponse(c))).ToList());
                    break;
                default:
                    ShowText($"No UI answers {request.GetType().Name}");
                    break;
            }
        }

        /// <summary>
        /// Credit and draw get their own buttons, and the third opens the list of the other actions.
        /// Passing alone gets the pass button.
        /// </summary>
        private void ShowActions(List<AvailableActionModel> actions)
        {
            // Find takes the first action of each basic type; any further ones of that type stay
            // in others.
            AvailableActionModel credit = actions.Find(a => a.Type == PlayerActionType.ClickForCredit);
            AvailableActionModel draw = actions.Find(a => a.Type == PlayerActionType.ClickToDraw);
            List<AvailableActionModel> others = actions.Where(a => a != credit && a != draw).ToList();
            if (credit != null || draw != null)
            {
                ActionPanel.ShowBasicActions(credit != null, draw != null, others.Count > 0, "Other actions",
                    () => SendAction(credit), () => SendAction(draw), () => ShowActionList(others));
            }
            else if (actions.All(a => a.Type == PlayerActionType.PassPriority))
            {
                ActionPanel.ShowPassButton(ActionPanel.PassButtonStyle.OnlyChoice, () => SendAction(actions[0]), "");
            }
            else
            {
                ShowActionList(actions);
            }
        }

        /// <summary>
        /// One entry for each card, or for each action without a card; a card with several actions
        /// opens the ability picker.
        /// </summary>
        private void ShowActionList(List<AvailableActionModel> actions)
        {
            // Actions that have a card are grouped by card id. Each action without a card gets its
            // own negative key, -1 minus its index, so they never merge: index 0 gets -1 and index
            // 2 gets -3.
            var groups = actions.GroupBy(a => a.Card1Id == -1 ? -1 - actions.IndexOf(a) : a.Card1Id).Select(g => g.ToList()).ToList();
            ActionPanel.ShowActionList(groups.Select(g => g.Count == 1 ? Describe(g[0]) : CardTitle(g[0].Card1Id)).ToList(),
                groups.Select(g => (Action)(() =>
                {
                    if (g.Count == 1)
                    {
                        SendAction(g[0]);
                        return;
                    }
                    // When the picker is closed without a choice, the still-pending request is
                    // shown again. A choice goes through SendAction, which clears PendingRequest.
                    AbilityPicker.ActionChosen = SendAction;
                    AbilityPicker.Closed = () =>
                    {
                        if (PendingRequest != null)
                            ShowRequest(PendingRequest);
                    };
                    AbilityPicker.DisplayCardActions(g, g.Select(Describe).ToList(), mImageCache.GetCardImageOrNull(GameState.Cards[g[0].Card1Id].Info));
                })).ToList());
        }

        private void ShowCardChoice(ChooseCardsRequest request, List<int> chosen)
        {
            // Unless duplicates are allowed, cards already picked drop out of the list.
            List<int> options = request.OptionIds.Where(id => request.AllowDuplicates || !chosen.Contains(id)).ToList();
            ActionPanel.ShowActionList(
                options.Select(CardTitle).Append($"Done ({chosen.Count} chosen)").ToList(),
                options.Select(id => (Action)(() =>
                {
                    var next = chosen.Append(id).ToList();
                    // Reaching MaxToChoose sends at once; otherwise the list is rebuilt with a new
                    // chosen list. With a maximum of 2, the first pick redraws the list and the
                    // second sends.
                    if (next.Count == request.MaxToChoose)
                        SendResponse(new ChooseCardsResponse { ChosenCards = next });
                    else
                        ShowCardChoice(request, next);
                })).Append(() => SendResponse(new ChooseCardsResponse { ChosenCards = chosen })).ToList(),
                options.Select(id => chosen.Count < request.MaxToChoose).Append(chosen.Count >= request.MinToChoose).ToList());
        }

        /// <summary>
        /// Subroutines are picked one after another and Done sends the set; a pick is enabled only
        /// while the request allows one more of its kind.
        /// </summary>
        private void ShowSubroutineChoice(SelectSubroutinesRequest request, List<int> chosen)
        {
            // Single throws unless the request names exactly one card with one list of options.
            List<int> options = request.OptionsPerCard.Single().Except(chosen).ToList();
            // Counts how many of the picks so far fall within the limited set; it stays 0 when
            // there is no set.
            int fromSet = request.MaxBreakSet == null ? 0 : chosen.Count(request.MaxBreakSet.Contains);
            ActionPanel.ShowActionList(
                options.Select(i => "Break: " + GameState.Cards[request.Cards.Single()].Subroutines[i]).Append($"Done ({chosen.Count} chosen)").ToList(),
                options.Select(i => (Action)(() => ShowSubroutineChoice(request, chosen.Append(i).ToList())))
                    .Append(() => SendResponse(SelectSubroutinesResponse.FromRequestAndSubList(request, chosen))).ToList(),
                options.Select(i => chosen.Count < request.Maximum && (request.MaxBreakSet?.Contains(i) != true || fromSet < request.MaxBreaksFromSet))
                    .Append(chosen.Count >= request.Minimum).ToList());
        }

        private string Describe(AvailableActionModel action)
        {
            // An action whose ServerId has no name gets no server text.
            string card = action.Card1Id == -1 ? "" : " " + CardTitle(action.Card1Id);
            string server = GameState.ServerNames.TryGetValue(action.ServerId, out string name) ? " " + name : "";
            return action.Type + card + server;
        }

        private string CardTitle(int id)
        {
            // Ids missing from the shown cards fall back to "card " plus the id.
            return GameState.Cards.TryGetValue(id, out ClientCardInstance card) ? card.Info.Title : "card " + id;
        }

        private void SendAction(AvailableActionModel action)
        {
            SendResponse(new AvailableActionsResponse { ChosenAction = action });
        }

        private void SendResponse(DecisionResponse response)
        {
            // The request is kept here so that a later error message can show it again.
            mAnsweredRequest = PendingRequest;
            PendingRequest = null;
            ActionPanel.Hide();
            TracePanel.Hide();
            AbilityPicker.gameObject.SetActive(false);
            Send(new ClientToServerMessage
            {
                Response = new ClientToServerResponse { ResponseId = mRequestMessageId, Type = response.GetType().Name, Response = response }
            });
        }

        private void Send(ClientToServerMessage msg)
        {
            // Messages travel as JSON text produced by ProtocolJson.
            mConnection.Send(ProtocolJson.Write(msg));
        }
    }
}
