// Stand-in for Unity's engine (UnityEngine): the player loop (frames, lifecycle messages, Instantiate, Destroy,
// Invoke, coroutines, scene loading) that the host drives with Engine.Step and Engine.LoadScene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal int frame;
        internal double time;
        internal bool endOfFrame, done;
        internal Coroutine waitFor;
    }

    public static class Engine
    {
        private sealed class Pending
        {
            public MonoBehaviour target;
            public string method;
            public double time;
            public float rate;
            public bool dead;
        }

        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string), (MethodInfo, bool)> methods = new Dictionary<(Type, string), (MethodInfo, bool)>();
        private static readonly List<Pending> invokes = new List<Pending>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, double time)> doomed = new List<(Object, double)>();
        private static readonly object Skip = new object();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static bool loading;
        internal static string sceneName = "Main";
        private static int phase;
        private static Action build;
        private static bool reload;

        /// <summary>Run each frame before Start and Update (physics).</summary>
        public static event Action beforeUpdate;

        /// <summary>Run each frame after Update, Invokes and coroutines (tweens).</summary>
        public static event Action afterUpdate;

        /// <summary>The last exception thrown by code the engine called (each is also printed).</summary>
        public static Exception lastError;

        public static IEnumerable<GameObject> roots => objects.FindAll(go => !go.destroyed && go.transform.parentNode == null);

        /// <summary>One frame of 1/60 s.</summary>
        public static void Step()
        {
            Time.Advance();
            Input.Latch();
            phase = 1;
            Raise(beforeUpdate);
            int n = components.Count;
            for (int i = 0; i < n; i++)
            {
                if (components[i] is MonoBehaviour m && !m.started && m.awoken && Live(m))
                {
                    m.started = true;
                    if (Call(m, "Start") is IEnumerator e)
                        StartCoroutine(m, e);
                }
            }
            n = components.Count;
            for (int i = 0; i < n; i++)
            {
                if (components[i] is MonoBehaviour m && m.started && Live(m))
                    Call(m, "Update");
            }
            RunInvokes();
            RunCoroutines(false);
            Raise(afterUpdate);
            n = components.Count;
            for (int i = 0; i < n; i++)
            {
                var c = components[i];
                if (!c.destroyed && c.go.activeInHierarchy && (!(c is Behaviour b) || b.on))
                    c.EngineUpdate();
            }
            phase = 2;
            RunCoroutines(true);
            for (var due = doomed.FindAll(Due); due.Count > 0; due = doomed.FindAll(Due))
            {
                doomed.RemoveAll(Due);
                due.ForEach(d => DestroyNow(d.obj));
            }
            phase = 0;
            if (reload)
            {
                reload = false;
                LoadScene(build, sceneName);
            }
            Compact();
        }

        /// <summary>Replaces the scene: destroys the old one, builds the new one with lifecycle off, calls OnValidate,
        /// then Awake/OnEnable in creation order.</summary>
        public static void LoadScene(Action build, string name = "Main")
        {
            // As a scene unloads, every object is disabled before any is destroyed.
            var old = new List<GameObject>(roots);
            foreach (var go in old.FindAll(go => go.activeInHierarchy))
                DeactivateTree(go, true);
            old.ForEach(DestroyNow);
            invokes.Clear();
            coroutines.Clear();
            doomed.Clear();
            Compact();
            Engine.build = build;
            sceneName = name;
            int firstObject = objects.Count, firstComponent = components.Count;
            loading = true;
            try
            {
                build?.Invoke();
                foreach (var c in components.GetRange(firstComponent, components.Count - firstComponent))
                {
                    if (c is MonoBehaviour m && !m.destroyed)
                        Call(m, "OnValidate");
                }
            }
            finally
            {
                loading = false;
            }
            objects.GetRange(firstObject, objects.Count - firstObject).ForEach(ActivateObject);
        }

        internal static void RequestLoad(string name)
        {
            sceneName = name;
            reload = true;
        }

        /// <summary>Calls the method (any visibility, inherited) on every MonoBehaviour of the object that has it.</summary>
        public static void SendMessage(GameObject go, string method, object arg = null)
        {
            // Nothing is logged when no component has the method, unlike Unity, whose default
            // RequireReceiver option logs an error for a message with no receiver.
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour m && !m.destroyed)
                    Call(m, method, arg);
            }
        }

        internal static object Call(MonoBehaviour target, string name, object arg = null)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, name), out var found))
            {
                MethodInfo method = null;
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = Array.Find(t.GetMethods(All), m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
                methods[(type, name)] = found = (method, method?.GetParameters().Length == 1);
            }
            try
            {
                return found.Item1?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, found.Item2 ? new[] { arg } : null, null);
            }
            catch (Exception e)
            {
                Report(e);
                return null;
            }
        }

        private static void Report(Exception e)
        {
            lastError = e;
            Console.Out.WriteLine("Exception: " + e);
        }

        private static void Raise(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        private static bool Live(Behaviour b) => !b.destroyed && b.on && b.go.activeInHierarchy;

        private static void Compact()
        {
            objects.RemoveAll(o => o.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        // Lifecycle: Awake once on first activation, OnEnable/OnDisable as enabled && activeInHierarchy changes.

        private static void Activate(MonoBehaviour m)
        {
            if (!m.awoken)
            {
                m.awoken = true;
                Call(m, "Awake");
            }
            if (m.on && !m.enableCalled && !m.destroyed && m.go.activeInHierarchy)
            {
                m.enableCalled = true;
                Call(m, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour m)
        {
            if (m.enableCalled)
            {
                m.enableCalled = false;
                Call(m, "OnDisable");
            }
        }

        private static void ActivateObject(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour m && !m.destroyed && go.activeInHierarchy)
                    Activate(m);
            }
        }

        private static void ActivateTree(GameObject go)
        {
            if (loading || go.destroyed || !go.activeInHierarchy)
                return;
            ActivateObject(go);
            foreach (var t in go.transform.children.ToArray())
                ActivateTree(t.go);
        }

        private static void DeactivateTree(GameObject go, bool root)
        {
            if (loading || (!root && !go.active))
                return;
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour m)
                {
                    Deactivate(m);
                    StopCoroutines(m);
                }
            }
            foreach (var t in go.transform.children.ToArray())
                DeactivateTree(t.go, false);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.active == value)
                return;
            bool wasActive = go.activeInHierarchy;
            go.active = value;
            ParentChanged(go, wasActive);
        }

        internal static void ParentChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now && !wasActive)
                ActivateTree(go);
            else if (!now && wasActive)
                DeactivateTree(go, true);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is MonoBehaviour m && !loading && !m.destroyed && m.awoken && m.go.activeInHierarchy)
            {
                if (m.on)
                    Activate(m);
                else
                    Deactivate(m);
            }
        }

        internal static void Attached(Component c)
        {
            components.Add(c);
            c.OnAttached();
            if (c is MonoBehaviour m && !loading && c.go.activeInHierarchy)
                Activate(m);
        }

        // Destroy: deferred to the end of the frame (or a delay in scaled seconds); DestroyNow is immediate.

        internal static void Destroy(Object obj, float delay)
        {
            if (!(obj is null))
                doomed.Add((obj, Time.now + delay));
        }

        private static bool Due((Object, double time) d) => d.time <= Time.now + 1e-4;

        internal static void DestroyNow(Object obj)
        {
            // Destroying a Transform does nothing here and logs nothing, whereas Unity also
            // refuses it but logs an error saying to destroy the game object instead.
            if (obj is null || obj.destroyed || obj is Transform)
                return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                    DeactivateTree(go, true);
                Kill(go);
                go.transform.parentNode?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour m)
                {
                    Deactivate(m);
                    Forget(m);
                }
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            obj.destroyed = true;
        }

        private static void Kill(GameObject go)
        {
            foreach (var t in go.transform.children.ToArray())
                Kill(t.go);
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour m)
                    Forget(m);
                c.destroyed = true;
            }
            go.destroyed = true;
        }

        private static void Forget(MonoBehaviour m)
        {
            if (m.awoken && !m.destroyed)
                Call(m, "OnDestroy");
            StopCoroutines(m);
            CancelInvoke(m, null);
        }

        // Invoke: scaled time; still fires on inactive objects, as in Unity.

        internal static void AddInvoke(MonoBehaviour m, string method, float time, float rate) =>
            invokes.Add(new Pending { target = m, method = method, time = Time.now + time, rate = rate });

        internal static void CancelInvoke(MonoBehaviour m, string method)
        {
            foreach (var p in invokes)
            {
                if (p.target == (object)m && (method == null || p.method == method))
                    p.dead = true;
            }
        }

        private static void RunInvokes()
        {
            foreach (var p in invokes.ToArray())
            {
                if (p.dead || p.target.destroyed || p.time > Time.now + 1e-4)
                    continue;
                p.dead = p.rate <= 0f;
                p.time += p.rate;
                Call(p.target, p.method);
            }
            invokes.RemoveAll(p => p.dead || p.target.destroyed);
        }

        // Coroutines: run at once to the first yield; null waits a frame, WaitForSeconds scaled time,
        // WaitForEndOfFrame the end of this frame, an IEnumerator runs nested, a Coroutine is awaited.

        internal static Coroutine StartCoroutine(MonoBehaviour m, IEnumerator routine)
        {
            if (routine == null)
                return null;
            if (!m.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + m.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = m };
            co.stack.Push(routine);
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        private static void StopCoroutines(MonoBehaviour m) => coroutines.ForEach(co => co.done |= co.owner == (object)m);

        private static void Resume(Coroutine co)
        {
            while (!co.done)
            {
                var e = co.stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception x)
                {
                    Report(x);
                    more = co.done = true;
                }
                if (co.done)
                    return;
                if (!more)
                {
                    co.stack.Pop();
                    co.done = co.stack.Count == 0;
                    continue;
                }
                co.frame = Time.frameCount + 1;
                co.time = 0;
                co.waitFor = e.Current as Coroutine;
                if (e.Current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                if (e.Current is WaitForSeconds w)
                    co.time = Time.now + w.seconds;
                co.endOfFrame = e.Current is WaitForEndOfFrame;
                if (co.endOfFrame)
                    co.frame = phase == 1 ? Time.frameCount : Time.frameCount + 1;
                return;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.endOfFrame != endOfFrame || Time.frameCount < co.frame || Time.now + 1e-4 < co.time
                    || (co.waitFor != null && !co.waitFor.done))
                    continue;
                co.done = co.owner.destroyed || !co.owner.go.activeInHierarchy;
                Resume(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // Instantiate: clones the hierarchy and copies the components' public and [SerializeField] fields (all fields of
        // stand-in types) whose values are serializable (objects, values, strings, arrays, lists, [Serializable] classes),
        // pointing references to objects inside the hierarchy at their clones.

        internal static Object Clone(Object original, Transform parent, bool worldStays)
        {
            if (original is null || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.go;
            if (source == null)
            {
                var copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            bool was = loading;
            loading = true;
            GameObject root;
            try
            {
                root = CloneTree(source, map, pairs);
                root.name = source.name + "(Clone)";
                pairs.ForEach(p => p.Item2.OnAttached());
                pairs.ForEach(p => CopyFields(p.Item1, p.Item2, p.Item1.GetType(), map, 0));
                var t = root.transform;
                t.SetParent(parent, false);
                if (worldStays)
                {
                    var s = source.transform;
                    t.rotation = s.rotation;
                    t.position = s.position;
                    if (t.parentNode != null)
                        t.localScale = Transform.Div(s.lossyScale, t.parentNode.lossyScale);
                }
            }
            finally
            {
                loading = was;
            }
            ActivateTree(root);
            return original is GameObject ? root : map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var s = source.transform;
            var go = new GameObject(source.name, s is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                active = source.active, tag = source.tag, layer = source.layer, isStatic = source.isStatic
            };
            var t = go.transform;
            t.localPosition = s.localPosition;
            t.localRotation = s.localRotation;
            t.localScale = s.localScale;
            map[source] = go;
            map[s] = t;
            pairs.Add((s, t));
            foreach (var c in source.components)
            {
                if (c is Transform)
                    continue;
                var k = (Component)Activator.CreateInstance(c.GetType(), true);
                k.go = go;
                if (c is Behaviour b)
                    ((Behaviour)k).on = b.on;
                go.components.Add(k);
                components.Add(k);
                map[c] = k;
                pairs.Add((c, k));
            }
            foreach (var child in s.children)
                CloneTree(child.go, map, pairs).transform.SetParent(t, false);
            return go;
        }

        private static bool IsCore(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
            || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(object);

        private static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (var t = type; t != null && !IsCore(t); t = t.BaseType)
            {
                bool stub = t.Assembly == typeof(Engine).Assembly;
                foreach (var f in t.GetFields(All))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)
                        || (!stub && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))))
                        continue;
                    var v = CopyValue(f.GetValue(source), map, depth);
                    if (v != Skip)
                        f.SetValue(target, v);
                }
            }
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v is Object o)
                return map.TryGetValue(o, out var clone) ? clone : o;
            if (v == null || v is string || v.GetType().IsValueType)
                return v;
            var type = v.GetType();
            if (v is Array a && a.Rank == 1)
            {
                var r = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    var e = CopyValue(a.GetValue(i), map, depth);
                    r.SetValue(e == Skip ? null : e, i);
                }
                return r;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var e in (IList)v)
                {
                    var x = CopyValue(e, map, depth);
                    list.Add(x == Skip ? null : x);
                }
                return list;
            }
            bool plain = type.Assembly == typeof(Engine).Assembly
                || (type.IsDefined(typeof(SerializableAttribute), false) && !type.FullName.StartsWith("System."));
            if (!plain || depth > 10 || v is Delegate)
                return Skip;
            var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(v, copy, type, map, depth + 1);
            return copy;
        }
    }
}
