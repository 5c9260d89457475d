using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does Unity's part for a console program: builds the scene objects for a component, wiring each
/// field Unity serialises (public or [SerializeField]) to a child made for it, and runs the lifecycle.
/// </summary>
public class Scene
{
    private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// How many entries a list field gets.
    /// </summary>
    private const int ListLength = 3;

    /// <summary>
    /// The object a field's object lies in, where it is not its component's own: ActionPanel's
    /// buttons, texts and icons lie in the panels it shows and hides.
    /// </summary>
    private static readonly Dictionary<string, string> mParents = new Dictionary<string, string>
    {
        ["mCreditButton"] = "mBasicActionPanel", ["mDrawButton"] = "mBasicActionPanel", ["mThirdBasicActionButton"] = "mBasicActionPanel",
        ["mOptionButton1"] = "mOptionPanel", ["mOptionButton2"] = "mOptionPanel", ["mOptionButton3"] = "mOptionPanel",
        ["mScrollRect"] = "mActionListPanel", ["mListContentRoot"] = "mScrollRect",
        ["mContinueRunButton"] = "mJackOutContinuePanel", ["mJackOutButton"] = "mJackOutContinuePanel",
        ["mPassButton"] = "mPassPanel", ["mPassInfoText"] = "mPassPanel",
        ["mDangerIcon"] = "mPassPanel", ["mWarningIcon"] = "mPassPanel", ["mDoneIcon"] = "mPassPanel"
    };

    public readonly List<GameObject> Roots = new List<GameObject>();
    private readonly List<MonoBehaviour> mBehaviours = new List<MonoBehaviour>();
    /// <summary>
    /// Behaviours of objects made with Instantiate, awake but not yet started.
    /// </summary>
    private readonly List<MonoBehaviour> mInstantiated = new List<MonoBehaviour>();

    /// <summary>
    /// Every scene has a main camera: here orthographic, above the table and looking down.
    /// </summary>
    public Scene()
    {
        var camera = new GameObject("Main Camera", typeof(Camera));
        camera.transform.position = new Vector3(0, 10, 0);
        camera.transform.rotation = Quaternion.AngleAxis(90, new Vector3(1, 0, 0));
        Roots.Add(camera);
        // As in Unity, a clone wakes at once and starts before its first frame.
        UnityEngine.Object.Instantiated = clone =>
        {
            List<MonoBehaviour> behaviours = clone.transform.GetComponentsInChildren<MonoBehaviour>().ToList();
            Call(behaviours, "Awake");
            mInstantiated.AddRange(behaviours);
        };
    }

    public T Add<T>() where T : Component
    {
        return (T)Add(typeof(T));
    }

    public Component Add(Type type)
    {
        var component = (Component)Make(type, type.Name, null);
        Roots.Add(component.gameObject);
        return component;
    }

    /// <summary>
    /// Awake on every behaviour, then Start, as Unity does before the first frame.
    /// </summary>
    public void Start()
    {
        Call(mBehaviours, "Awake");
        Call(mBehaviours, "Start");
    }

    /// <summary>
    /// One frame: the clock moves on, the objects instantiated since the last frame start, Update
    /// runs, then OnGUI with the given event (a repaint when none); the keys released this frame are
    /// then cleared.
    /// </summary>
    public void Frame(float deltaTime, Event guiEvent = null)
    {
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        List<MonoBehaviour> instantiated = mInstantiated.ToList();
        mInstantiated.Clear();
        Call(instantiated, "Start");
        mBehaviours.AddRange(instantiated);
        Call(mBehaviours, "Update");
        Event.current = guiEvent ?? new Event { type = EventType.Repaint };
        Call(mBehaviours, "OnGUI");
        Input.keysUp.Clear();
    }

    private static void Call(List<MonoBehaviour> behaviours, string method)
    {
        foreach (MonoBehaviour behaviour in behaviours.Where(b => b.gameObject.activeInHierarchy).ToList())
        {
            behaviour.GetType().GetMethod(method, AnyInstance, Type.EmptyTypes)
                ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    /// <summary>
    /// A GameObject named for the field, under parent, holding the component the field's type names
    /// (a plain GameObject or Transform gets a MeshRenderer, as scene objects have); a list gets
    /// ListLength of them.
    /// </summary>
    private object Make(Type type, string name, Transform parent)
    {
        if (type.IsGenericType)
        {
            var list = (IList)Activator.CreateInstance(type);
            for (int i = 0; i < ListLength; i++)
            {
                list.Add(Make(type.GetGenericArguments()[0], name + i, parent));
            }
            return list;
        }

        bool plain = type == typeof(GameObject) || type == typeof(Transform);
        var gameObject = new GameObject(name, plain ? typeof(MeshRenderer) : type);
        gameObject.transform.SetParent(parent);
        if (type == typeof(GameObject))
        {
            return gameObject;
        }

        Component component = gameObject.GetComponents<Component>().First(type.IsInstanceOfType);
        if (component is MonoBehaviour behaviour)
        {
            mBehaviours.Add(behaviour);
        }
        if (component is Button)
        {
            // A button's label, at both paths the project's buttons have it.
            Make(typeof(TextMeshProUGUI), "Text", gameObject.transform);
            Make(typeof(TextMeshProUGUI), "Text", ((Component)Make(typeof(Image), "Image", gameObject.transform)).transform);
        }
        foreach (FieldInfo field in type.GetFields(AnyInstance).Where(IsSceneReference))
        {
            Transform under = mParents.TryGetValue(field.Name, out string holder)
                ? ((Component)type.GetField(holder, AnyInstance).GetValue(component)).transform
                : gameObject.transform;
            field.SetValue(component, Make(field.FieldType, field.Name, under));
        }
        return component;
    }

    private static bool IsSceneReference(FieldInfo field)
    {
        Type type = field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>)
            ? field.FieldType.GetGenericArguments()[0]
            : field.FieldType;
        return (field.IsPublic || field.IsDefined(typeof(SerializeField))) &&
               typeof(UnityEngine.Object).IsAssignableFrom(type);
    }
}
