// Stand-in for Unity's player loop: what the engine does with the game's scripts, as far as they
// rely on it. Each Frame() advances game time by one fixed step and runs, in Unity's order: Start
// of new components, Update, the DOTween stand-in's tweens, coroutines, LateUpdate, the coroutines
// waiting for the end of the frame, then the objects destroyed in that frame go. An exception in
// any of these is logged and the loop goes on. The host example and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame adds exactly this fixed amount of game time, unlike Unity, where the time
        /// between frames follows the real frame rate and varies from frame to frame.
        /// </summary>
        public const float DeltaTime = 0.05f;

        /// <summary>The Resources folder that Resources.Load reads; by default the one beside the program.</summary>
        public static string resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Set by Application.Quit: the host stops its loop.</summary>
        public static bool quitRequested;

        internal static double time;
        internal static int frame;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        static readonly System.Collections.Concurrent.ConcurrentQueue<Action> posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();
        static int suspended;

        /// <summary>Runs one frame of fixed game time.</summary>
        public static void Frame()
        {
            frame++;
            time += DeltaTime;
            keysDown.Clear();
            keysDown.UnionWith(keysPressed);
            keysPressed.Clear();

            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.started && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    IEnumerator routine = Send(behaviour, "Start") as IEnumerator;
                    if (routine != null) StartCoroutine(behaviour, routine);
                }
            }
            Action callback;
            while (posted.TryDequeue(out callback)) Run(callback);
            SendToRunning("Update");
            DG.Tweening.Tween.UpdateAll(DeltaTime);

            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && !coroutine.atEndOfFrame && coroutine.waitingOn == null
                    && frame >= coroutine.resumeFrame && time + 1e-6 >= coroutine.resumeTime)
                {
                    Step(coroutine);
                }
            }
            SendToRunning("LateUpdate");
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && coroutine.atEndOfFrame)
                {
                    coroutine.atEndOfFrame = false;
                    Step(coroutine);
                }
            }

            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
            keysDown.Clear();
        }

        internal static int requestsInFlight;

        /// <summary>Whether an HTTP request or download is still waiting for its answer.</summary>
        public static bool NetworkBusy
        {
            get { return requestsInFlight > 0; }
        }

        /// <summary>Runs the action on the frame loop, from any thread, as the next frame begins its Update.</summary>
        internal static void Post(Action action)
        {
            posted.Enqueue(action);
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Runs frames until that much game time has passed.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / DeltaTime - 1e-4);
            for (int i = 0; i < frames && !quitRequested; i++) Frame();
        }

        /// <summary>Presses a key for the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            keysPressed.Add(key);
        }

        internal static bool IsKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        /// <summary>Sends a message, such as OnApplicationFocus, to every active component that has it.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.isActiveAndEnabled) Send(behaviour, message, args);
            }
        }

        /// <summary>Ends the scene: every object goes, and time, input and PlayerPrefs start again.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) MarkDestroyed(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            posted.Clear();
            requestsInFlight = 0;
            keysDown.Clear();
            keysPressed.Clear();
            DG.Tweening.Tween.UpdateAll(-1f);
            PlayerPrefs.Forget();
            Resources.Forget();
            Random.Reseed();
            QualitySettings.level = 0;
            time = 0;
            frame = 0;
            quitRequested = false;
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component component in go.components) component.destroyed = true;
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        // ---------------------------------------------------------------- messages

        static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            string key = type.FullName + "." + name + "/" + argCount;
            MethodInfo method;
            if (messages.TryGetValue(key, out method)) return method;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == argCount)
                    {
                        method = m;
                        break;
                    }
                }
                if (method != null) break;
            }
            messages[key] = method;
            return method;
        }

        internal static object Send(Component component, string message, params object[] args)
        {
            if (!(component is MonoBehaviour)) return null;
            MethodInfo method = FindMessage(component.GetType(), message, args.Length);
            if (method == null) return null;
            try
            {
                return method.Invoke(component, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        static void SendToRunning(string message)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.started && !behaviour.destroyed && behaviour.isActiveAndEnabled) Send(behaviour, message);
            }
        }

        // ---------------------------------------------------------------- lifecycle

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (suspended == 0)
            {
                foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    // Only the first type named by each RequireComponent is added here, while
                    // Unity's attribute can name up to three types and adds every one of them.
                    go.FindOrAdd(require.m_Type0);
                }
            }
            Component component = (Component)Activator.CreateInstance(type);
            component.owner = go;
            go.components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null) behaviours.Add(behaviour);
            if (suspended == 0 && go.activeInHierarchy) Wake(component);
            return component;
        }

        static void Wake(Component component)
        {
            component.awoken = true;
            if (!(component is MonoBehaviour)) return;
            Fill(component);
            Send(component, "Awake");
            if (!component.destroyed && ((Behaviour)component).enabledState && component.gameObject.activeInHierarchy)
            {
                Send(component, "OnEnable");
            }
        }

        internal static void SetEnabled(Behaviour behaviour, bool value)
        {
            if (behaviour.enabledState == value) return;
            behaviour.enabledState = value;
            if (behaviour.awoken && behaviour.gameObject.activeInHierarchy)
            {
                Send(behaviour, value ? "OnEnable" : "OnDisable");
            }
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.active == value) return;
            bool before = go.activeInHierarchy;
            go.active = value;
            if (before != go.activeInHierarchy) ChangeActivity(go, !before);
        }

        internal static void SetParent(Transform child, Transform parent)
        {
            GameObject go = child.gameObject;
            bool before = go.activeInHierarchy;
            if ((object)child.parentTransform != null) child.parentTransform.children.Remove(child);
            child.parentTransform = parent;
            if ((object)parent != null) parent.children.Add(child);
            if (suspended == 0 && before != go.activeInHierarchy) ChangeActivity(go, !before);
        }

        static void ChangeActivity(GameObject go, bool nowActive)
        {
            foreach (Component component in go.components.ToArray())
            {
                if (component.destroyed) continue;
                if (nowActive)
                {
                    if (!component.awoken) Wake(component);
                    else if (component is MonoBehaviour && ((Behaviour)component).enabledState) Send(component, "OnEnable");
                }
                else
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour == null) continue;
                    if (behaviour.awoken && behaviour.enabledState) Send(behaviour, "OnDisable");
                    foreach (Coroutine coroutine in coroutines.ToArray())
                    {
                        if (coroutine.owner == behaviour && !coroutine.keepWhenInactive) Finish(coroutine);
                    }
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.active) ChangeActivity(child.gameObject, nowActive);
            }
        }

        internal static void Destroy(Object obj)
        {
            if ((object)obj == null || obj.destroyed || obj.destroyPending) return;
            obj.destroyPending = true;
            destroyQueue.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component component in go.components.ToArray()) DestroyComponent(component);
                Transform parent = go.transform.parentTransform;
                if ((object)parent != null) parent.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
                return;
            }
            Component single = obj as Component;
            if (single != null)
            {
                DestroyComponent(single);
                single.gameObject.components.Remove(single);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && !behaviour.destroyed)
            {
                if (behaviour.awoken && behaviour.enabledState && behaviour.gameObject.activeInHierarchy) Send(behaviour, "OnDisable");
                if (behaviour.awoken) Send(behaviour, "OnDestroy");
                foreach (Coroutine coroutine in coroutines.ToArray())
                {
                    if (coroutine.owner == behaviour) Finish(coroutine);
                }
                behaviours.Remove(behaviour);
            }
            component.destroyed = true;
        }

        internal static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in objects)
            {
                if (!go.activeInHierarchy) continue;
                // Only components are matched against T, so asking for GameObject gives an empty
                // array in this stub, where Unity's FindObjectsOfType returns the GameObjects
                // themselves.
                foreach (Component component in go.components)
                {
                    T match = component as T;
                    if (match != null && !component.destroyed) found.Add(match);
                }
            }
            return found.ToArray();
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine();
            coroutine.owner = owner;
            coroutine.routine = routine;
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        static void Step(Coroutine coroutine)
        {
            object current;
            try
            {
                if (!coroutine.routine.MoveNext())
                {
                    Finish(coroutine);
                    return;
                }
                current = coroutine.routine.Current;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish(coroutine);
                return;
            }
            if (coroutine.done) return;

            // Any yielded value other than WaitForSeconds, WaitForEndOfFrame, a Coroutine or an
            // IEnumerator just resumes on the next frame. So yield instructions that Unity waits
            // on in their own way, such as WaitForFixedUpdate or an AsyncOperation, act here like
            // yield return null.
            coroutine.resumeFrame = frame + 1;
            coroutine.resumeTime = 0;
            WaitForSeconds seconds = current as WaitForSeconds;
            Coroutine nested = current as Coroutine;
            IEnumerator enumerator = current as IEnumerator;
            if (seconds != null)
            {
                coroutine.resumeTime = time + seconds.seconds;
            }
            else if (current is WaitForEndOfFrame)
            {
                coroutine.atEndOfFrame = true;
            }
            else if (nested != null || enumerator != null)
            {
                if (nested == null) nested = StartCoroutine(coroutine.owner, enumerator);
                if (nested != null && !nested.done) coroutine.waitingOn = nested;
            }
        }

        static void Finish(Coroutine coroutine)
        {
            if (coroutine.done) return;
            coroutine.done = true;
            coroutines.Remove(coroutine);
            foreach (Coroutine waiting in coroutines.ToArray())
            {
                if (waiting.waitingOn == coroutine)
                {
                    waiting.waitingOn = null;
                    Step(waiting);
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, Coroutine which)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.owner != owner) continue;
                if (routine != null && coroutine.routine != routine) continue;
                if (which != null && coroutine != which) continue;
                if (routine == null && which == null && coroutine.keepWhenInactive) continue;
                coroutine.done = true;
                coroutines.Remove(coroutine);
            }
        }

        internal static IEnumerator Repeat(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            yield return new WaitForSeconds(time);
            while (true)
            {
                Send(owner, methodName);
                yield return new WaitForSeconds(repeatRate);
            }
        }

        // ---------------------------------------------------------------- what the scene would hold

        static bool IsOwnType(Type type)
        {
            return type.Assembly != typeof(Engine).Assembly && type.Assembly != typeof(object).Assembly;
        }

        /// <summary>Gives each public field left null what Unity's serializer would leave.</summary>
        internal static void Fill(Component component)
        {
            if (component.filled || !(component is MonoBehaviour)) return;
            component.filled = true;
            for (Type type = component.GetType(); IsOwnType(type); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.GetValue(component) != null) continue;
                    Type fieldType = field.FieldType;
                    object value = null;
                    if (fieldType == typeof(string))
                    {
                        value = string.Empty;
                    }
                    else if (fieldType.IsArray)
                    {
                        value = Array.CreateInstance(fieldType.GetElementType(), 0);
                    }
                    else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        value = Activator.CreateInstance(fieldType);
                    }
                    else if (fieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract))
                    {
                        // Unity leaves an unassigned GameObject or component field null, but this
                        // stub builds a child object named after the field under the component's
                        // transform. The field then gets that child, its transform or a component
                        // added to it. For example, a public Transform field named target left
                        // null gets a new child called target and that child's transform.
                        GameObject child = new GameObject(field.Name);
                        child.transform.SetParent(component.transform, false);
                        if (fieldType == typeof(GameObject)) value = child;
                        else if (typeof(Transform).IsAssignableFrom(fieldType)) value = child.transform;
                        else value = child.FindOrAdd(fieldType);
                    }
                    else if (fieldType.IsClass && fieldType.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(fieldType)
                        && fieldType.Assembly != typeof(object).Assembly && fieldType.GetConstructor(Type.EmptyTypes) != null)
                    {
                        value = Activator.CreateInstance(fieldType);
                    }
                    if (value != null) field.SetValue(component, value);
                }
            }
        }

        // ---------------------------------------------------------------- Instantiate

        internal static Object Clone(Object original)
        {
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (go == null && component == null)
            {
                // Unity's Instantiate copies an object such as a ScriptableObject through its
                // serialized fields, so nested lists and serializable classes get their own
                // copies. Here MemberwiseClone is shallow, so the copy shares those references
                // with the original.
                Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.destroyed = false;
                return copy;
            }
            GameObject source = go ?? component.gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone;
            suspended++;
            try
            {
                clone = CreateCopy(source, map);
                clone.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    if (pair.Key is Component) CopyFields((Component)pair.Key, (Component)pair.Value, map);
                }
            }
            finally
            {
                suspended--;
            }
            WakeTree(clone);
            return go != null ? (Object)clone : map[component];
        }

        static GameObject CreateCopy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.active = source.active;
            map[source] = copy;
            foreach (Component component in source.components)
            {
                if (component.destroyed) continue;
                map[component] = component is Transform ? copy.transform : AddComponent(copy, component.GetType());
            }
            foreach (Transform child in source.transform.children)
            {
                if (child.destroyed) continue;
                GameObject childCopy = CreateCopy(child.gameObject, map);
                SetParent(childCopy.transform, copy.transform);
            }
            return copy;
        }

        static void WakeTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component component in go.components.ToArray())
            {
                if (!component.awoken && !component.destroyed) Wake(component);
            }
            foreach (Transform child in go.transform.children.ToArray()) WakeTree(child.gameObject);
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                bool own = IsOwnType(type);
                // For the game's own types only public fields are copied. A private field that
                // Unity would serialize through SerializeField therefore keeps its initializer
                // value in the clone, where Unity's Instantiate would copy it. On engine and
                // library base types, private fields are copied as well.
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | (own ? 0 : BindingFlags.NonPublic);
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    // UnityEvent fields are skipped, so a clone keeps whatever listeners its own
                    // constructor or field initializer gave it. Unity copies an event's persistent
                    // listeners along with the other serialized fields.
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly || typeof(Events.UnityEventBase).IsAssignableFrom(field.FieldType)) continue;
                    object value;
                    if (CopyValue(field.GetValue(from), map, out value)) field.SetValue(to, value);
                }
            }
            to.filled = from.filled;
        }

        static bool CopyValue(object value, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            if (value == null || value is string || value.GetType().IsValueType) return true;
            Object obj = value as Object;
            if ((object)obj != null)
            {
                Object mapped;
                if (map.TryGetValue(obj, out mapped)) copy = mapped;
                return true;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array newArray = (Array)array.Clone();
                for (int i = 0; i < newArray.Length; i++)
                {
                    object element;
                    CopyValue(array.GetValue(i), map, out element);
                    newArray.SetValue(element, i);
                }
                copy = newArray;
                return true;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object element;
                    CopyValue(item, map, out element);
                    list.Add(element);
                }
                copy = list;
                return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
            {
                // This copy is shallow: lists, arrays and objects inside the serializable class
                // stay shared with the original, and references in it to objects of the copied
                // tree still point at the originals. Unity's Instantiate copies nested
                // serializable data by value and remaps such references to the copies.
                copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
                return true;
            }
            return false;
        }
    }
}
