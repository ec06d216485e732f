// Stand-in for the Unity engine (UnityEngine): objects, components, the hierarchy and coroutines,
// with only the members the game's scripts call. Engine.cs runs them the way Unity would.
//
// The scene and the prefabs are not written. What they would hold is made on demand:
// - GetComponent<T>, GetComponentInChildren<T> and GetComponentInParent<T> add a T where there is
//   none, and Transform.Find makes a missing path of children;
// - each public field left null, when such a component is added or when any component wakes, gets
//   what Unity's serializer would leave (string "", an empty array or list, a new serializable
//   object), and each GameObject or component reference gets a new blank child object named after
//   the field, holding that component (AddComponent on an inactive object leaves time to set the
//   fields first, as the scene would);
// - GetComponents, GetComponentsInChildren and FindObjectsOfType return only what exists.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal string objectName = string.Empty;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal bool destroyPending;

        public string name
        {
            get
            {
                Component component = this as Component;
                return (object)component != null && (object)component.gameObject != null ? component.gameObject.name : objectName;
            }
            set
            {
                Component component = this as Component;
                if ((object)component != null && (object)component.gameObject != null) component.gameObject.name = value;
                else objectName = value;
            }
        }

        static bool IsNull(Object o)
        {
            return (object)o == null || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if ((object)o == null && other != null) return false;
            return this == o;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Engine.Clone(original);
        }

        public static void Destroy(Object obj)
        {
            Engine.Destroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // One scene: nothing is ever unloaded.
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.FindObjectsOfType<T>();
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool active = true;
        [NonSerialized] readonly Transform ownTransform;

        public GameObject(string name)
        {
            objectName = name;
            ownTransform = (Transform)Engine.AddComponent(this, typeof(RectTransform));
            Engine.Register(this);
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !active) return false;
                Transform parent = (object)ownTransform == null ? null : ownTransform.parentTransform;
                return (object)parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            Engine.SetActive(this, value);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)Engine.AddComponent(this, typeof(T));
        }

        internal Component Find(Type type)
        {
            foreach (Component component in components)
            {
                if (!component.destroyed && type.IsInstanceOfType(component)) return component;
            }
            return null;
        }

        /// <summary>The component of that type, or a new one holding what the prefab would.</summary>
        internal Component FindOrAdd(Type type)
        {
            Component found = Find(type);
            if (found != null) return found;
            found = Engine.AddComponent(this, type);
            Engine.Fill(found);
            return found;
        }

        public T GetComponent<T>()
        {
            return (T)(object)FindOrAdd(typeof(T));
        }

        public T GetComponentInChildren<T>()
        {
            Component found = Find(typeof(T)) ?? FindInActiveChildren(typeof(T));
            return (T)(object)(found ?? FindOrAdd(typeof(T)));
        }

        Component FindInActiveChildren(Type type)
        {
            foreach (Transform child in ownTransform.children)
            {
                if (!child.gameObject.activeInHierarchy) continue;
                Component found = child.gameObject.Find(type) ?? child.gameObject.FindInActiveChildren(type);
                if (found != null) return found;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            CollectActive(found);
            return found.ToArray();
        }

        void CollectActive<T>(List<T> found)
        {
            if (!activeInHierarchy) return;
            foreach (Component component in components)
            {
                if (!component.destroyed && component is T) found.Add((T)(object)component);
            }
            foreach (Transform child in ownTransform.children)
            {
                child.gameObject.CollectActive(found);
            }
        }

        public T GetComponentInParent<T>()
        {
            // Components on inactive objects are found too, unlike Unity's default, which skips
            // inactive objects.
            for (Transform t = ownTransform; (object)t != null; t = t.parentTransform)
            {
                Component found = t.gameObject.Find(typeof(T));
                if (found != null) return (T)(object)found;
            }
            return GetComponent<T>();
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;
        [NonSerialized] internal bool filled;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return owner.GetComponentsInChildren<T>();
        }

        public T GetComponentInParent<T>()
        {
            return owner.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledState = true;

        public bool enabled
        {
            get { return enabledState; }
            set { Engine.SetEnabled(this, value); }
        }

        public bool isActiveAndEnabled
        {
            get { return awoken && enabledState && owner.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.StopCoroutines(this, routine, null);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.StopCoroutines(this, null, routine);
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this, null, null);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Coroutine invoke = Engine.StartCoroutine(this, Engine.Repeat(this, methodName, time, repeatRate));
            if (invoke != null) invoke.keepWhenInactive = true;
        }
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// A plain field not tied to the parent, unlike Unity, where position is the world position
        /// worked out through all parents.
        /// </summary>
        public Vector3 position;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>
        /// worldPositionStays is ignored and nothing moves, while Unity, when it is true, changes
        /// the local position so the world position stays the same.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Engine.SetParent(this, parent);
        }

        public int childCount
        {
            get { return children.Count; }
        }

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException, where Unity throws
        /// a UnityException.
        /// </summary>
        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (!child.destroyed && child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if ((object)next == null)
                {
                    next = new GameObject(part).transform;
                    next.SetParent(current, false);
                }
                current = next;
            }
            return current;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        float depth;

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(anchoredPosition.x, anchoredPosition.y, depth); }
            set
            {
                anchoredPosition = new Vector2(value.x, value.y);
                depth = value.z;
            }
        }

        /// <summary>
        /// Anchors are not modelled, so the size always equals sizeDelta, while in Unity that holds
        /// only when the anchors meet and otherwise the parent's size adds in.
        /// </summary>
        public Rect rect
        {
            get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
        }

        public Vector2 offsetMin
        {
            get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
            set
            {
                Vector2 current = offsetMin;
                float dx = value.x - current.x;
                float dy = value.y - current.y;
                sizeDelta = new Vector2(sizeDelta.x - dx, sizeDelta.y - dy);
                anchoredPosition = new Vector2(anchoredPosition.x + dx * (1f - pivot.x), anchoredPosition.y + dy * (1f - pivot.y));
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta = new Vector2(size, sizeDelta.y);
            else sizeDelta = new Vector2(sizeDelta.x, size);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal bool keepWhenInactive;
        internal bool atEndOfFrame;
        internal int resumeFrame;
        internal double resumeTime;
        internal Coroutine waitingOn;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
