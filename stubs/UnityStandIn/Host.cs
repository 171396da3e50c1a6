// Stand-in for the Unity player loop: object registry, lifecycle messages, coroutines, 2D trigger contacts, scene loading,
// a SynchronizationContext for awaited continuations, pointer delivery and the host API used by example/ and tests.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
#pragma warning disable SYSLIB0050

namespace UnityStandIn
{
    public static partial class Host
    {
        /// <summary>Every Debug.Log/LogWarning/LogError line since the last Reset.</summary>
        public static readonly List<string> Log = new List<string>();
        /// <summary>Also print log lines to the console.</summary>
        public static bool EchoLog = true;
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;
        /// <summary>The last exception thrown by a message, coroutine, continuation or handler (it is logged too).</summary>
        public static Exception LastException;
        static string prefsPath;
        /// <summary>PlayerPrefs file; setting it reads the file.</summary>
        public static string PrefsPath { get => prefsPath; set { prefsPath = value; PlayerPrefs.Load(); } }
        public static string ActiveScene { get; private set; } = "";

        static double gameTime, realTime;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static readonly List<UnityEngine.Coroutine> coroutines = new List<UnityEngine.Coroutine>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<string> sceneOrder = new List<string>();
        static string pendingScene;
        static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
        static LoopContext context = new LoopContext();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        // ---------------- host API ----------------

        /// <summary>Empties the world without messages and resets time, input, logs, scenes and PlayerPrefs (null path = fresh temp file).</summary>
        public static void Reset(string prefsPath = null)
        {
            foreach (var g in objects) { g.destroyed = true; g.activeCache = false; foreach (var c in g.components) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); pendingStart.Clear(); coroutines.Clear(); destroyQueue.Clear();
            scenes.Clear(); sceneOrder.Clear(); pendingScene = null; ActiveScene = ""; contacts.Clear();
            Camera.all.Clear(); EventSystem.s_Current = null;
            context = new LoopContext();
            // Game code called directly by the host (outside Tick) also continues in the loop, unless the caller has its own context.
            if (SynchronizationContext.Current == null || SynchronizationContext.Current is LoopContext) SynchronizationContext.SetSynchronizationContext(context);
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = 0;
            gameTime = realTime = 0;
            Time.timeScale = 1; Time.frameCount = 0;
            Screen.width = 1920; Screen.height = 1080;
            Input.Reset(); drags.Clear();
            lock (Log) Log.Clear();
            OpenedUrls.Clear(); QuitRequested = false; LastException = null;
            PrefsPath = prefsPath ?? Path.Combine(Path.GetTempPath(), "standin-prefs-" + Guid.NewGuid().ToString("N") + ".txt");
            foreach (var hook in ResetHooks.ToArray()) hook(); // declared with the component stand-ins
        }

        /// <summary>Registers the builder that makes a scene's objects.</summary>
        public static void RegisterScene(string name, Action build) { if (!scenes.ContainsKey(name)) sceneOrder.Add(name); scenes[name] = build; }
        /// <summary>Loads the scene at the start of the next Tick.</summary>
        public static void LoadScene(string name)
        {
            if (!scenes.ContainsKey(name)) { Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered"); return; }
            pendingScene = name;
        }

        /// <summary>One frame: scene load, Starts, Update, LateUpdate, triggers, coroutines, continuations, destroys.</summary>
        public static void Tick(float dt = 1f / 60f) => InLoop(() =>
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt; realTime += dt; Time.unscaledTime = Time.realtimeSinceStartup = (float)realTime;
            // Unlike Unity, deltaTime is not capped by a maximum delta time, so a large dt passed
            // to Tick moves deltaTime and Time.time by that whole amount.
            Time.deltaTime = dt * Time.timeScale; gameTime += Time.deltaTime; Time.time = (float)gameTime;
            if (pendingScene != null) DoSceneLoad();
            RunStarts();
            foreach (var b in behaviours.ToArray()) if (b.onEnabledCalled && b.started && !b.destroyed) Send(b, Msgs(b.GetType()).Update);
            foreach (var b in behaviours.ToArray()) if (b.onEnabledCalled && b.started && !b.destroyed) Send(b, Msgs(b.GetType()).LateUpdate);
            // Trigger contacts are found and their messages sent after LateUpdate, once per Tick.
            // Unity steps 2D physics and sends trigger messages in its fixed-time step before
            // Update, which can run several times in a frame or not at all.
            StepPhysics();
            // Every waiting coroutine resumes here, after LateUpdate and physics. Unity resumes
            // yield null, WaitForSeconds and yielded coroutines between Update and LateUpdate, and
            // resumes WaitForEndOfFrame after rendering.
            RunCoroutines();
            for (int n = context.queue.Count; n > 0 && context.queue.TryDequeue(out var item); n--)
                try { item.Item1(item.Item2); } catch (Exception e) { Report(e); }
            ProcessDestroys();
            Input.ClearFrame();
        });

        /// <summary>Ticks at 60 frames a second, paced in real time (so Task.Delay and game time agree).</summary>
        public static void RunFor(float seconds)
        {
            int frames = (int)Math.Round(seconds * 60);
            var sw = Stopwatch.StartNew();
            for (int i = 0; i < frames; i++)
            {
                Tick(1f / 60f);
                double wait = (i + 1) * 1000.0 / 60 - sw.Elapsed.TotalMilliseconds;
                if (wait > 0) Thread.Sleep((int)Math.Ceiling(wait));
            }
        }
        /// <summary>n Ticks without sleeping.</summary>
        public static void RunFrames(int n, float dt = 1f / 60f) { for (int i = 0; i < n; i++) Tick(dt); }

        /// <summary>Sets a field (any visibility, base classes searched) as a scene file would; a property of that name is used if there is no field.</summary>
        public static void SetField(object target, string fieldName, object value)
        {
            var f = FindField(target.GetType(), fieldName);
            if (f != null) { f.SetValue(target, Coerce(value, f.FieldType)); return; }
            var p = target.GetType().GetProperty(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new MissingFieldException(target.GetType().Name, fieldName);
            p.SetValue(target, Coerce(value, p.PropertyType));
        }
        public static T GetField<T>(object target, string fieldName)
        {
            var f = FindField(target.GetType(), fieldName);
            if (f != null) return (T)f.GetValue(target);
            var p = target.GetType().GetProperty(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new MissingFieldException(target.GetType().Name, fieldName);
            return (T)p.GetValue(target);
        }
        static FieldInfo FindField(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }
        static object Coerce(object v, Type t)
        {
            if (v == null || t.IsInstanceOfType(v)) return v;
            if (t.IsEnum) return Enum.ToObject(t, v);
            if (t.IsArray && v is IList l) { var a = Array.CreateInstance(t.GetElementType(), l.Count); for (int i = 0; i < l.Count; i++) a.SetValue(Coerce(l[i], t.GetElementType()), i); return a; }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && v is IList src)
            {
                var dst = (IList)Activator.CreateInstance(t); foreach (var x in src) dst.Add(Coerce(x, t.GetGenericArguments()[0])); return dst;
            }
            return v is IConvertible ? Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture) : v;
        }

        /// <summary>Turns a built root into a prefab asset: inactive (so it never runs), kept across scene loads, and cloned active by Instantiate.</summary>
        public static void MakePrefab(GameObject root)
        {
            root.isPrefab = true; root.keepOnLoad = true;
            root.SetActive(false);
        }
        /// <summary>Whether the object belongs to a tree made a prefab by MakePrefab.</summary>
        public static bool IsPrefab(GameObject go) => go.transform.root.gameObject.isPrefab;

        /// <summary>GetKeyDown (and GetKey) is true during the next frame.</summary>
        public static void PressKey(KeyCode key) => Input.down.Add(key);
        public static void SetKey(KeyCode key, bool held) { if (held) { if (Input.held.Add(key)) Input.down.Add(key); } else if (Input.held.Remove(key)) Input.up.Add(key); }
        public static void SetPointer(Vector2 screenPos) => Input.mousePosition = screenPos;
        /// <summary>Holds or releases a mouse button; GetMouseButtonDown/Up are true during the next frame.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            if (Input.mouseHeld[button] == down) return;
            Input.mouseHeld[button] = down;
            (down ? Input.mouseDown : Input.mouseUp)[button] = true;
        }

        // ---------------- pointer delivery ----------------
        static readonly Dictionary<GameObject, PointerEventData> drags = new Dictionary<GameObject, PointerEventData>();

        /// <summary>Presses the pointer on go: IPointerDownHandler on go (or, like Unity, the nearest parent that handles it).</summary>
        public static PointerEventData PointerDown(GameObject go, Vector2 screenPos)
        {
            SetPointer(screenPos); SetMouseButton(0, true);
            var e = new PointerEventData(EventSystem.current) { position = screenPos, pressPosition = screenPos, eligibleForClick = true, clickTime = Time.unscaledTime };
            e.pointerPress = e.pointerDrag = e.pointerEnter = go;
            e.pointerCurrentRaycast = e.pointerPressRaycast = Hit(go, screenPos);
            drags[go] = e;
            Deliver<IPointerDownHandler>(go, e, (h, d) => h.OnPointerDown(d));
            return e;
        }
        /// <summary>Moves a pressed pointer over go: IBeginDragHandler the first time, then IDragHandler.</summary>
        public static PointerEventData Drag(GameObject go, Vector2 screenPos)
        {
            if (!drags.TryGetValue(go, out var e)) e = PointerDown(go, (Vector2)Input.mousePosition);
            e.delta = screenPos - e.position; e.position = screenPos; SetPointer(screenPos);
            e.pointerCurrentRaycast = Hit(go, screenPos);
            // The first Drag call begins dragging at once, whereas Unity's input module begins a
            // drag only after the pointer has moved past the EventSystem's drag threshold.
            if (!e.dragging)
            {
                e.dragging = true; e.eligibleForClick = false;
                Deliver<IBeginDragHandler>(go, e, (h, d) => h.OnBeginDrag(d));
            }
            Deliver<IDragHandler>(go, e, (h, d) => h.OnDrag(d));
            return e;
        }
        /// <summary>Releases the pointer: IPointerUpHandler, IPointerClickHandler (when not dragged), IEndDragHandler (when dragged), Unity's order.</summary>
        public static PointerEventData PointerUp(GameObject go, Vector2 screenPos)
        {
            if (!drags.TryGetValue(go, out var e)) e = new PointerEventData(EventSystem.current) { pressPosition = screenPos, pointerPress = go, eligibleForClick = true };
            drags.Remove(go);
            e.delta = screenPos - e.position; e.position = screenPos; SetPointer(screenPos); SetMouseButton(0, false);
            e.pointerCurrentRaycast = Hit(go, screenPos);
            Deliver<IPointerUpHandler>(go, e, (h, d) => h.OnPointerUp(d));
            // No drop event is delivered after a drag, whereas Unity sends OnDrop to the object
            // under the pointer before OnEndDrag.
            if (!e.dragging) { e.clickCount = 1; Deliver<IPointerClickHandler>(go, e, (h, d) => h.OnPointerClick(d)); }
            else Deliver<IEndDragHandler>(go, e, (h, d) => h.OnEndDrag(d));
            e.dragging = false;
            return e;
        }
        /// <summary>PointerDown and PointerUp at go's screen position (via Camera.main, else the current pointer).</summary>
        public static void Click(GameObject go)
        {
            var cam = Camera.main;
            Vector2 p = cam != null ? (Vector2)cam.WorldToScreenPoint(go.transform.position) : (Vector2)Input.mousePosition;
            PointerDown(go, p); PointerUp(go, p);
        }
        public static void PointerEnter(GameObject go, Vector2 screenPos) { SetPointer(screenPos); Deliver<IPointerEnterHandler>(go, Pointer(go, screenPos), (h, d) => h.OnPointerEnter(d)); }
        public static void PointerExit(GameObject go, Vector2 screenPos) { SetPointer(screenPos); Deliver<IPointerExitHandler>(go, Pointer(go, screenPos), (h, d) => h.OnPointerExit(d)); }
        static PointerEventData Pointer(GameObject go, Vector2 p) => new PointerEventData(EventSystem.current) { position = p, pressPosition = p, pointerEnter = go, pointerCurrentRaycast = Hit(go, p) };
        static RaycastResult Hit(GameObject go, Vector2 p)
        {
            var cam = Camera.main;
            return new RaycastResult { gameObject = go, screenPosition = p, worldPosition = cam != null ? cam.ScreenToWorldPoint(p) : (Vector3)p };
        }
        static void Deliver<T>(GameObject go, PointerEventData e, Action<T, PointerEventData> call) where T : class, IEventSystemHandler => InLoop(() =>
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                bool any = false;
                // Only Behaviours are offered the event here; Unity's ExecuteEvents also delivers
                // it to a handler component that is not a Behaviour, and checks isActiveAndEnabled
                // only for Behaviours.
                foreach (var c in t.gameObject.components.ToArray())
                    if (c is T h && c is Behaviour b && b.isActiveAndEnabled && !b.destroyed)
                    {
                        any = true;
                        try { call(h, e); } catch (Exception ex) { Report(ex); }
                    }
                if (any) return;
            }
        });

        // ---------------- engine internals ----------------

        sealed class LoopContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
        }
        static void InLoop(Action a)
        {
            var prev = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try { a(); } finally { SynchronizationContext.SetSynchronizationContext(prev); }
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            LastException = e;
            // Exceptions go to the log as LogError text with the "Error: " prefix, whereas Unity's
            // player loop logs script exceptions through LogException.
            Debug.LogError(e.ToString());
        }

        /// <summary>
        /// Only these ten messages are ever sent; FixedUpdate, OnCollisionEnter2D and the other
        /// collision messages, OnApplicationQuit and the rest of Unity's script messages are never
        /// called here.
        /// </summary>
        internal sealed class MsgSet { public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, Enter, Stay, Exit; }
        static readonly Dictionary<Type, MsgSet> msgs = new Dictionary<Type, MsgSet>();
        internal static MsgSet Msgs(Type t)
        {
            if (msgs.TryGetValue(t, out var m)) return m;
            return msgs[t] = new MsgSet
            {
                Awake = FindMethod(t, "Awake", 0), OnEnable = FindMethod(t, "OnEnable", 0), Start = FindMethod(t, "Start", 0),
                Update = FindMethod(t, "Update", 0), LateUpdate = FindMethod(t, "LateUpdate", 0), OnDisable = FindMethod(t, "OnDisable", 0),
                OnDestroy = FindMethod(t, "OnDestroy", 0), Enter = FindMethod(t, "OnTriggerEnter2D", 1), Stay = FindMethod(t, "OnTriggerStay2D", 1), Exit = FindMethod(t, "OnTriggerExit2D", 1),
            };
        }
        /// <summary>An instance method of that name and parameter count, any visibility, on the type or its bases (not the engine's own bases).</summary>
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            if (methods.TryGetValue((type, name, paramCount), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition) { found = m; goto done; }
            done:
            return methods[(type, name, paramCount)] = found;
        }
        internal static void Invoke(Object target, MethodInfo m, object[] args)
        {
            try
            {
                var r = m.Invoke(target, args);
                // An enumerator returned by any message, Awake and Update included, is started as
                // a coroutine here; Unity does not run Awake, Update or LateUpdate as coroutines.
                if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e, m.Name);
            }
            catch (Exception ex) { Report(ex); }
        }
        static void Send(Object target, MethodInfo m, object arg = null) { if (m != null) Invoke(target, m, arg == null ? null : new[] { arg }); }
        internal static void SendLifecycle(Object target, string msg) => Send(target, FindMethod(target.GetType(), msg, 0));

        internal static void Register(GameObject g) => objects.Add(g);
        internal static IEnumerable<GameObject> LiveObjects() { foreach (var g in objects.ToArray()) if (!g.destroyed) yield return g; }
        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (var g in objects) if (!g.destroyed && g.transform.parentInternal == null) { if (g.transform == t) return i; i++; }
            return -1;
        }

        internal static void ComponentAdded(Component c, bool wake)
        {
            if (!(c is Behaviour b)) return;
            behaviours.Add(b);
            if (wake && c.m_GameObject.activeCache) Wake(b);
        }
        static void Wake(Behaviour b)
        {
            if (b.destroyed || !b.m_GameObject.activeCache) return;
            if (!b.awoken) { b.awoken = true; Send(b, Msgs(b.GetType()).Awake); }
            if (b.m_Enabled && !b.onEnabledCalled && !b.destroyed && b.m_GameObject.activeCache)
            {
                b.onEnabledCalled = true;
                Send(b, Msgs(b.GetType()).OnEnable);
                if (!b.started && !b.startQueued) { b.startQueued = true; pendingStart.Add(b); }
            }
        }
        static void Disable(Behaviour b)
        {
            if (!b.onEnabledCalled) return;
            b.onEnabledCalled = false;
            Send(b, Msgs(b.GetType()).OnDisable);
        }
        internal static void EnabledChanged(Behaviour b)
        {
            if (b.destroyed || b.m_GameObject == null || !b.m_GameObject.activeCache) return;
            if (b.m_Enabled) Wake(b); else Disable(b);
        }
        /// <summary>Brings the subtree's cached active state up to date, sending Awake/OnEnable or OnDisable (and stopping coroutines).</summary>
        internal static void RefreshActivation(GameObject root)
        {
            foreach (var g in Subtree(root))
            {
                bool now = !g.destroyed && g.activeInHierarchy;
                if (now == g.activeCache) continue;
                g.activeCache = now;
                foreach (var c in g.components.ToArray())
                    if (c is Behaviour b && !b.destroyed) { if (now) Wake(b); else Disable(b); }
                if (!now) foreach (var co in coroutines) if (co.owner.m_GameObject == g) co.done = true;
            }
        }
        static List<GameObject> Subtree(GameObject root)
        {
            var l = new List<GameObject> { root };
            for (int i = 0; i < l.Count; i++) foreach (var t in l[i].transform.children) l.Add(t.m_GameObject);
            return l;
        }

        static void RunStarts()
        {
            for (int guard = 0; pendingStart.Count > 0 && guard < 100; guard++)
            {
                var list = pendingStart.ToArray(); pendingStart.Clear();
                foreach (var b in list)
                {
                    b.startQueued = false;
                    if (b.destroyed || b.started || !b.onEnabledCalled) continue;
                    b.started = true;
                    Send(b, Msgs(b.GetType()).Start);
                }
            }
        }

        // ---------------- destroy ----------------
        internal static void QueueDestroy(Object obj, float t)
        {
            if (Object.IsNull(obj)) return;
            destroyQueue.Add((obj, t > 0 ? Time.time + t : float.NegativeInfinity));
        }
        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var ready = destroyQueue.FindAll(d => d.at <= Time.time);
                if (ready.Count == 0) break;
                destroyQueue.RemoveAll(d => d.at <= Time.time);
                foreach (var d in ready) DestroyNow(d.obj, true);
            }
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }
        internal static void DestroyNow(Object obj, bool messages)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                var all = Subtree(go);
                if (messages)
                    foreach (var g in all)
                        foreach (var c in g.components.ToArray())
                            if (c is Behaviour b && !b.destroyed) { Disable(b); if (b.awoken) Send(b, Msgs(b.GetType()).OnDestroy); }
                go.transform.AttachRaw(null);
                foreach (var g in all)
                {
                    g.destroyed = true; g.activeCache = false;
                    foreach (var c in g.components) { c.destroyed = true; if (c is Behaviour b) b.onEnabledCalled = false; }
                }
                foreach (var co in coroutines) if (co.owner.destroyed) co.done = true;
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                if (messages && c is Behaviour b) { Disable(b); if (b.awoken) Send(b, Msgs(b.GetType()).OnDestroy); }
                c.m_GameObject?.components.Remove(c);
                c.destroyed = true;
                foreach (var co in coroutines) if (co.owner == c) co.done = true;
            }
            else
            {
                if (messages) { SendLifecycle(obj, "OnDisable"); SendLifecycle(obj, "OnDestroy"); }
                obj.destroyed = true;
            }
        }
        internal static void KeepOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.gameObject;
            if (g != null) g.transform.root.gameObject.keepOnLoad = true;
        }

        static void DoSceneLoad()
        {
            string name = pendingScene; pendingScene = null;
            foreach (var g in objects.ToArray())
                if (!g.destroyed && g.transform.parentInternal == null && !g.keepOnLoad) DestroyNow(g, true);
            destroyQueue.RemoveAll(d => Object.IsNull(d.obj));
            objects.RemoveAll(g => g.destroyed); behaviours.RemoveAll(b => b.destroyed);
            ActiveScene = name;
            scenes[name]();
        }

        // ---------------- find ----------------
        internal static List<Object> FindAll(Type type, bool firstOnly = false)
        {
            var l = new List<Object>();
            foreach (var g in objects)
            {
                if (g.destroyed || !g.activeCache) continue;
                if (type.IsInstanceOfType(g)) l.Add(g);
                else foreach (var c in g.components) if (!c.destroyed && type.IsInstanceOfType(c)) l.Add(c);
                if (firstOnly && l.Count > 0) break;
            }
            return l;
        }

        // ---------------- coroutines ----------------
        internal static UnityEngine.Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (mb.destroyed || mb.m_GameObject == null || !mb.m_GameObject.activeCache)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb.name}' is inactive!");
                return null;
            }
            var c = new UnityEngine.Coroutine { owner = mb, root = routine, method = method };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }
        internal static void StopCoroutines(MonoBehaviour mb, Predicate<UnityEngine.Coroutine> match)
        {
            foreach (var c in coroutines) if (c.owner == (object)mb && !c.done && match(c)) c.done = true;
        }
        static void Step(UnityEngine.Coroutine c)
        {
            c.lastFrame = Time.frameCount; c.wait = null;
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); } catch (Exception e) { Report(e); c.done = true; return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); if (c.stack.Count == 0) c.done = true; continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y;
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                return;
            }
        }
        static void RunCoroutines()
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.m_GameObject.activeCache) { c.done = true; continue; }
                bool ready = c.wait is WaitForEndOfFrame || c.lastFrame < Time.frameCount && (c.wait is WaitForSeconds ? Time.time >= c.resumeAt - 1e-4f : c.wait is UnityEngine.Coroutine o ? o.done : true);
                if (ready) Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---------------- physics ----------------
        static void StepPhysics()
        {
            var cols = new List<Collider2D>();
            foreach (var b in behaviours) if (b is Collider2D c && c.m_Enabled && !c.destroyed && c.m_GameObject.activeCache) cols.Add(c);
            var shapes = new Vector2[cols.Count][][];
            var boxes = new Bounds[cols.Count];
            for (int i = 0; i < cols.Count; i++) { shapes[i] = cols[i].WorldPaths(); boxes[i] = Collider2D.BoundsOf(shapes[i]); }
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    // A pair needs only one trigger here. No Rigidbody2D is required and layers
                    // are not checked, unlike Unity, which sends trigger messages only when one of
                    // the colliders has a Rigidbody2D and the layer collision matrix allows the
                    // pair. Pairs without a trigger produce no collision messages at all.
                    if (!a.isTrigger && !b.isTrigger || a.m_GameObject == b.m_GameObject) continue;
                    if (!Overlap2D(boxes[i], boxes[j]) || !Collider2D.ShapesOverlap(shapes[i], shapes[j])) continue;
                    now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                }
            foreach (var p in now)
            {
                bool stay = contacts.Contains(p);
                Contact(p.Item1, p.Item2, stay ? 1 : 0); Contact(p.Item2, p.Item1, stay ? 1 : 0);
            }
            foreach (var p in contacts) if (!now.Contains(p)) { Contact(p.Item1, p.Item2, 2); Contact(p.Item2, p.Item1, 2); }
            contacts = now;
        }
        static bool Overlap2D(Bounds a, Bounds b) => a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y;
        static void Contact(Collider2D self, Collider2D other, int kind)
        {
            var g = self.m_GameObject;
            if (g == null || g.destroyed || !g.activeCache) return;
            foreach (var c in g.components.ToArray())
                if (c is Behaviour b && !b.destroyed)
                {
                    var m = Msgs(b.GetType());
                    Send(b, kind == 0 ? m.Enter : kind == 1 ? m.Stay : m.Exit, other);
                }
        }
        /// <summary>True while the two colliders touch (as of the last frame).</summary>
        internal static bool Touching(Collider2D a, Collider2D b) => contacts.Contains((a, b)) || contacts.Contains((b, a));

        // ---------------- instantiate ----------------
        internal static Object Clone(Object original, Transform parent, bool setPose, Vector3 pos, Quaternion rot, bool worldStays = false)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                var so = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = so;
                CopySerialized(original, so, map, 0);
                so.name = original.name + "(Clone)";
                SendLifecycle(so, "Awake"); SendLifecycle(so, "OnEnable");
                return so;
            }
            var srcRoot = original as GameObject ?? ((Component)original).gameObject;
            var pairs = new List<(Component, Component)>();
            var root = CloneTree(srcRoot, parent, map, pairs);
            foreach (var (a, b) in pairs) CopySerialized(a, b, map, 0);
            foreach (var (_, b) in pairs) ComponentAdded(b, false);
            root.name = srcRoot.name + "(Clone)";
            // Unity's Instantiate copies the source's active flag, so an inactive original gives
            // an inactive copy. Here a MakePrefab root comes out active, since its inactive state
            // only marks it as an asset.
            if (srcRoot.isPrefab) root.m_Active = true;
            var rt = root.transform;
            if (setPose) { rt.position = pos; rt.rotation = rot; }
            else if (worldStays || parent == null && srcRoot.transform.parentInternal != null) { rt.position = srcRoot.transform.position; rt.rotation = srcRoot.transform.rotation; }
            RefreshActivation(root);
            return (Object)map[original];
        }
        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var st = src.transform;
            Transform t;
            if (st is RectTransform sr) t = new RectTransform { sizeDelta = sr.sizeDelta, pivot = sr.pivot, anchorMin = sr.anchorMin, anchorMax = sr.anchorMax };
            else t = new Transform();
            t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
            var g = new GameObject(src.name, t) { tag = src.tag, layer = src.layer, m_Active = src.m_Active };
            map[src] = g; map[st] = t;
            objects.Add(g);
            t.AttachRaw(parent);
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_GameObject = g;
                if (c is Behaviour cb) ((Behaviour)n).m_Enabled = cb.m_Enabled;
                g.components.Add(n); map[c] = n; pairs.Add((c, n));
            }
            foreach (var ch in st.children.ToArray()) CloneTree(ch.m_GameObject, t, map, pairs);
            return g;
        }

        static readonly Dictionary<(Type, bool), FieldInfo[]> fieldCache = new Dictionary<(Type, bool), FieldInfo[]>();
        /// <summary>Fields Unity would serialize (public or [SerializeField], not static/const/readonly/[NonSerialized]/delegates), or every instance field when all is set.</summary>
        static FieldInfo[] Fields(Type type, bool all)
        {
            if (fieldCache.TryGetValue((type, all), out var r)) return r;
            var l = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (all || !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        l.Add(f);
            return fieldCache[(type, all)] = l.ToArray();
        }
        static bool IsEventsType(Type t) { for (; t != null; t = t.BaseType) if (t.Namespace == "UnityEngine.Events") return true; return false; }
        static void CopySerialized(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Fields(src.GetType(), false))
                if (TryCopy(f.GetValue(src), map, depth, out var v)) f.SetValue(dst, v);
        }
        /// <summary>Copies a serialized value: Object references re-pointed into the clone, collections and [Serializable] classes deep-copied.</summary>
        static bool TryCopy(object v, Dictionary<object, object> map, int depth, out object result)
        {
            result = v;
            if (v == null || v is string) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) result = m; return true; }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t == typeof(decimal)) return true;
            if (depth > 10) { result = null; return true; }
            if (v is Delegate) return false;
            if (t.IsArray)
            {
                var a = (Array)v; var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { if (!TryCopy(a.GetValue(i), map, depth + 1, out var e)) return false; n.SetValue(e, i); }
                result = n; return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) { if (!TryCopy(x, map, depth + 1, out var e)) return false; n.Add(e); }
                result = n; return true;
            }
            if (t.IsValueType)
            {
                if (t.Namespace == "UnityEngine") return true;
                var copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                foreach (var f in Fields(t, true)) f.SetValue(copy, f.GetValue(v));
                foreach (var f in Fields(t, false)) if (TryCopy(f.GetValue(v), map, depth + 1, out var e)) f.SetValue(copy, e);
                result = copy; return true;
            }
            if (!IsEventsType(t) && ((t.Attributes & TypeAttributes.Serializable) == 0 || t.Namespace != null && t.Namespace.StartsWith("System"))) return false;
            object inst;
            try { inst = Activator.CreateInstance(t, true); } catch { inst = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
            CopySerialized(v, inst, map, depth + 1);
            result = inst; return true;
        }
    }
}
