// Stand-in for the Unity engine's object model (Object, GameObject, Component, MonoBehaviour):
// plain objects with fake null, messages found by name and destruction at the end of a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int s_nextId;
        readonly int m_id = ++s_nextId;
        internal bool m_destroyed;
        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => m_id;
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj, float t = 0f) => EngineLoop.QueueDestroy(obj, t);
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) obj.DestroyNow(); }
        /// <summary>
        /// The body is empty because there are no scene loads here; Unity moves the object into a
        /// scene that survives loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void DestroyNow() { m_destroyed = true; }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, position, rotation);

        /// <summary>
        /// Only components are searched, so asking for GameObject gives an empty array, unlike
        /// Unity, which returns the active GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.s_all.Where(g => g && g.activeInHierarchy).SelectMany(g => g.m_components).OfType<T>().Where(c => c).ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        bool m_active = true;

        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public Transform transform => (Transform)m_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && !m_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var t = components.FirstOrDefault(c => typeof(Transform).IsAssignableFrom(c)) ?? typeof(Transform);
            Attach((Component)Activator.CreateInstance(t, true));
            s_all.Add(this);
            foreach (var c in components.Where(c => !typeof(Transform).IsAssignableFrom(c))) AddComponent(c);
        }

        internal void Attach(Component c) { c.m_gameObject = this; m_components.Add(c); }

        /// <summary>
        /// RequireComponent and DisallowMultipleComponent are ignored here; Unity adds the required
        /// components and refuses a duplicate.
        /// </summary>
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(type);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is Behaviour b && activeInHierarchy) b.Wake();
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adding a RectTransform takes the plain Transform's place, keeping its place in the hierarchy.</summary>
        Transform ReplaceTransform(Type type)
        {
            var old = transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_gameObject = this;
            t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
            t.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = t;
            t.m_children.AddRange(old.m_children);
            foreach (var child in old.m_children) child.m_parent = t;
            m_components[0] = t;
            return t;
        }

        public T GetComponent<T>() => m_components.Where(c => !c.m_destroyed).OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => m_components.FirstOrDefault(c => !c.m_destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            (includeInactive || activeInHierarchy ? GetComponents<T>() : new T[0])
                .Concat(transform.m_children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        public T GetComponentInParent<T>()
        {
            // Inactive objects are not skipped, unlike Unity's GetComponentInParent, which returns
            // only components on active GameObjects.
            for (var t = transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        public void SetActive(bool value)
        {
            if (value == m_active) return;
            var before = activeInHierarchy;
            m_active = value;
            if (before != activeInHierarchy) ActiveChanged(activeInHierarchy);
        }

        internal void ActiveChanged(bool active)
        {
            foreach (var b in m_components.OfType<Behaviour>().ToList()) { if (active) b.Wake(); else if (b.enabled) b.Send("OnDisable"); }
            foreach (var child in transform.m_children.ToList()) if (child.gameObject.m_active) child.gameObject.ActiveChanged(active);
        }

        public static GameObject Find(string name) => s_all.FirstOrDefault(g => g && g.activeInHierarchy && g.name == name);

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            foreach (var child in transform.m_children.ToList()) child.gameObject.DestroyNow();
            foreach (var c in m_components.ToList()) c.DestroyNow();
            transform.parent?.m_children.Remove(transform);
            m_destroyed = true;
            s_all.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;
        public new string name { get => m_gameObject?.name; set { if (m_gameObject != null) m_gameObject.name = value; } }
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
        internal override void DestroyNow() { m_destroyed = true; }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        internal bool m_awake, m_started;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (value == m_enabled) return;
                m_enabled = value;
                if (m_awake && gameObject.activeInHierarchy) Send(value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => m_enabled && gameObject != null && gameObject.activeInHierarchy;

        internal void Wake()
        {
            if (!m_awake) { m_awake = true; EngineLoop.s_behaviours.Add(this); Send("Awake"); }
            if (m_enabled && !m_destroyed && gameObject.activeInHierarchy) Send("OnEnable");
        }

        static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        internal void Send(string message)
        {
            var key = (GetType(), message);
            if (!s_messages.TryGetValue(key, out var method))
            {
                for (var t = GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_messages[key] = method;
            }
            if (method == null) return;
            var result = method.Invoke(this, null);
            // Any message that returns IEnumerator starts a coroutine here, Awake and Update
            // included; Unity runs only some messages, such as Start, as coroutines.
            if (result is System.Collections.IEnumerator routine && this is MonoBehaviour mb) mb.StartCoroutine(routine);
        }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            if (m_awake && m_enabled && gameObject.activeInHierarchy) Send("OnDisable");
            if (m_awake) Send("OnDestroy");
            m_destroyed = true;
            EngineLoop.s_behaviours.Remove(this);
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine) => EngineLoop.Start(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.m_stopped = true; }
        public void StopAllCoroutines() => EngineLoop.StopAll(this);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            // The instance is created without Awake or OnEnable, which Unity sends to a newly
            // created ScriptableObject.
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }
    }
}
