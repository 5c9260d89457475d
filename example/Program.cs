/*
 * Runs the game scene headless from the command line. It turns key=value arguments into settings
 * for GameStartup, prints the object tree the Scene built, then runs a fixed number of frames.
 * Each frame advances the scene and prints any newly pending decision request with both sides'
 * credits and clicks. While a request waits, it presses the next queued button. A key given twice
 * makes ToDictionary throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Netrunner.Protocol;
using UnityEngine;
using UnityEngine.UI;

// Usage: dotnet run --project example -- [frames=N] [mode=StartupMode] [host=H] [port=P] [corp=a;b] [runner=a;b]
//        [clicks=name*count,...]: while a request waits, each click goes to the button with that object name or label.
Dictionary<string, string> options = args.Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a[1]);
// Three frames unless frames=N is given.
int frames = int.Parse(options.GetValueOrDefault("frames", "3"));
// Each entry is name*count or a bare name, which counts once: clicks=Pass*2,OK queues Pass, Pass,
// OK, and no clicks option leaves the queue empty.
var clicks = new Queue<string>(options.GetValueOrDefault("clicks", "").Split(',', StringSplitOptions.RemoveEmptyEntries)
    .SelectMany(c => Enumerable.Repeat(c.Split('*')[0], c.Contains('*') ? int.Parse(c.Split('*')[1]) : 1)));
var scene = new Scene();
var start = scene.Add<GameStartup>();
scene.Add<TempSpawnCardUI>();
scene.Add<Rotate>();
// Enum.Parse throws for a name that is not a StartupMode member.
start.Mode = Enum.Parse<StartupMode>(options.GetValueOrDefault("mode", "HostServerInProcess"));
// Omitted host and port keep the values already on GameStartup.
start.ServerHost = options.GetValueOrDefault("host", start.ServerHost);
start.ServerPort = int.Parse(options.GetValueOrDefault("port", start.ServerPort.ToString()));
// Each ';' becomes a newline, so corp=a;b gives two deck lines; when omitted the deck text is
// empty.
start.TestGeneratorSettings.CorpDeck = options.GetValueOrDefault("corp", "").Replace(';', '\n');
start.TestGeneratorSettings.RunnerDeck = options.GetValueOrDefault("runner", "").Replace(';', '\n');

// Printed before Start, so this is the tree as Scene wired it, with each level indented two
// spaces.
foreach (GameObject root in scene.Roots)
{
    Print(root.transform, "");
}

scene.Start();
// Remembers the request already printed, so a request that stays pending over several frames is
// reported only once.
DecisionRequest shown = null;
for (int i = 0; i < frames; i++)
{
    scene.Frame(1 / 60f);
    // A frame takes its time, so that messages over TCP can arrive between frames.
    Thread.Sleep(16);
    var state = start.Client?.GameState;
    if (start.Client?.PendingRequest != null && start.Client.PendingRequest != shown)
    {
        shown = start.Client.PendingRequest;
        Console.WriteLine($"frame {i}: {shown.GetType().Name} for {shown.DecidingPlayer}; corp {state.CorpCredits} credits {state.CorpRemainingClicks} clicks, runner {state.RunnerCredits} credits {state.RunnerRemainingClicks} clicks");
    }
    // Looks only while clicks remain and a request is pending. It takes the first active,
    // interactable button across all roots whose object name or any label text equals the queue
    // head. If none matches, the click stays queued and is retried next frame.
    Button button = clicks.Count == 0 || start.Client?.PendingRequest == null ? null : scene.Roots.SelectMany(r => r.transform.GetComponentsInChildren<Button>())
        .FirstOrDefault(b => b.interactable && b.gameObject.activeInHierarchy && (b.name == clicks.Peek() || b.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.text == clicks.Peek())));
    if (button != null)
    {
        Console.WriteLine($"frame {i}: click {clicks.Dequeue()}");
        button.onClick.Invoke();
    }
}
// Time.time is the sum of the frame deltas: 3 frames of 1/60 s print 0.050s.
Console.WriteLine($"Ran {frames} frames ({Time.time:0.000}s): Awake and Start once, then Update and OnGUI each frame.");

// Depth-first: prints an object and its component type names, then each child one level deeper.
static void Print(Transform transform, string indent)
{
    var components = transform.gameObject.GetComponents<Component>().Select(c => c.GetType().Name);
    Console.WriteLine($"{indent}{transform.gameObject.name} [{string.Join(", ", components)}]");
    for (int i = 0; i < transform.childCount; i++)
    {
        Print(transform.GetChild(i), indent + "  ");
    }
}
