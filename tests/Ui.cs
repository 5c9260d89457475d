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
    public static T Child<T>(Component owner, string path) => owner.transform.Find(path).GetComponent<T>();

    public static GameObject Go(Component owner, string path) => owner.transform.Find(path).gameObject;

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
