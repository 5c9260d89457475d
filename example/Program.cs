using System;
using System.Linq;
using UnityEngine;

// Usage: dotnet run --project example -- [frames]
int frames = args.Length > 0 ? int.Parse(args[0]) : 3;
var scene = new Scene();
// Until the start component exists, every component now in the build is hosted.
foreach (Type type in typeof(ActionPanel).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(MonoBehaviour))).OrderBy(t => t.Name)) scene.Add(type);

foreach (GameObject root in scene.Roots)
{
    Print(root.transform, "");
}

scene.Start();
for (int i = 0; i < frames; i++)
{
    scene.Frame(1 / 60f);
}
Console.WriteLine($"Ran {frames} frames ({Time.time:0.000}s): Awake and Start once, then Update and OnGUI each frame.");

static void Print(Transform transform, string indent)
{
    var components = transform.gameObject.GetComponents<Component>().Select(c => c.GetType().Name);
    Console.WriteLine($"{indent}{transform.gameObject.name} [{string.Join(", ", components)}]");
    for (int i = 0; i < transform.childCount; i++)
    {
        Print(transform.GetChild(i), indent + "  ");
    }
}
