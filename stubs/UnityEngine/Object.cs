// Stand-in for UnityEngine's Object, Component, Behaviour, MonoBehaviour, ScriptableObject and GameObject: fake-null, deferred Destroy, reflection-based Instantiate and lifecycle messages (driven by UnityStandIn.Host).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityStandIn;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum Space { World, Self }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string m_Name = "";
        internal bool destroyed;
        public virtual string name { get => m_Name; set => m_Name = value; }
        public int GetInstanceID() => id;
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";
        public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
        public override int GetHashCode() => id;

        internal static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        /// <summary>Destroys at the end of the frame (or after t seconds of game time).</summary>
        public static void Destroy(Object obj, float t = 0f) => Host.QueueDestroy(obj, t);
        /// <summary>
        /// The allowDestroyingAssets argument is ignored in this stub, unlike Unity, which refuses
        /// to destroy an asset unless that argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => Host.DestroyNow(obj, true);
        public static void DontDestroyOnLoad(Object target) => Host.KeepOnLoad(target);

        public static Object Instantiate(Object original) => Host.Clone(original, null, false, default, default);
        public static Object Instantiate(Object original, Transform parent) => Host.Clone(original, parent, false, default, default);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Host.Clone(original, parent, false, default, default, instantiateInWorldSpace);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Host.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Host.Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object { var l = Host.FindAll(typeof(T)); var a = new T[l.Count]; for (int i = 0; i < a.Length; i++) a[i] = (T)l[i]; return a; }
        public static Object FindObjectOfType(Type type) { var l = Host.FindAll(type, true); return l.Count > 0 ? l[0] : null; }
        public static Object[] FindObjectsOfType(Type type) => Host.FindAll(type).ToArray();
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => gameObject.GetComponent(t);
        public bool TryGetComponent<T>(out T c) => gameObject.TryGetComponent(out c);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public Component[] GetComponents(Type t) => gameObject.GetComponents(t);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => gameObject.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => gameObject.GetComponentsInChildren(includeInactive, result);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, null, options);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true, awoken, started, startQueued, onEnabledCalled;
        /// <summary>Toggling calls OnEnable/OnDisable when the object is active.</summary>
        public bool enabled { get => m_Enabled; set { if (m_Enabled == value) return; m_Enabled = value; Host.EnabledChanged(this); } }
        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = Host.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started: no such method on {GetType().Name}"); return null; }
            return Host.StartCoroutine(this, (IEnumerator)m.Invoke(this, value == null ? null : new[] { value }), methodName);
        }
        public void StopCoroutine(Coroutine routine) => Host.StopCoroutines(this, c => c == routine);
        public void StopCoroutine(IEnumerator routine) => Host.StopCoroutines(this, c => c.root == routine);
        public void StopCoroutine(string methodName) => Host.StopCoroutines(this, c => c.method == methodName);
        public void StopAllCoroutines() => Host.StopCoroutines(this, c => true);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>Creates the asset and runs its Awake and OnEnable.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Host.SendLifecycle(so, "Awake"); Host.SendLifecycle(so, "OnEnable");
            return so;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_Active = true, activeCache, keepOnLoad, isPrefab;
        internal Transform m_Transform;
        /// <summary>
        /// Any string is accepted as the tag in this stub, unlike Unity, which throws when the tag
        /// is not defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored as the layer here, whereas Unity accepts only layers 0 to 31 and logs
        /// an error for any other value.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        /// <summary>New active root object; typeof(RectTransform) among the types gives it a RectTransform.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            this.components.Add(m_Transform);
            Host.Register(this);
            activeCache = true;
            foreach (var t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }
        internal GameObject(string name, Transform t) { this.name = name; m_Transform = t; t.m_GameObject = this; components.Add(t); }

        public bool activeSelf => m_Active;
        public bool activeInHierarchy { get { for (var t = m_Transform; t != null; t = t.parentInternal) if (!t.m_GameObject.m_Active) return false; return !destroyed; } }
        public void SetActive(bool value) { if (m_Active == value) return; m_Active = value; Host.RefreshActivation(this); }
        public bool CompareTag(string t) => tag == t;

        /// <summary>
        /// The argument is compared with each object's whole name here, whereas Unity also treats a
        /// name containing '/' as a path down the hierarchy.
        /// </summary>
        public static GameObject Find(string name) { foreach (var g in Host.LiveObjects()) if (g.name == name && g.activeInHierarchy) return g; return null; }
        /// <summary>
        /// A tag that is not defined just finds nothing in this stub, unlike Unity, which throws
        /// for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { foreach (var g in Host.LiveObjects()) if (g.tag == tag && g.activeInHierarchy) return g; return null; }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) { var l = new List<GameObject>(); foreach (var g in Host.LiveObjects()) if (g.tag == tag && g.activeInHierarchy) l.Add(g); return l.ToArray(); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>Adds the component (and those its [RequireComponent] attributes name); Awake/OnEnable run now when active.</summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) m_Transform.ConvertToRect();
                return m_Transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            components.Add(c);
            Host.ComponentAdded(c, true);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in components) if (c is T t) l.Add(t); return l.ToArray(); }
        public Component[] GetComponents(Type type) { var l = new List<Component>(); foreach (var c in components) if (type.IsInstanceOfType(c)) l.Add(c); return l.ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.Count > 0 ? l[0] : default; }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) { var l = new List<Component>(); Collect(type, includeInactive, l); return l.Count > 0 ? l[0] : null; }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); var l = new List<Component>(); Collect(typeof(T), includeInactive, l); foreach (var c in l) result.Add((T)(object)c); }
        void Collect(Type type, bool includeInactive, List<Component> into)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components) if (type.IsInstanceOfType(c)) into.Add(c);
            foreach (var ch in m_Transform.children.ToArray()) ch.m_GameObject.Collect(type, includeInactive, into);
        }
        public T GetComponentInParent<T>(bool includeInactive = false) { var a = GetComponentsInParent<T>(includeInactive); return a.Length > 0 ? a[0] : default; }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            for (var t = m_Transform; t != null; t = t.parentInternal)
                if (includeInactive || t.m_GameObject.activeInHierarchy) foreach (var c in t.m_GameObject.components) if (c is T x) l.Add(x);
            return l.ToArray();
        }

        /// <summary>Calls the named method on every behaviour of this object.</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // Nothing here checks activeInHierarchy, so the methods run even while this object is
            // inactive, unlike Unity, which sends no messages to inactive objects.
            bool found = false;
            foreach (var c in components.ToArray())
                if (c is Behaviour b && !b.destroyed)
                {
                    var m = Host.FindMethod(c.GetType(), methodName, value == null ? 0 : 1) ?? (value == null ? null : Host.FindMethod(c.GetType(), methodName, 0));
                    if (m == null) continue;
                    found = true;
                    Host.Invoke(b, m, m.GetParameters().Length == 1 ? new[] { value } : null);
                }
            if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
    }
}
