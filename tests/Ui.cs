using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The Unity stand-in's clock, input and screen are static, as Unity's are.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Reaches what a Scene wired: each field's object is the child named after the field.
/// </summary>
static class Ui
{
    public static T Child<T>(Component owner, string path) => Find(owner, path).GetComponent<T>();

    public static GameObject Go(Component owner, string path) => Find(owner, path).gameObject;

    /// <summary>
    /// The path's first object may lie at any depth, as a scene nests objects in their panels.
    /// </summary>
    private static Transform Find(Component owner, string path)
    {
        string[] names = path.Split('/', 2);
        Transform first = Descendants(owner.transform).First(t => t.name == names[0]);
        return names.Length == 1 ? first : first.Find(names[1]);
    }

    private static IEnumerable<Transform> Descendants(Transform transform) =>
        Enumerable.Range(0, transform.childCount).Select(transform.GetChild).SelectMany(c => Descendants(c).Prepend(c));

    /// <summary>
    /// A player's click: only an interactable button on an active object reacts.
    /// </summary>
    public static void Click(Component owner, string path) => Click(Child<Button>(owner, path));

    public static void Click(Button button)
    {
        if (button.interactable && button.gameObject.activeInHierarchy)
        {
            button.onClick.Invoke();
        }
    }

    public static T Private<T>(object owner, string field) =>
        (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

    public static void SetPrivate(object owner, string field, object value) =>
        owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(owner, value);
}
