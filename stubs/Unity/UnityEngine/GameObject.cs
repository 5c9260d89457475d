// Stand-in for Unity: the scene objects (Object, GameObject, Component, MonoBehaviour, Transform,
// RectTransform) with plain working behaviour, only the members the project calls plus the
// GameObject constructor, child access and clone hook a scene host needs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Clones the original's GameObject with its children and components; the clone has no parent
        /// and keeps the original's active state.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var clones = new Dictionary<Object, Object>();
            GameObject root = original is GameObject gameObject ? gameObject : ((Component)(Object)original).gameObject;
            GameObject clone = root.Clone(clones);
            foreach (Component copy in clones.Values.OfType<Component>())
            {
                RemapReferences(copy, clones);
            }
            Instantiated?.Invoke(clone);
            return (T)clones[original];
        }

        /// <summary>
        /// The scene host hears of each clone here, so that it runs the clone's lifecycle as Unity does.
        /// </summary>
        public static Action<GameObject> Instantiated;

        /// <summary>
        /// As in Unity, a clone's references to objects inside the cloned hierarchy point at their clones.
        /// </summary>
        private static void RemapReferences(Component copy, Dictionary<Object, Object> clones)
        {
            for (Type type = copy.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(copy);
                    if (value is Object reference && clones.TryGetValue(reference, out Object clone))
                    {
                        field.SetValue(copy, clone);
                    }
                    else if (value is System.Collections.IList list && list.Cast<object>().Any(e => e is Object o && clones.ContainsKey(o)))
                    {
                        var remapped = (System.Collections.IList)Activator.CreateInstance(list.GetType());
                        foreach (object e in list)
                        {
                            remapped.Add(e is Object o && clones.TryGetValue(o, out Object c) ? c : e);
                        }
                        field.SetValue(copy, remapped);
                    }
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        private bool mActiveSelf = true;

        /// <summary>
        /// A Transform type among the components (a RectTransform for UI) takes the place of the
        /// plain Transform every object has.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform);
            AddComponent(transformType);
            foreach (Type type in components.Where(t => t != transformType))
            {
                AddComponent(type);
            }
        }

        public Transform transform => (Transform)mComponents[0];
        public bool activeSelf => mActiveSelf;
        public bool activeInHierarchy => mActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            mActiveSelf = value;
        }

        public T GetComponent<T>()
        {
            return mComponents.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return mComponents.OfType<T>().ToArray();
        }

        private Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.mGameObject = this;
            mComponents.Add(component);
            return component;
        }

        internal GameObject Clone(Dictionary<Object, Object> clones)
        {
            var copy = new GameObject(name) { mActiveSelf = mActiveSelf };
            clones[this] = copy;
            copy.mComponents.Clear();
            foreach (Component component in mComponents)
            {
                Component componentCopy = component.CloneTo(copy);
                clones[component] = componentCopy;
                copy.mComponents.Add(componentCopy);
            }
            foreach (Transform child in transform.mChildren)
            {
                child.gameObject.Clone(clones).transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject => mGameObject;
        public Transform transform => mGameObject.transform;

        public override string name
        {
            get => mGameObject.name;
            set => mGameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return mGameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        /// <summary>
        /// Depth first from this object; as in Unity, only objects active in the hierarchy are
        /// searched.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            if (mGameObject.activeInHierarchy)
            {
                transform.CollectActive(found);
            }
            return found.ToArray();
        }

        /// <summary>
        /// A copy of this component for a cloned object; fields are copied as they stand.
        /// </summary>
        internal virtual Component CloneTo(GameObject gameObject)
        {
            var copy = (Component)MemberwiseClone();
            copy.mGameObject = gameObject;
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>
    /// Position, rotation and scale are held as they are set; parents do not move their children.
    /// </summary>
    public class Transform : Component
    {
        private Transform mParent;
        internal List<Transform> mChildren = new List<Transform>();

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent => mParent;
        public int childCount => mChildren.Count;

        public Transform GetChild(int index)
        {
            return mChildren[index];
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>
        /// Values are not relative to the parent here, so worldPositionStays changes nothing.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            mParent?.mChildren.Remove(this);
            mParent = parent;
            parent?.mChildren.Add(this);
        }

        /// <summary>
        /// Follows a '/'-separated path of child names, inactive children included; null when a name
        /// is missing.
        /// </summary>
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string name in path.Split('/'))
            {
                found = found?.mChildren.FirstOrDefault(c => c.gameObject.name == name);
            }
            return found;
        }

        /// <summary>
        /// Turns about an axis in local space.
        /// </summary>
        public void Rotate(Vector3 axis, float angle)
        {
            rotation = rotation * Quaternion.AngleAxis(angle, axis);
        }

        internal void CollectActive<T>(List<T> found)
        {
            found.AddRange(gameObject.GetComponents<T>());
            foreach (Transform child in mChildren.Where(c => c.gameObject.activeSelf))
            {
                child.CollectActive(found);
            }
        }

        internal override Component CloneTo(GameObject gameObject)
        {
            var copy = (Transform)base.CloneTo(gameObject);
            copy.mParent = null;
            copy.mChildren = new List<Transform>();
            return copy;
        }
    }

    /// <summary>
    /// Anchors are not modelled: the size set along an axis is the sizeDelta.
    /// </summary>
    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 sizeDelta { get; set; }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 sizeDelta = this.sizeDelta;
            if (axis == Axis.Horizontal)
            {
                sizeDelta.x = size;
            }
            else
            {
                sizeDelta.y = size;
            }
            this.sizeDelta = sizeDelta;
        }
    }
}
