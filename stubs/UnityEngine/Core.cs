// Stands in for the Unity engine: objects, game objects, components, transforms and their lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name = "";

        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.destroyQueue.Add(obj); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_IsActive = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.objects.Add(this);
            var t = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            t.gameObject = this;
            this.components.Add(t);
            Engine.objects.Add(t);
            foreach (var c in components.Where(c => c != typeof(RectTransform))) AddComponent(c);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => m_IsActive;
        public bool activeInHierarchy => m_IsActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == m_IsActive) return;
            bool before = activeInHierarchy;
            m_IsActive = value;
            if (before != activeInHierarchy) Engine.Reconcile(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = Engine.Create(type, this);
            if (activeInHierarchy) c.Reconcile();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            void Walk(GameObject go)
            {
                if (!includeInactive && !go.activeInHierarchy) return;
                found.AddRange(go.components.OfType<T>());
                foreach (var child in go.transform.children) Walk(child.gameObject);
            }
            Walk(this);
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal virtual void Reconcile() { }
        internal virtual void Destroyed() { destroyed = true; }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        internal bool awoken, onEnabled, started;

        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; if (gameObject.activeInHierarchy) Reconcile(); }
        }
        public bool isActiveAndEnabled => onEnabled;

        internal override void Reconcile()
        {
            if (destroyed) return;
            if (gameObject.activeInHierarchy && !awoken) { awoken = true; Engine.Send(this, "Awake"); }
            bool want = m_Enabled && gameObject.activeInHierarchy && !destroyed;
            if (want && !onEnabled) { onEnabled = true; Engine.Send(this, "OnEnable"); }
            else if (!want && onEnabled) { onEnabled = false; Engine.Send(this, "OnDisable"); }
            if (!gameObject.activeInHierarchy) Coroutines.StopAll(this);
        }

        internal override void Destroyed()
        {
            if (onEnabled) { onEnabled = false; Engine.Send(this, "OnDisable"); }
            Coroutines.StopAll(this);
            if (awoken) Engine.Send(this, "OnDestroy");
            base.Destroyed();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serialization.FillDefaults(so);
            Engine.objects.Add(so);
            Engine.Send(so, "Awake");
            Engine.Send(so, "OnEnable");
            return so;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal List<Transform> children = new List<Transform>();
        [SerializeField] internal Vector3 m_LocalEulerAngles;

        public Transform parent { get => _parent; set => SetParent(value); }
        public int childCount => children.Count;

        public void SetParent(Transform p) => SetParent(p, true);
        /// <summary>
        /// Unlike Unity, where worldPositionStays chooses whether the world position or the local
        /// one is kept across the reparent, the flag is ignored here, as these transforms hold no
        /// position at all.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool before = gameObject.activeInHierarchy;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (before != gameObject.activeInHierarchy) Engine.Reconcile(gameObject);
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }
        public void SetAsLastSibling()
        {
            if (_parent == null) return;
            _parent.children.Remove(this);
            _parent.children.Add(this);
        }
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
                if ((t = t?.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }
        /// <summary>
        /// Unity composes the turn with the current rotation in local space, while this stub only
        /// adds the Euler angles component by component, so the two can give different angles once
        /// more than one axis is involved.
        /// </summary>
        public void Rotate(Vector3 eulers) => m_LocalEulerAngles += eulers;

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < childCount; i++) yield return GetChild(i);
        }
    }

    public class RectTransform : Transform
    {
        [SerializeField] internal Vector2 m_SizeDelta;
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    /// <summary>The engine's bookkeeping: live objects, lifecycle messages and the destroy queue.</summary>
    static class Engine
    {
        internal static readonly List<Object> objects = new List<Object>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static Component Create(Type type, GameObject go)
        {
            if (type == typeof(RectTransform) || typeof(EventSystems.UIBehaviour).IsAssignableFrom(type)) ToRect(go);
            if (type == typeof(RectTransform)) return go.transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            Serialization.FillDefaults(c);
            objects.Add(c);
            return c;
        }

        static void ToRect(GameObject go)
        {
            var old = go.transform;
            if (old is RectTransform) return;
            var rt = new RectTransform { gameObject = go, _parent = old._parent, children = old.children, m_LocalEulerAngles = old.m_LocalEulerAngles };
            if (old._parent != null) old._parent.children[old._parent.children.IndexOf(old)] = rt;
            foreach (var child in rt.children) child._parent = rt;
            go.components[0] = rt;
            objects[objects.IndexOf(old)] = rt;
            old.destroyed = true;
        }

        internal static void Reconcile(GameObject go)
        {
            foreach (var c in go.components.ToArray()) c.Reconcile();
            foreach (var child in go.transform.children.ToArray()) Reconcile(child.gameObject);
        }

        internal static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null && t != typeof(Object); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(type, name)] = m;
        }

        internal static void Send(Object target, string name)
        {
            var m = Message(target.GetType(), name);
            if (m == null) return;
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void RunDestroyQueue()
        {
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in batch)
                {
                    if (o.destroyed) continue;
                    if (o is GameObject go)
                    {
                        go.transform._parent?.children.Remove(go.transform);
                        go.transform._parent = null;
                        DestroyTree(go);
                    }
                    else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    else if (o is Component c) { c.gameObject.components.Remove(c); c.Destroyed(); }
                    else { Send(o, "OnDisable"); Send(o, "OnDestroy"); o.destroyed = true; }
                }
                objects.RemoveAll(o => o.destroyed);
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) c.Destroyed();
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            go.destroyed = true;
        }
    }
}
