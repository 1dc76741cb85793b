// Stand-in for the engine's player loop, object registry, lifecycle calls, serializer and
// Instantiate (UnityEngine). The start runs Engine.Run(); tests step it with Engine.Step().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal const string DontDestroyOnLoadScene = "DontDestroyOnLoad";
        /// <summary>
        /// Nested [Serializable] classes stop at depth 7 here; Unity's serializer allows 10 levels.
        /// </summary>
        private const int SerializationDepthLimit = 7;
        private static readonly object NextFrame = new object();

        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<Object> looseObjects = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly List<KeyValuePair<float, Object>> delayedDestroy = new List<KeyValuePair<float, Object>>();
        private static readonly List<Component> deferred = new List<Component>();
        private static readonly Dictionary<(Type, string), MethodInfo> lifecycleCache = new Dictionary<(Type, string), MethodInfo>();
        private static int deferDepth;

        internal static string SceneForNewObjects = "";

        /// <summary>True while the player loop runs (between Run's start and quit).</summary>
        public static bool IsRunning { get; private set; }

        /// <summary>The thread that runs the frames.</summary>
        public static Thread MainThread { get; private set; } = Thread.CurrentThread;

        // The object lists are read from other threads too (a device's initialization finds the
        // scene's singletons), so they are changed and read under their own locks, as snapshots.
        internal static void Register(GameObject go)
        {
            lock (gameObjects) gameObjects.Add(go);
        }

        internal static void RegisterLoose(Object o)
        {
            lock (looseObjects) looseObjects.Add(o);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            lock (gameObjects) return gameObjects.Where(g => !g.destroyed).ToArray();
        }

        internal static IEnumerable<Object> LooseObjects()
        {
            lock (looseObjects) return looseObjects.Where(o => !o.destroyed).ToArray();
        }

        private static IEnumerable<MonoBehaviour> Behaviours()
        {
            return LiveGameObjects().SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray());
        }

        // ---- Player loop -------------------------------------------------------------------

        /// <summary>Runs frames at Application.targetFrameRate until Application.Quit().</summary>
        public static void Run()
        {
            MainThread = Thread.CurrentThread;
            IsRunning = true;
            try
            {
                while (!Application.quitRequested)
                {
                    var watch = Stopwatch.StartNew();
                    Step();
                    // With targetFrameRate at -1, this loop paces at 60 frames a second and never
                    // reads QualitySettings.vSyncCount; a Unity desktop player then runs as fast
                    // as it can, and a nonzero vSyncCount overrides targetFrameRate.
                    int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                    int wait = (int)(1000.0 / rate - watch.Elapsed.TotalMilliseconds);
                    if (wait > 0)
                    {
                        Thread.Sleep(wait);
                    }
                }
            }
            finally
            {
                IsRunning = false;
            }
        }

        /// <summary>Runs the given number of frames on the calling thread.</summary>
        public static void Step(int frames = 1)
        {
            MainThread = Thread.CurrentThread;
            for (int i = 0; i < frames && !Application.quitRequested; i++)
            {
                Frame();
            }
        }

        /// <summary>Runs frames until the condition holds or the frame budget is spent; returns the condition.</summary>
        public static bool StepUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                Step();
            }
            return condition();
        }

        /// <summary>Destroys every object and clears the loop's state, as a new process would have it.</summary>
        public static void Reset()
        {
            foreach (GameObject go in LiveGameObjects())
            {
                if (!go.destroyed && go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            lock (gameObjects) gameObjects.Clear();
            lock (looseObjects) looseObjects.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            delayedDestroy.Clear();
            deferred.Clear();
            deferDepth = 0;
            SceneManager.ResetScenes();
            Application.ResetState();
            Time.ResetTime();
        }

        private static void Frame()
        {
            Time.BeginFrame();
            SceneManager.ProcessPendingLoads();

            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.destroyed && mb.awoken && mb.enableCalled && !mb.started)
                {
                    mb.started = true;
                    object result = CallLifecycle(mb, "Start");
                    if (result is IEnumerator routine)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }

            // FixedUpdate runs exactly once per frame, whatever Time.fixedDeltaTime is, and OnGUI
            // runs once; Unity runs FixedUpdate as many times as fixed steps fit in the elapsed
            // time, possibly zero, and calls OnGUI once per GUI event, often several times a
            // frame.
            RunPhase("FixedUpdate");
            RunPhase("Update");
            ResumeCoroutines(false);
            RunPhase("LateUpdate");
            RunPhase("OnGUI");
            ResumeCoroutines(true);

            InputSystem.Keyboard.AdvanceFrame();

            foreach (var entry in delayedDestroy.ToArray())
            {
                if (entry.Key <= Time.time)
                {
                    delayedDestroy.Remove(entry);
                    pendingDestroy.Add(entry.Value);
                }
            }
            foreach (Object o in pendingDestroy.ToArray())
            {
                DestroyNow(o);
            }
            pendingDestroy.Clear();
        }

        private static void RunPhase(string method)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.destroyed && mb.started && mb.enableCalled)
                {
                    CallLifecycle(mb, method);
                }
            }
        }

        internal static object CallLifecycle(MonoBehaviour mb, string method)
        {
            MethodInfo m = FindLifecycle(mb.GetType(), method);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return null;
        }

        private static MethodInfo FindLifecycle(Type type, string method)
        {
            lock (lifecycleCache)
            {
                if (lifecycleCache.TryGetValue((type, method), out MethodInfo cached))
                {
                    return cached;
                }
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (found != null)
                    {
                        break;
                    }
                }
                lifecycleCache[(type, method)] = found;
                return found;
            }
        }

        /// <summary>Calls a message on one behaviour: a method taking the value, or else one taking
        /// nothing. False when the behaviour has neither.</summary>
        internal static bool CallMessage(MonoBehaviour mb, string method, object value)
        {
            MethodInfo m = null;
            for (Type t = mb.GetType(); m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == method && x.GetParameters().Length == 1 && (value == null || x.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                    .FirstOrDefault();
            }
            if (m == null)
            {
                if (FindLifecycle(mb.GetType(), method) == null)
                {
                    return false;
                }
                CallLifecycle(mb, method);
                return true;
            }
            try
            {
                m.Invoke(mb, new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        /// <summary>Calls a message (such as OnApplicationQuit) on every live behaviour.</summary>
        public static void Broadcast(string method)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.destroyed)
                {
                    CallLifecycle(mb, method);
                }
            }
        }

        /// <summary>Calls a one-argument message (such as OnApplicationFocus) on every live behaviour.</summary>
        public static void Broadcast(string method, object argument)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                MethodInfo m = null;
                for (Type t = mb.GetType(); m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { argument.GetType() }, null);
                }
                try
                {
                    m?.Invoke(mb, new[] { argument });
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        // ---- Lifecycle -----------------------------------------------------------------------

        internal static void BeginDeferred()
        {
            deferDepth++;
        }

        internal static void EndDeferred()
        {
            if (--deferDepth > 0)
            {
                return;
            }
            Component[] pending = deferred.ToArray();
            deferred.Clear();
            foreach (Component c in pending)
            {
                if (c is MonoBehaviour mb)
                {
                    mb.pendingAwake = false;
                }
            }
            foreach (Component c in pending)
            {
                if (c is MonoBehaviour mb && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    Activate(mb);
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb))
            {
                return;
            }
            if (deferDepth > 0)
            {
                mb.pendingAwake = true;
                deferred.Add(mb);
            }
            else if (mb.gameObject.activeInHierarchy)
            {
                Activate(mb);
            }
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                CallLifecycle(mb, "Awake");
            }
            if (!mb.destroyed && mb.isEnabled && !mb.enableCalled && mb.gameObject.activeInHierarchy)
            {
                mb.enableCalled = true;
                CallLifecycle(mb, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            if (mb.enableCalled)
            {
                mb.enableCalled = false;
                CallLifecycle(mb, "OnDisable");
            }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (mb.pendingAwake || mb.destroyed)
                {
                    continue;
                }
                if (nowActive)
                {
                    Activate(mb);
                }
                else
                {
                    Deactivate(mb);
                    mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    HierarchyActiveChanged(child.gameObject, nowActive);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.pendingAwake || mb.destroyed || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.isEnabled)
            {
                Activate(mb);
            }
            else
            {
                Deactivate(mb);
            }
        }

        // ---- Coroutines ----------------------------------------------------------------------

        internal static void StartCoroutine(Coroutine co)
        {
            coroutines.Add(co);
            Resume(co);
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.Finished)
                {
                    coroutines.Remove(co);
                    continue;
                }
                if (co.Owner == null || co.Owner.destroyed || !co.Owner.gameObject.activeInHierarchy)
                {
                    co.Stop();
                    coroutines.Remove(co);
                    continue;
                }
                if (IsReady(co, endOfFrame))
                {
                    Resume(co);
                }
            }
        }

        private static bool IsReady(Coroutine co, bool endOfFrame)
        {
            object w = co.Waiting;
            if (w is WaitForEndOfFrame)
            {
                return endOfFrame && co.YieldFrame <= Time.frameCount;
            }
            if (endOfFrame)
            {
                return false;
            }
            switch (w)
            {
                case WaitForSeconds _:
                    return Time.time >= co.WaitUntilTime;
                case Coroutine other:
                    return other.Finished;
                case AsyncOperation op:
                    return op.isDone;
                // WaitForFixedUpdate lands here and resumes like yield return null, after the next
                // frame's Update; Unity resumes it after the next FixedUpdate.
                default:
                    return co.YieldFrame < Time.frameCount;
            }
        }

        private static void Resume(Coroutine co)
        {
            while (!co.Finished)
            {
                IEnumerator top = co.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.Stop();
                    return;
                }
                if (!moved)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0)
                    {
                        co.Stop();
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                co.YieldFrame = Time.frameCount;
                if (y is IEnumerator nested)
                {
                    co.Stack.Push(nested);
                    // The engine asks a yield instruction (WaitUntil, WaitWhile…) each frame after Update, first on the next frame.
                    if (y is CustomYieldInstruction)
                    {
                        co.Waiting = NextFrame;
                        return;
                    }
                    continue;
                }
                if (y is WaitForSeconds ws)
                {
                    co.WaitUntilTime = Time.time + ws.Seconds;
                }
                co.Waiting = y ?? NextFrame;
                return;
            }
        }

        // ---- Destroy -------------------------------------------------------------------------

        internal static void Destroy(Object obj, bool immediate, float delay = 0f)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }
            if (immediate)
            {
                DestroyNow(obj);
            }
            else if (delay > 0f)
            {
                delayedDestroy.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
            }
            else if (!pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    foreach (Transform child in go.transform.children.ToArray())
                    {
                        DestroyNow(child.gameObject);
                    }
                    foreach (Component c in go.components.ToArray().Reverse())
                    {
                        DestroyComponent(c);
                    }
                    go.transform.parent?.children.Remove(go.transform);
                    go.destroyed = true;
                    lock (gameObjects) gameObjects.Remove(go);
                    break;
                case Transform t:
                    // Unity refuses to destroy a Transform and logs an error; here the whole
                    // GameObject is destroyed.
                    DestroyNow(t.gameObject);
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObject?.RemoveComponent(c);
                    break;
                default:
                    obj.destroyed = true;
                    lock (looseObjects) looseObjects.Remove(obj);
                    break;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Deactivate(mb);
                mb.StopAllCoroutines();
                if (mb.awoken)
                {
                    CallLifecycle(mb, "OnDestroy");
                }
            }
            c.destroyed = true;
        }

        // ---- Serializer ----------------------------------------------------------------------

        /// <summary>Fields the engine's serializer would store for this type.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new Stack<Type>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                chain.Push(t);
            }
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !t.IsArray && t != typeof(string)
                && t.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System");
        }

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static object NewInstance(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : FormatterServices.GetUninitializedObject(t);
        }

        /// <summary>
        /// Gives serialized fields the values the engine's serializer gives them: strings, lists,
        /// arrays and [Serializable] classes are never null; engine object references stay null.
        /// A component that receives serialization callbacks gets them as a scene load would.
        /// </summary>
        internal static void FillSerializedFields(object c)
        {
            Fill(c, 0);
            if (c is ISerializationCallbackReceiver receiver)
            {
                try
                {
                    receiver.OnBeforeSerialize();
                    receiver.OnAfterDeserialize();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void Fill(object target, int depth)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                object value = f.GetValue(target);
                if (value == null)
                {
                    // A [SerializeReference] field of a [Serializable] class type also gets a new
                    // instance here; Unity leaves such a field null until a value is assigned.
                    value = CreateDefault(f.FieldType, depth);
                    if (value != null)
                    {
                        f.SetValue(target, value);
                    }
                }
                else if (depth < SerializationDepthLimit && IsSerializableClass(value.GetType()))
                {
                    Fill(value, depth + 1);
                }
            }
        }

        internal static object CreateDefault(Type t, int depth)
        {
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            if (IsList(t))
            {
                return Activator.CreateInstance(t);
            }
            if (depth < SerializationDepthLimit && IsSerializableClass(t))
            {
                object value = NewInstance(t);
                Fill(value, depth + 1);
                return value;
            }
            return null;
        }

        // ---- Instantiate ---------------------------------------------------------------------

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (!(original is GameObject) && !(original is Component))
            {
                Object copy = (Object)NewInstance(original.GetType());
                CopySerialized(original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject source = (original as GameObject) ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            BeginDeferred();
            try
            {
                GameObject root = CloneTree(source, map);
                root.name = source.name + "(Clone)";
                root.transform.SetParent(parent, worldPositionStays);
                foreach (var pair in map.ToArray())
                {
                    if (pair.Key is Component from && !(from is Transform))
                    {
                        CopySerialized(from, pair.Value, map, 0);
                    }
                }
                return map[original];
            }
            finally
            {
                EndDeferred();
            }
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform)
            {
                tag = source.tag,
                layer = source.layer
            };
            copy.active = source.active;
            copy.transform.CopyFrom(source.transform);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.AttachTo(copy);
                copy.components.Add(clone);
                if (c is Behaviour b)
                {
                    ((Behaviour)clone).isEnabled = b.isEnabled;
                }
                map[c] = clone;
                ComponentAdded(clone);
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static void CopySerialized(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                if (TryCopyValue(f.GetValue(from), map, depth, out object value))
                {
                    f.SetValue(to, value);
                }
            }
        }

        private static bool TryCopyValue(object value, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            switch (value)
            {
                case null:
                case string _:
                    return true;
                case Object o:
                    copy = map.TryGetValue(o, out Object mapped) ? mapped : o;
                    return true;
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        TryCopyValue(array.GetValue(i), map, depth, out object element);
                        newArray.SetValue(element, i);
                    }
                    copy = newArray;
                    return true;
            }
            Type t = value.GetType();
            if (t.IsValueType)
            {
                return true;
            }
            if (IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    TryCopyValue(item, map, depth, out object element);
                    list.Add(element);
                }
                copy = list;
                return true;
            }
            if (depth < SerializationDepthLimit && IsSerializableClass(t))
            {
                // Each reference gets its own copy, so two [SerializeReference] fields that shared
                // one object point to separate copies in the clone; Unity keeps such shared
                // references shared.
                copy = NewInstance(t);
                CopySerialized(value, copy, map, depth + 1);
                return true;
            }
            return false;
        }
    }
}
