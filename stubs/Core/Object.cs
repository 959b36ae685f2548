// Stand-in for the game engine (not the engine's code): Object, Instantiate (copies serialized fields), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objName;

        public string name
        {
            get => this is Component c && (object)c.go != null ? c.go.name : objName ?? "";
            set { if (this is Component c && (object)c.go != null) c.go.name = value; else objName = value; }
        }

        /// <summary>
        /// Builds the text from the short type name, as in "Cube (GameObject)", whereas Unity
        /// prints the full type name, as in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        internal static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) =>
            (object)a == null ? !Alive(b) : (object)b == null ? !Alive(a) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object ob ? this == ob : o == null && !Alive(this);
        /// <summary>
        /// Hashes by object reference, whereas Unity's hash is the object's instance ID.
        /// </summary>
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        // Deferred to the end of the frame (t seconds later in scaled time).
        public static void Destroy(Object obj, float t = 0f)
        {
            if ((object)obj != null) Engine.pendingDestroy.Add((obj, Time.time + t));
        }
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Engine.Compact();
            var r = new List<T>();
            if (typeof(T) == typeof(GameObject))
                foreach (var g in Engine.objects) { if (g.IsLive() && g is T t) r.Add(t); }
            else
                foreach (var c in Engine.components) if (c is T t && !c.destroyed && c.go.IsLive()) r.Add(t);
            return r.ToArray();
        }
        public static T FindObjectOfType<T>() where T : Object
        {
            var a = FindObjectsOfType<T>();
            return a.Length > 0 ? a[0] : null;
        }

        /// <summary>
        /// Only these three overloads exist here, whereas Unity also has ones taking position,
        /// rotation and parent together, and a parent with a flag for keeping world space.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, null, null, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, position, rotation, null);

        static Object Clone(Object original, Vector3? pos, Quaternion? rot, Transform parent)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var src = original as GameObject ?? (original as Component)?.go;
            if (src == null)
            {
                // An asset: a new instance of the same type with its serialized fields deep-copied.
                Serialize(original, true);
                var asset = (Object)New(original.GetType());
                CopyFields(original, asset, map, 0, IsStubType(original.GetType()));
                asset.name = original.name + "(Clone)";
                Serialize(asset, false);
                if (asset is ScriptableObject so) so.Created();
                return asset;
            }
            foreach (var c in src.GetComponentsInChildren<Component>(true)) Serialize(c, true);
            var root = CloneTree(src, null, map);
            root.kind = 2; // building: no lifecycle until finished
            foreach (var kv in map)
                if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map, 0, false);
            foreach (var kv in map) Serialize(kv.Value, false);
            root.name = src.name + "(Clone)";
            if (pos != null || (object)parent == null)
            {
                root.tr.position = pos ?? src.tr.position;
                root.tr.rotation = rot ?? src.tr.rotation;
            }
            root.kind = 0;
            if ((object)parent != null) root.tr.SetParent(parent, pos != null);
            else Engine.Sync(root);
            return map[original];
        }

        static void Serialize(object o, bool before)
        {
            try
            {
                if (o is ISerializationCallbackReceiver r)
                    if (before) r.OnBeforeSerialize(); else r.OnAfterDeserialize();
            }
            catch (Exception ex) { Engine.Report(ex); }
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name, src.tr is RectTransform, false) { tag = src.tag, layer = src.layer };
            g.active = src.active;
            if ((object)parent != null) { g.tr.par = parent; parent.kids.Add(g.tr); }
            map[src] = g;
            map[src.tr] = g.tr;
            for (int i = 1; i < src.comps.Count; i++)
            {
                var c = (Component)New(src.comps[i].GetType());
                g.Attach(c);
                map[src.comps[i]] = c;
            }
            foreach (var k in src.tr.kids) CloneTree(k.go, g.tr, map);
            return g;
        }

        // ---- serialized-field copy ----
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();
        static readonly Dictionary<Type, bool> serialCache = new();

        internal static object New(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static bool IsStubType(Type t) => t.Assembly == typeof(Object).Assembly && t.Namespace != null
            && (t.Namespace.StartsWith("UnityEngine") || t.Namespace == "Unity.Mathematics");

        static FieldInfo[] Fields(Type type, bool all)
        {
            if (!all && fieldCache.TryGetValue(type, out var cached)) return cached;
            var r = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (all || (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                        && Serializable(f.FieldType)))
                        r.Add(f);
            return all ? r.ToArray() : fieldCache[type] = r.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (serialCache.TryGetValue(t, out var s)) return s;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) s = true;
            else if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) s = false;
            else if (t.IsArray) s = t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) s = Serializable(t.GetGenericArguments()[0]);
            else s = !t.IsAbstract && !t.IsGenericTypeDefinition && (IsStubType(t)
                || ((t.Attributes & TypeAttributes.Serializable) != 0 && !(t.Namespace ?? "").StartsWith("System")));
            return serialCache[t] = s;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth, bool all)
        {
            foreach (var f in Fields(from.GetType(), all))
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, depth));
        }

        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return Empty(declared, depth);
            var t = v.GetType();
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is string || t.IsPrimitive || t.IsEnum || (t.IsValueType && IsStubType(t))) return v;
            if (v is UnityEventBase e) return e.CloneFor(map);
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), t.GetElementType(), map, depth), i);
                return r;
            }
            if (v is IList l && t.IsGenericType)
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var x in l) r.Add(CopyValue(x, t.GetGenericArguments()[0], map, depth));
                return r;
            }
            if (depth > 7) return null;
            Serialize(v, true);
            var copy = New(t);
            CopyFields(v, copy, map, depth + 1, IsStubType(t));
            Serialize(copy, false);
            return copy;
        }

        // The engine never leaves a serialized field of a serializable class, array, list or string null.
        static object Empty(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsValueType || typeof(Object).IsAssignableFrom(t) || !Serializable(t) || depth > 7) return null;
            var o = New(t);
            if (!t.IsGenericType) InitSerialized(o, depth + 1);
            return o;
        }

        internal static void InitSerialized(object o, int depth)
        {
            foreach (var f in Fields(o.GetType(), false))
                if (f.GetValue(o) == null) f.SetValue(o, Empty(f.FieldType, depth));
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t)
        {
            var so = (ScriptableObject)New(t);
            InitSerialized(so, 0);
            so.Created();
            return so;
        }
        internal void Created()
        {
            var info = Engine.Info(GetType());
            Engine.Invoke(this, info.Awake);
            Engine.Invoke(this, info.OnEnable);
        }
    }
}
