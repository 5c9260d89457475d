/*
 * Reads the ClientGameState handed to Populate afresh on every IMGUI pass, so the only thing kept
 * between passes is the log message list. OnGUI lays out two labels and up to two windows, and
 * GameLogFunc and RunWindowFunc draw those windows' contents as callbacks. SetViewSide decides
 * whether the bottom label describes this side's own wait or names the side that is awaited.
 * AddLogMessages appends to the list the log window draws and pushes its scroll to the end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Debug IMGUI overlay that draws, from the client game state each frame, a one-line card count, the
/// wait text, the game log window and, while a run is on, the run window.
/// </summary>
public class TempMainUI : MonoBehaviour
{
    /// <summary>
    /// Compared against the state's WaitPlayer to choose between GetSubheader and GetWaitMessage;
    /// it holds PlayerSide's default value until SetViewSide runs.
    /// </summary>
    PlayerSide mViewSide;
    private Netrunner.Client.ClientGameState mGameState = null;
    private List<string> mGameLogMessages = new();
    /// <summary>
    /// Fraction of the screen width taken by the log window on the right edge; Awake sets it to
    /// 0.15.
    /// </summary>
    public float WidthPercent;
    public float HeightPercent;

    void Awake()
    {
        WidthPercent = 0.15f;
        HeightPercent = 0.55f;
    }

    public void Populate(Netrunner.Client.ClientGameState gameState)
    {
        mGameState = gameState;

    }

    public void SetViewSide(PlayerSide side){
        mViewSide=side;
    }
    
    void OnGUI()
    {
        // Nothing is drawn until Populate has stored a state.
        if (mGameState == null)
        {
            return;
        }
        
        // Right-hand column: with WidthPercent 0.15 on a 1000px-wide screen it spans x 850..1000,
        // from the top down to 55% of the screen height.
        Rect area = new Rect(Screen.width*(1.0f-WidthPercent), 0, Screen.width*WidthPercent, Screen.height*0.55f);

        int baseLink = mGameState.RunnerBaseLink;
        int usedRunnerMemory = mGameState.UsedRunnerMemory;
        int tags = mGameState.Tags;
        int maxRunnerMemory = mGameState.MaxRunnerMemory;
        int coreDamage = mGameState.CoreDamage;

        int gripCount = mGameState.Grip.Count;
        int runnerCreds = mGameState.RunnerCredits;
        int runnerClicks = mGameState.RunnerRemainingClicks;
        int badPublicity = mGameState.BadPublicity;
        int hqHand = mGameState.HQHand.Count;
        int corpCreds = mGameState.CorpCredits;
        int corpClicks = mGameState.CorpRemainingClicks;

        string miscText = "";
        if(mViewSide==PlayerSide.Corporation){
            miscText += $"Cards:{gripCount}  ";
        }
        if(mViewSide==PlayerSide.Runner){
            miscText += $"Cards:{hqHand}  ";
        }
        // The subheader sits 20px above the bottom edge at 40% of the width, and the footer sits
        // on the top edge at 11% of the width.
        Rect subHeaderRect = new Rect(Screen.width*0.4f, Screen.height - 20, 1000, 20);
        Rect footerRect = new Rect(Screen.width*0.11f, 0, 1000, 20);
        if(mViewSide==PlayerSide.Corporation){
            GUI.Label(footerRect, miscText);
        }else{
            GUI.Label(footerRect, miscText);
        }
        // When this view's side is the one being waited on, the label says what is happening;
        // otherwise it says which side is awaited.
        GUI.Label(subHeaderRect, mGameState.WaitPlayer == mViewSide ? GetSubheader() : GetWaitMessage());
        // Window IDs must differ between windows drawn in the same pass, so the log uses 0 and the
        // run window uses 1.
        GUI.Window(0, area, GameLogFunc, "Game Log");
        if (mGameState.RunServer != null)
        {
            // Same size as the log window and placed directly to its left at x = area.x -
            // area.width; it is drawn only while a run server is set.
            GUI.Window(1, new Rect(area.x - area.width, 0, area.width, area.height), RunWindowFunc, "Run");
        }
    }

    

    void RunWindowFunc(int windowID){
        var options = new [] {GUILayout.Height(Screen.height * 0.075f), GUILayout.MinWidth(Screen.height * 0.075f)};

        // Subroutine labels appear only during an encounter, and BrokenSubroutines is read with
        // the same index as the card's Subroutines, so it needs at least as many entries.
        if (mGameState.RunServer != null && mGameState.EncounterState != EncounterState.None)
        {
            var card = mGameState.EncounteredCard;
            for (int i = 0; i < card.Subroutines.Count; i++)
            {
                if (mGameState.BrokenSubroutines[i])
                {
                    // Green marks a broken subroutine and red an unbroken one.
                    GUI.color = Color.green;
                }
                else
                {
                    GUI.color = Color.red;
                }
                
                GUILayout.Label(String.Format("->{0}", card.Subroutines[i]));
                // GUI.color is global IMGUI state, so it is reset here to keep later controls
                // untinted.
                GUI.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Text shown when this view's side is awaited, checked in the order Discard, TimingWindow,
    /// Click, Trace, PreventionWindow; any other reason, or a Click wait for neither side, gives
    /// "???".
    /// </summary>
    string GetSubheader()
    {
        TurnState turnState = mGameState.TurnState;
        RunState runState = mGameState.RunState;
        PriorityState priorityState = mGameState.PriorityState;
        MatchState matchState = mGameState.MatchState;
        int corpScore = mGameState.CorpScore;
        int runnerScore = mGameState.RunnerScore;

        if (mGameState.WaitReason == WaitReason.Discard)
        {
            return "Discard";
        }

        if (mGameState.WaitReason == WaitReason.TimingWindow)
        {
            return $"Timing Window... {runState} - {turnState}";
        }

        if (mGameState.WaitReason == WaitReason.Click)
        {
            if (mGameState.WaitPlayer == PlayerSide.Corporation)
            {
                return $"Corp is taking actions...";
            }
            else if (mGameState.WaitPlayer == PlayerSide.Runner)
            {
                return $"Runner is taking actions...";
            }
        }

        if (mGameState.WaitReason == WaitReason.Trace)
        {
            return $"Trace";
        }
        else if (mGameState.WaitReason == WaitReason.PreventionWindow)
        {
            return "Prevention Window";
        }

        return "???";
    }

    /// <summary>
    /// Text shown when the other side is awaited; a reason not listed, or a listed reason whose
    /// WaitPlayer matches neither branch, falls through to the generic "Waiting...".
    /// </summary>
    string GetWaitMessage()
    {
        TurnState turnState = mGameState.TurnState;
        RunState runState = mGameState.RunState;
        PriorityState priorityState = mGameState.PriorityState;

        if (mGameState.WaitReason == WaitReason.TimingWindow)
        {
            if (mGameState.WaitPlayer == PlayerSide.Runner)
            {
                return "Waiting for runner to pass...";
            }
            else if (mGameState.WaitPlayer == PlayerSide.Corporation)
            {
                return "Waiting for corp to pass...";
            }
        }
        else if (mGameState.WaitReason == WaitReason.Trace)
        {
            if (mGameState.WaitPlayer == PlayerSide.Runner)
            {
                return "Waiting for runner to trace...";
            }
            else if (mGameState.WaitPlayer == PlayerSide.Corporation)
            {
                return "Waiting for corp to trace...";
            }
        }
        else if (mGameState.WaitReason == WaitReason.JackOut)
        {
            // JackOut, AccessAction and ChooseAccess always name the runner, whatever WaitPlayer
            // holds.
            return "Waiting for runner to jack out or continue...";
        }
        else if (mGameState.WaitReason == WaitReason.AccessAction)
        {
            return "Waiting for runner to act on accessed card...";
        }
        else if (mGameState.WaitReason == WaitReason.ChooseAccess)
        {
            return "Waiting for runner to access card...";
        }
        else if (mGameState.WaitReason == WaitReason.EffectChoice)
        {
            if (mGameState.WaitPlayer == PlayerSide.Runner)
            {
                return "Waiting for runner to make effect choices...";
            }
            else if (mGameState.WaitPlayer == PlayerSide.Corporation)
            {
                return "Waiting for corp to make effect choices...";
            }
        }
        else if (mGameState.WaitReason == WaitReason.Discard)
        {
            if (mGameState.WaitPlayer == PlayerSide.Runner)
            {
                return "Waiting for runner to discard...";
            }
            else if (mGameState.WaitPlayer == PlayerSide.Corporation)
            {
                return "Waiting for corp to discard...";
            }
        }

        return "Waiting...";
    }

    private Vector2 mGameLogScrollPos;

    void GameLogFunc(int windowID)
    {
        // The scroll position is kept in a field between passes, so the user's scrolling persists
        // from frame to frame.
        mGameLogScrollPos = GUILayout.BeginScrollView(mGameLogScrollPos);
        // Every stored message is drawn on every pass, oldest first.
        foreach (var message in mGameLogMessages)
        {
            GUILayout.Label(message);
        }
        GUILayout.EndScrollView();
    }

    public void AddLogMessages(List<string> gameLogEvents)
    {
        // Messages are appended in the order they arrive, and the scroll view clamps the infinite
        // y set below to its lowest position the next time the window is drawn.
        mGameLogMessages.AddRange(gameLogEvents);
        // scroll to the bottom whenever we get new log messages
        mGameLogScrollPos.y = Single.PositiveInfinity;
    }
}
