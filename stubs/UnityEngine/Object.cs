// Stand-in for the Unity engine API: UnityEngine.Object (Instantiate, Destroy, DontDestroyOnLoad, null when destroyed) and the Engine frame loop (host hooks).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string _name;

        public virtual string name { get { return _name; } set { _name = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && this == null; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Unity's Instantiate clones any Object, such as a ScriptableObject; this stub accepts
            // only a GameObject or a Component, and any other type throws InvalidCastException
            // here.
            GameObject src = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<object, object>();
            GameObject copy = Engine.CloneTree(src, map);
            copy.name = src.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            Engine.Refresh(copy);
            return (T)map[original];
        }

        public static void Destroy(Object obj)
        {
            if (obj != null && !Engine.pendingDestroy.Contains(obj)) Engine.pendingDestroy.Add(obj);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            return Engine.objects.Where(go => go.activeInHierarchy || (includeInactive && !go.isPrefab)).SelectMany(go => go.components.OfType<T>()).ToArray();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : (GameObject)target;
            // Unity's DontDestroyOnLoad works only on root GameObjects or components on them and
            // warns otherwise; this stub instead marks the root above any target as kept across
            // loads.
            go.transform.root.gameObject.persistent = true;
        }
    }

    /// <summary>The host's side of the engine: frames, reset, and the bookkeeping behind objects.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static string pendingScene;
        internal static bool inStep;
        internal static int frameCount;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>One frame: Start (once) then Update of live behaviours, coroutines, end-of-frame destroys, a pending scene load.</summary>
        public static void Step(float deltaTime)
        {
            inStep = true;
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            MonoBehaviour[] snapshot = behaviours.ToArray();
            foreach (MonoBehaviour b in snapshot)
            {
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
                }
            }
            foreach (MonoBehaviour b in snapshot)
                if (b.started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (Coroutine co in coroutines.ToArray())
                if (co.frame < frameCount) Advance(co);
            EndOfFrame();
            inStep = false;
            Input.ClearEdges();
        }

        /// <summary>Destroys every object (prefabs included) and clears PlayerPrefs, Input, Time, pending loads, coroutines, focus.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToArray()) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            pendingScene = null;
            inStep = false;
            frameCount = 0;
            PlayerPrefs.DeleteAll();
            Input.Clear();
            Time.time = Time.deltaTime = 0f;
            InputField.focused = null;
        }

        internal static void LoadScene(string sceneName)
        {
            pendingScene = sceneName;
            if (!inStep) EndOfFrame();
        }

        static void EndOfFrame()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            if (pendingScene == null) return;
            string sceneName = pendingScene;
            pendingScene = null;
            foreach (GameObject go in objects.Where(o => o.transform.parent == null && !o.persistent && !o.isPrefab).ToArray())
                DestroyNow(go);
            if (SceneManager.scenes.TryGetValue(sceneName, out Action build)) build();
            else Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                List<GameObject> tree = new List<GameObject>();
                Collect(go, tree);
                foreach (GameObject g in tree) foreach (Component c in g.components.ToArray()) (c as Behaviour)?.Deactivate();
                foreach (GameObject g in tree) foreach (Component c in g.components.ToArray()) RemoveComponent(c);
                foreach (GameObject g in tree) { g.destroyed = true; objects.Remove(g); }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                (c as Behaviour)?.Deactivate();
                RemoveComponent(c);
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
            c.destroyed = true;
            if (c is MonoBehaviour b) { behaviours.Remove(b); coroutines.RemoveAll(co => co.owner == b); }
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform t in go.transform.children) Collect(t.gameObject, into);
        }

        /// <summary>Runs pending Awake and OnEnable/OnDisable on go and its children after its hierarchy state may have changed.</summary>
        internal static void Refresh(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c.gameObject == go) (c as Behaviour)?.UpdateState();
            foreach (Transform t in go.transform.children.ToArray()) Refresh(t.gameObject);
        }

        /// <summary>Calls a parameterless lifecycle method found by reflection (any access, base classes too); exceptions are logged as Unity does.</summary>
        internal static object Call(MonoBehaviour b, string method)
        {
            Type type = b.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, method)] = m;
            }
            if (m == null) return null;
            try { return m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { LogException(e); return null; }
        }

        internal static MethodInfo FindRoutine(Type type, string method)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        internal static void LogException(Exception e)
        {
            var frame = new System.Diagnostics.StackTrace(e, true).GetFrames().FirstOrDefault(f => f.GetFileName() != null);
            string at = frame == null ? "" : " (at " + System.IO.Path.GetFileName(frame.GetFileName()) + ":" + frame.GetFileLineNumber() + ")";
            Debug.LogError(e.GetType().Name + ": " + e.Message + at);
        }

        /// <summary>Runs a coroutine until its next yield; nested IEnumerators run inside it, WaitForSeconds and Coroutine yields wait.</summary>
        internal static void Advance(Coroutine co)
        {
            if (co.done) return;
            if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { Finish(co); return; }
            if (co.waitUntil > Time.time || (co.waitFor != null && !co.waitFor.done)) return;
            co.frame = frameCount;
            co.waitFor = null;
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { LogException(e); Finish(co); return; }
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) co.waitUntil = Time.time + w.seconds;
                else if (y is Coroutine other) co.waitFor = other;
                return;
            }
            Finish(co);
        }

        internal static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
        }

        /// <summary>Copies go and its children with all their components; references inside the copy point at the copies.</summary>
        internal static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var pairs = new List<(GameObject, GameObject)>();
            GameObject copy = CreateCopies(src, map, pairs);
            foreach ((GameObject from, GameObject to) in pairs)
            {
                foreach (Component c in from.components) CopyFields(c, (Component)map[c], map);
                to.components.AddRange(from.components.Select(c => (Component)map[c]));
                to.transform = (Transform)map[from.transform];
                foreach (Component c in to.components) if (c is MonoBehaviour b) behaviours.Add(b);
            }
            copy.transform._parent = null;
            return copy;
        }

        static GameObject CreateCopies(GameObject src, Dictionary<object, object> map, List<(GameObject, GameObject)> pairs)
        {
            GameObject copy = new GameObject(src.name, false);
            copy.activeSelf = src.activeSelf;
            map[src] = copy;
            pairs.Add((src, copy));
            foreach (Component c in src.components) map[c] = Activator.CreateInstance(c.GetType(), true);
            foreach (Transform t in src.transform.children) CreateCopies(t.gameObject, map, pairs);
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            // Unity clones through serialization, so it copies only serialized fields (public, or
            // marked SerializeField) and resets other private fields; this stub copies every
            // instance field not marked NonSerialized. It also shares references to values it does
            // not handle, such as dictionaries, where Unity would leave non-serializable fields at
            // their defaults.
            for (Type t = from.GetType(); t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute))) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string) return v;
            if (v is UnityEventBase ev) return ev.CopyFor(map);
            if (v is Object) return map.TryGetValue(v, out object mapped) ? mapped : v;
            if (v is Array a)
            {
                Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                IList nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in list) nl.Add(CopyValue(e, map));
                return nl;
            }
            return v;
        }
    }
}
