// Stand-in for the Unity engine API: GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool persistent;
        internal bool isPrefab;

        public Transform transform { get; internal set; }
        public bool activeSelf { get; internal set; }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            activeSelf = true;
            Engine.objects.Add(this);
            if (!withTransform) return;
            // Every object gets a RectTransform, whereas a new Unity GameObject gets a plain
            // Transform, so a cast to RectTransform always succeeds here.
            transform = new RectTransform();
            transform.m_GameObject = this;
            components.Add(transform);
        }

        /// <summary>Host hook: a prefab asset; neither it nor its children get Awake/Start/Update, Instantiate makes live copies.</summary>
        public static GameObject CreatePrefab(string name)
        {
            return new GameObject(name) { isPrefab = true };
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!activeSelf) return false;
                Transform parent = transform.parent;
                return parent == null ? !isPrefab : parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return transform;
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b)
            {
                Engine.behaviours.Add(b);
                b.UpdateState();
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> into)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.components) if (c is T t) into.Add(t);
            foreach (Transform child in go.transform.children) Collect(child.gameObject, includeInactive, into);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool onEnableCalled;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                UpdateState();
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && !destroyed && m_GameObject.activeInHierarchy; } }

        /// <summary>Awake on first activation, then OnEnable/OnDisable as the active-and-enabled state changes.</summary>
        internal void UpdateState()
        {
            if (!(this is MonoBehaviour b) || destroyed) return;
            if (!awoken && m_GameObject.activeInHierarchy)
            {
                awoken = true;
                Engine.Call(b, "Awake");
            }
            bool want = awoken && isActiveAndEnabled;
            if (want == onEnableCalled) return;
            onEnableCalled = want;
            Engine.Call(b, want ? "OnEnable" : "OnDisable");
        }

        internal void Deactivate()
        {
            if (!onEnableCalled) return;
            onEnableCalled = false;
            Engine.Call((MonoBehaviour)this, "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine((IEnumerator)Engine.FindRoutine(GetType(), methodName).Invoke(this, null));
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            Engine.coroutines.Add(co);
            Engine.Advance(co);
            return co;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float waitUntil;
        internal Coroutine waitFor;
        internal int frame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        public Transform root { get { return _parent == null ? this : _parent.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        /// <summary>
        /// The world position is the sum of the local positions up the parent chain; Unity also
        /// applies each parent's rotation and localScale, which this ignores.
        /// </summary>
        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        /// <summary>
        /// Only subtracts this position; Unity's also undoes rotation and scale.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 position) { return position - this.position; }

        /// <summary>
        /// Keeps only the world position; Unity's also keeps world rotation and scale.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays) position = world;
            Engine.Refresh(gameObject);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>
        /// Always centred, as Unity's rect is for the default pivot (0.5, 0.5); there is no pivot
        /// or anchor here to move it.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y); } }
    }
}
