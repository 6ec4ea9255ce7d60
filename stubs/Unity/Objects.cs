// Stand-in for the Unity engine's object model: Object, GameObject, components, Transform and
// RectTransform (anchors, pivot, rotation and scale giving real world corners), MonoBehaviour
// and the frame loop (Host) that calls Awake/Start/Update/LateUpdate/OnGUI. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        internal bool destroyed;
        public virtual string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _id;

        private static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb) return la == lb;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && !Alive(this);
        public override int GetHashCode() => _id;
        public override string ToString() => name;

        // Destruction happens at the end of the frame, as in the engine.
        public static void Destroy(Object o) { if (Alive(o)) Host.QueueDestroy(o); }
        /// <summary>
        /// The delay argument is ignored here, so the object is queued for the end of the current
        /// frame; Unity waits the given number of seconds first.
        /// </summary>
        public static void Destroy(Object o, float t) => Destroy(o);
        public static void DestroyImmediate(Object o) { if (Alive(o)) o.DestroyNow(); }
        /// <summary>
        /// Empty body in this stub; Unity keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }

        internal virtual void DestroyNow() => destroyed = true;

        /// <summary>
        /// Only enabled behaviours are searched here, so a Transform, a GameObject or a disabled
        /// behaviour is never found; Unity searches all active loaded objects of the type.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object =>
            Host.AllBehaviours().OfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            base.name = name;
            bool rect = types.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            var tr = rect ? new RectTransform() : new Transform();
            Attach(tr);
            Host.Remember(tr);
            foreach (var t in types)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool was = activeInHierarchy;
            _active = value;
            if (was != activeInHierarchy) transform.HierarchyActiveChanged();
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t))
            {
                // Becoming a UI object swaps the plain Transform for a RectTransform.
                if (t == typeof(RectTransform) && !(transform is RectTransform))
                {
                    var old = transform;
                    var rt = new RectTransform();
                    rt.gameObject = this;
                    components[0] = rt;
                    rt.TakeOver(old);
                    return rt;
                }
                return transform;
            }
            // DisallowMultipleComponent is not checked here, so a second copy of such a component
            // can be added; Unity refuses it.
            foreach (RequireComponent req in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var need in new[] { req.m_Type0, req.m_Type1 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            var c = (Component)Activator.CreateInstance(t, true);
            Attach(c);
            c.OnAdded();
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component GetComponent(Type t) => components.FirstOrDefault(c => !c.destroyed && t.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        /// <summary>
        /// Inactive objects are matched here too; Unity's GameObject.Find returns only active ones.
        /// </summary>
        public static GameObject Find(string name) =>
            Host.Roots().Select(r => r.FindDeep(name)).FirstOrDefault(t => t != null)?.gameObject;

        internal override void DestroyNow()
        {
            if (destroyed) return;
            var tr = transform;
            foreach (var child in tr.Children.ToList()) child.gameObject.DestroyNow();
            foreach (var c in components.ToList()) if (c != tr) c.DestroyNow();
            tr.SetParent(null, false);
            Host.Forget(tr);
            tr.destroyed = destroyed = true;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t2) { m_Type0 = t; m_Type1 = t2; }
    }

    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    /// <summary>
    /// The constructor arguments are dropped in this stub; Unity's attribute keeps the min and max
    /// values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string s) { } }

    public class Component : Object
    {
        private GameObject _go;
        public GameObject gameObject { get => _go; internal set => _go = value; }
        public Transform transform => _go.transform;
        public override string name { get => _go.name; set => _go.name = value; }
        public string tag => _go.tag;
        public Component GetComponent(Type t) => _go.GetComponent(t);
        public T GetComponent<T>() => _go.GetComponent<T>();
        public bool TryGetComponent<T>(out T c) => _go.TryGetComponent(out c);
        public T[] GetComponents<T>() => _go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _go.GetComponentInParent<T>();

        internal virtual void OnAdded() { }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform) return; // a Transform goes with its GameObject
            OnRemoved();
            destroyed = true;
            _go.components.Remove(this);
        }

        internal virtual void OnRemoved() { }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy) Host.Toggle(this, value);
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy && !destroyed;

        internal override void OnAdded() => Host.Added(this);
        internal override void OnRemoved()
        {
            if (isActiveAndEnabled) Host.Toggle(this, false);
            Host.Call(this, "OnDestroy");
        }
    }

    // Magic methods (Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy) are
    // found by name and called by Host, as the engine does.
    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Host.Start runs the whole iterator at once inside this call, so yields don't wait and a
        /// yielded nested routine is not run; Unity resumes the coroutine across later frames.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) { Host.Start(routine); return new Coroutine(); }
        /// <summary>
        /// Empty body in this stub; Unity stops the coroutines running on this behaviour.
        /// </summary>
        public void StopAllCoroutines() { }
        /// <summary>
        /// The method runs at once and the delay is ignored here; Unity calls it after the given
        /// number of seconds.
        /// </summary>
        public void Invoke(string method, float time) => Host.Call(this, method);
    }

    public sealed class Coroutine { }

    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public int childCount => Children.Count;
        public Transform GetChild(int i) => Children[i];
        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
        public Transform root => _parent == null ? this : _parent.root;

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            bool wasActive = gameObject.activeInHierarchy;
            Matrix4x4 world = localToWorldMatrix;
            Vector3 worldPos = position;
            if (_parent != null) _parent.Children.Remove(this);
            else Host.Forget(this);
            _parent = p;
            if (p != null) p.Children.Add(this);
            else if (!gameObject.destroyed) Host.Remember(this);
            // Only the world position is kept here; Unity's SetParent with worldPositionStays also
            // keeps the world rotation and scale.
            if (worldPositionStays)
            {
                Vector3 local = p != null ? p.worldToLocalMatrix.MultiplyPoint(worldPos) : worldPos;
                SetLocalFromParentSpace(local);
            }
            OnParentChanged();
            if (wasActive != gameObject.activeInHierarchy) HierarchyActiveChanged();
        }

        internal virtual void SetLocalFromParentSpace(Vector3 local) => _localPosition = local;
        internal virtual void OnParentChanged() { }

        internal void TakeOver(Transform old)
        {
            _parent = old._parent;
            if (_parent != null) _parent.Children[_parent.Children.IndexOf(old)] = this;
            else { Host.Forget(old); Host.Remember(this); }
            Children.AddRange(old.Children);
            foreach (var c in Children) c._parent = this;
            _localPosition = old._localPosition; _localRotation = old._localRotation; _localScale = old._localScale;
            old.destroyed = true;
        }

        /// <summary>
        /// A root always gives 0 in this stub; Unity gives its index among the scene's root
        /// objects, and SetSiblingIndex below likewise does nothing for a root here, while Unity
        /// reorders it.
        /// </summary>
        public int GetSiblingIndex() => _parent == null ? 0 : _parent.Children.IndexOf(this);
        public void SetSiblingIndex(int i)
        {
            if (_parent == null) return;
            _parent.Children.Remove(this);
            _parent.Children.Insert(Mathf.Clamp(i, 0, _parent.Children.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.Children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        internal Transform FindDeep(string n)
        {
            if (name == n) return this;
            foreach (var c in Children) { var f = c.FindDeep(n); if (f != null) return f; }
            return null;
        }

        // Offset of the local origin inside the parent's space (RectTransform derives it from anchors).
        internal virtual Vector3 LocalOrigin => _localPosition;

        public Vector3 localPosition { get => LocalOrigin; set => SetLocalFromParentSpace(value); }
        internal Vector3 RawLocalPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => _localRotation = Quaternion.Euler(value); }
        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(LocalOrigin, _localRotation, _localScale);
                return _parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => _parent == null ? LocalOrigin : _parent.localToWorldMatrix.MultiplyPoint(LocalOrigin);
            set => SetLocalFromParentSpace(_parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint(value));
        }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint(p);
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
        public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t._parent) if (t == p) return true;
            return false;
        }

        internal void HierarchyActiveChanged()
        {
            bool active = gameObject.activeInHierarchy;
            foreach (var c in gameObject.components.ToList())
                if (c is Behaviour b && b.enabled && !b.destroyed) Host.Toggle(b, active);
            foreach (var child in Children.ToList())
                if (child.gameObject.activeSelf) child.HierarchyActiveChanged();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        private void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) return;
            list.AddRange(gameObject.GetComponents<T>());
            foreach (var c in Children) c.Collect(list, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = this; t != null; t = t._parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _anchoredPosition, _sizeDelta = new Vector2(100, 100), _pivot = new Vector2(0.5f, 0.5f);

        public event Action Changed;
        private void Dirty() => Changed?.Invoke();

        public Vector2 anchorMin { get => _anchorMin; set { _anchorMin = value; Dirty(); } }
        public Vector2 anchorMax { get => _anchorMax; set { _anchorMax = value; Dirty(); } }
        public Vector2 anchoredPosition { get => _anchoredPosition; set { _anchoredPosition = value; Dirty(); } }
        public Vector2 sizeDelta { get => _sizeDelta; set { _sizeDelta = value; Dirty(); } }
        public Vector2 pivot { get => _pivot; set { _pivot = value; Dirty(); } }
        public Vector3 anchoredPosition3D { get => anchoredPosition; set => anchoredPosition = value; }

        // The parent's rect, or the screen for a root.
        private Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, Screen.width, Screen.height);

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 size = new Vector2(pr.width * (_anchorMax.x - _anchorMin.x), pr.height * (_anchorMax.y - _anchorMin.y)) + _sizeDelta;
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        // Where the pivot sits in the parent's local space.
        internal override Vector3 LocalOrigin
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 anchorRef = new Vector2(
                    pr.x + pr.width * Mathf.LerpUnclamped(_anchorMin.x, _anchorMax.x, _pivot.x),
                    pr.y + pr.height * Mathf.LerpUnclamped(_anchorMin.y, _anchorMax.y, _pivot.y));
                var p = anchorRef + _anchoredPosition;
                return new Vector3(p.x, p.y, RawLocalPosition.z);
            }
        }

        internal override void SetLocalFromParentSpace(Vector3 local)
        {
            Vector3 now = LocalOrigin;
            _anchoredPosition += new Vector2(local.x - now.x, local.y - now.y);
            RawLocalPosition = new Vector3(0, 0, local.z);
            Dirty();
        }

        internal override void OnParentChanged() => Dirty();

        public Vector2 offsetMin
        {
            get => _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
            set
            {
                Vector2 d = value - offsetMin;
                _sizeDelta -= d;
                _anchoredPosition += Vector2.Scale(d, Vector2.one - _pivot);
                Dirty();
            }
        }

        public Vector2 offsetMax
        {
            get => _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
            set
            {
                Vector2 d = value - offsetMax;
                _sizeDelta += d;
                _anchoredPosition += Vector2.Scale(d, _pivot);
                Dirty();
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Rect pr = ParentRect;
            float parentSize = i == 0 ? pr.width * (_anchorMax.x - _anchorMin.x) : pr.height * (_anchorMax.y - _anchorMin.y);
            var s = _sizeDelta;
            s[i] = size - parentSize;
            sizeDelta = s;
        }

        // Bottom-left, top-left, top-right, bottom-right, in world space.
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            var m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) corners[i] = m.MultiplyPoint(corners[i]);
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin);
            corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax);
            corners[3] = new Vector3(r.xMax, r.yMin);
        }
    }

    public static class Time
    {
        /// <summary>
        /// timeScale is never applied here, so deltaTime equals the frame step passed to
        /// Host.RunFrame; in Unity deltaTime is the unscaled step times timeScale.
        /// </summary>
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float unscaledDeltaTime => deltaTime;
        public static float time { get; internal set; }
        public static float unscaledTime => time;
        /// <summary>
        /// Equals the accumulated frame time in this stub rather than the real time since startup
        /// that Unity reports.
        /// </summary>
        public static float realtimeSinceStartup => time;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here with fixed defaults; in Unity width and height are read-only and come from
        /// the actual display.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Application
    {
        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>
        /// The address is only recorded in OpenedUrls here; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => OpenedUrls.Add(url);
        /// <summary>
        /// Always true in this stub; Unity reports whether the application window has focus.
        /// </summary>
        public static bool isFocused => true;
        public static string version => "stand-in";
    }

    public static class Debug
    {
        public static void Log(object o) => Console.WriteLine(o);
        public static void LogWarning(object o) => Console.WriteLine("Warning: " + o);
        public static void LogError(object o) => Console.WriteLine("Error: " + o);
    }

    public static class Resources
    {
        /// <summary>
        /// Does nothing here and returns an operation that is already done; Unity unloads unused
        /// assets asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public class AsyncOperation { public bool isDone => true; }

    // The frame loop: the host program calls RunFrame; each frame runs Start, Update, LateUpdate,
    // the canvas rebuild, OnGUI and the end-of-frame destruction, as the engine does.
    public static class Host
    {
        private static readonly List<Transform> _roots = new List<Transform>();
        private static readonly List<Behaviour> _enabled = new List<Behaviour>();
        private static readonly HashSet<Behaviour> _started = new HashSet<Behaviour>();
        private static readonly HashSet<Behaviour> _awoken = new HashSet<Behaviour>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs before the canvases rebuild (UnityEngine.UI hooks its mesh rebuild here).</summary>
        public static event Action WillRenderCanvases;

        internal static void Remember(Transform t) { if (!_roots.Contains(t)) _roots.Add(t); }
        internal static void Forget(Transform t) => _roots.Remove(t);
        public static IEnumerable<Transform> Roots() => _roots.ToList();
        internal static IEnumerable<Behaviour> AllBehaviours() => _enabled.ToList();

        internal static void Added(Behaviour b)
        {
            if (b.gameObject.activeInHierarchy) Toggle(b, true);
        }

        internal static void Toggle(Behaviour b, bool on)
        {
            if (on)
            {
                if (_awoken.Add(b)) Call(b, "Awake");
                if (b.destroyed || !b.isActiveAndEnabled || _enabled.Contains(b)) return;
                _enabled.Add(b);
                Call(b, "OnEnable");
            }
            else if (_enabled.Remove(b)) Call(b, "OnDisable");
        }

        public static void Call(Component c, string method)
        {
            var key = (c.GetType(), method);
            if (!_methods.TryGetValue(key, out var m))
            {
                for (var t = c.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                _methods[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogError(c.GetType().Name + "." + method + ": " + e.InnerException); }
        }

        internal static void QueueDestroy(Object o) { if (!_destroyQueue.Contains(o)) _destroyQueue.Add(o); }

        internal static void Start(IEnumerator routine)
        {
            while (routine.MoveNext()) { }
        }

        public static void RunFrame(float dt = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = dt;
            Time.time += dt;
            foreach (var b in _enabled.ToList())
                if (b.isActiveAndEnabled && _started.Add(b)) Call(b, "Start");
            foreach (var b in _enabled.ToList()) if (b.isActiveAndEnabled) Call(b, "Update");
            foreach (var b in _enabled.ToList()) if (b.isActiveAndEnabled) Call(b, "LateUpdate");
            RebuildCanvases();
            RunGui();
            FlushDestroyed();
        }

        public static void RebuildCanvases() => WillRenderCanvases?.Invoke();

        /// <summary>Calls OnGUI on every enabled behaviour, inside the IMGUI pass.</summary>
        public static void RunGui()
        {
            void Pass() { foreach (var b in _enabled.ToList()) if (b.isActiveAndEnabled) Call(b, "OnGUI"); }
            GuiLog.Pass(Pass);
        }

        public static void FlushDestroyed()
        {
            var list = _destroyQueue.ToList();
            _destroyQueue.Clear();
            foreach (var o in list) o.DestroyNow();
            _started.RemoveWhere(b => b.destroyed);
            _awoken.RemoveWhere(b => b.destroyed);
        }

        /// <summary>Destroys every object, for a fresh start (tests).</summary>
        public static void Reset()
        {
            foreach (var r in _roots.ToList()) r.gameObject.DestroyNow();
            _roots.Clear();
            _enabled.Clear();
            _started.Clear();
            _awoken.Clear();
            _destroyQueue.Clear();
        }
    }
}
