// Stand-in for the game engine (not the engine's code): GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal Transform tr;
        internal readonly List<Component> comps = new();
        internal int kind;        // of a root: 0 scene, 1 prefab, 2 being instantiated
        internal bool live;       // last known: in the scene and active in hierarchy
        internal bool active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, true) { }
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool rect, bool live)
        {
            this.name = name;
            this.live = live;
            tr = rect ? new RectTransform() : new Transform();
            Engine.objects.Add(this);
            Attach(tr);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            c.info = Engine.Info(c.GetType());
            comps.Add(c);
            Engine.components.Add(c);
        }

        public Transform transform => tr;
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when a tag not defined in the
        /// project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool CompareTag(string t) => tag == t;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && ((object)tr.par == null || tr.par.go.activeInHierarchy);
        internal bool IsLive() => !destroyed && activeInHierarchy && tr.root.go.kind == 0;

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Engine.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t)) return t.IsInstanceOfType(tr) ? tr : null; // made by the constructor
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
            var c = (Component)New(t);
            InitSerialized(c, 0);
            Attach(c);
            Engine.Enable(c);
            return c;
        }

        public Component GetComponent(Type t)
        {
            foreach (var c in comps) if (t.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>()
        {
            foreach (var c in comps) if (c is T t) return t;
            return default;
        }
        public T[] GetComponents<T>()
        {
            var r = new List<T>();
            foreach (var c in comps) if (c is T t) r.Add(t);
            return r.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var a = GetComponentsInChildren<T>(includeInactive);
            return a.Length > 0 ? a[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            Collect(this, r, includeInactive);
            return r.ToArray();
        }
        static void Collect<T>(GameObject g, List<T> r, bool inactive)
        {
            if (!inactive && !g.activeInHierarchy) return;
            foreach (var c in g.comps) if (c is T t) r.Add(t);
            foreach (var k in g.tr.kids) Collect(k.go, r, inactive);
        }

        // Calls the method (any visibility, 0 or 1 parameter) on every MonoBehaviour of this object.
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            int n = 0;
            // Inactive objects receive the message here too, whereas Unity sends no messages to
            // inactive objects.
            foreach (var c in comps.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                var m = Engine.Find(c.GetType(), methodName, true, value);
                if (m == null) continue;
                n++;
                Engine.Invoke(c, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
            if (n == 0 && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal Engine.TypeInfo info;
        internal bool awoken, started, enabledCalled;
        internal virtual bool Enabled => true;

        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.CompareTag(t);
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        internal override bool Enabled => m_Enabled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if ((object)go == null || !go.live || !awoken || Host.holding) return;
                if (value && !enabledCalled) { enabledCalled = true; Engine.Invoke(this, info.OnEnable); }
                else if (!value && enabledCalled) { enabledCalled = false; Engine.Invoke(this, info.OnDisable); }
            }
        }
        public bool isActiveAndEnabled => enabledCalled;
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs the coroutine at once up to its first yield; refused on an inactive object, as the engine does.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.live)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
        public void StopCoroutine(IEnumerator routine) => Coroutines.running.Find(c => c.owner == (object)this && c.root == routine)?.Stop();
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopAllCoroutines() => Coroutines.StopAll(this);
    }

    // The scene bookkeeping and the lifecycle calls.
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Component> components = new();
        internal static readonly List<(Object o, float due)> pendingDestroy = new();
        static bool dirty;

        internal sealed class TypeInfo { public MethodInfo Awake, OnEnable, Start, Update, OnDisable, OnDestroy; }
        static readonly Dictionary<Type, TypeInfo> infos = new();

        internal static TypeInfo Info(Type t)
        {
            if (!infos.TryGetValue(t, out var i))
                infos[t] = i = new TypeInfo
                {
                    Awake = Find(t, "Awake"), OnEnable = Find(t, "OnEnable"), Start = Find(t, "Start"),
                    Update = Find(t, "Update"), OnDisable = Find(t, "OnDisable"), OnDestroy = Find(t, "OnDestroy"),
                };
            return i;
        }

        // Most derived declaration by name (any visibility) without parameters; for a message one that takes arg wins.
        internal static MethodInfo Find(Type type, string name, bool message = false, object arg = null)
        {
            MethodInfo none = null, one = null;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0) none ??= m;
                    else if (message && ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) one ??= m;
                }
            return arg != null ? one ?? none : none ?? one;
        }

        internal static void Invoke(object target, MethodInfo m, object[] args = null)
        {
            if (m == null) return;
            try
            {
                var r = m.Invoke(target, args);
                // A returned Task is waited on here, so an async message runs to its end inside
                // this call, whereas Unity does not wait for it.
                if (r is System.Threading.Tasks.Task task) task.GetAwaiter().GetResult();
                else if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (Exception ex) { Report(ex is TargetInvocationException t ? t.InnerException : ex); }
        }

        internal static void Report(Exception ex)
        {
            Host.Exceptions.Add(ex);
            Console.WriteLine("Error: " + ex);
        }

        internal static void Enable(Component c)
        {
            if (Host.holding || c.destroyed || !c.go.live) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Invoke(c, c.info.Awake);
                if (c.destroyed || !c.go.live) return;
            }
            if (c.Enabled && !c.enabledCalled) { c.enabledCalled = true; Invoke(c, c.info.OnEnable); }
        }

        static void Disable(Component c)
        {
            if (c.enabledCalled) { c.enabledCalled = false; Invoke(c, c.info.OnDisable); }
            if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
        }

        // Brings lifecycle state in line after activity, parent or prefab status changed.
        internal static void Sync(GameObject g)
        {
            bool now = g.IsLive();
            if (now == g.live) return;
            g.live = now;
            foreach (var c in g.comps.ToArray())
            {
                if (g.live != now) return;
                if (now) Enable(c); else Disable(c);
            }
            foreach (var k in g.tr.kids.ToArray()) Sync(k.go);
        }

        internal static void AwakeAll()
        {
            foreach (var c in components.ToArray()) if (!c.destroyed && c.go.live) Enable(c);
        }

        internal static void StartAndUpdate()
        {
            var all = components.ToArray();
            foreach (var c in all)
                if (!c.started && c.enabledCalled && !c.destroyed) { c.started = true; Invoke(c, c.info.Start); }
            foreach (var c in all)
                if (c.started && c.enabledCalled && !c.destroyed && c.info.Update != null) Invoke(c, c.info.Update);
        }

        internal static void ProcessDestroys()
        {
            var list = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (var (o, due) in list)
                if (Time.time >= due) DestroyNow(o); else pendingDestroy.Add((o, due));
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            if (o is Component c)
            {
                if (c.go.live) Disable(c);
                if (c.awoken) Invoke(c, c.info.OnDestroy);
                if (c is MonoBehaviour m) Coroutines.StopAll(m);
                c.go.comps.Remove(c);
                c.destroyed = dirty = true;
                return;
            }
            if (o is GameObject g)
            {
                var all = g.GetComponentsInChildren<Transform>(true);
                foreach (var t in all) if (t.go.live) foreach (var k in t.go.comps.ToArray()) Disable(k);
                foreach (var t in all) foreach (var k in t.go.comps.ToArray()) if (k.awoken) Invoke(k, k.info.OnDestroy);
                if (Object.Alive(g.tr.par)) g.tr.par.kids.Remove(g.tr);
                foreach (var t in all)
                {
                    t.go.destroyed = true;
                    t.go.live = false;
                    foreach (var k in t.go.comps) { k.destroyed = true; if (k is MonoBehaviour mb) Coroutines.StopAll(mb); }
                }
                dirty = true;
                return;
            }
            if (o is ScriptableObject so)
            {
                var i = Info(so.GetType());
                Invoke(so, i.OnDisable);
                Invoke(so, i.OnDestroy);
            }
            o.destroyed = true;
        }

        internal static void Compact()
        {
            if (!dirty) return;
            dirty = false;
            objects.RemoveAll(g => g.destroyed);
            components.RemoveAll(c => c.destroyed);
        }
    }
}
