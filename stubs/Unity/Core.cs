// Stand-in for the Unity engine's object model: Object, GameObject, Component, Transform,
// MonoBehaviour with its lifecycle and coroutines, the active scene and the player loop.
// No renderer: a frame runs Start, Update and the coroutines of the active components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;
        /// <summary>
        /// Based on the hash code, so two objects can share an ID; Unity gives each object its own
        /// instance ID.
        /// </summary>
        public int GetInstanceID() => GetHashCode();

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name ?? GetType().Name;

        /// <summary>
        /// The delay is ignored and the object is destroyed at once. Unity waits for the delay and
        /// then for the end of the frame.
        /// </summary>
        public static void Destroy(Object obj, float delay = 0) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyGameObject();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        /// <summary>
        /// Does nothing here; Unity moves the object out of the scene so that loading another scene
        /// keeps it.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);
        /// <summary>
        /// worldPositionStays is ignored and the clone keeps the original's local values; in Unity,
        /// true keeps the clone's world pose.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent);
        /// <summary>
        /// Position and rotation are ignored here, whereas Unity places the clone at them.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent);

        static Object Clone(Object original, Transform parent)
        {
            if (original is GameObject go) return go.CloneHierarchy(parent);
            if (original is Component c)
            {
                var copy = c.gameObject.CloneHierarchy(parent);
                return copy.GetComponents<Component>()[Array.IndexOf(c.gameObject.GetComponents<Component>(), c)];
            }
            return (Object)original.MemberwiseClone();
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static Object FindObjectOfType(Type type) => FindObjectsOfType<Component>().FirstOrDefault(type.IsInstanceOfType);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var result = new List<T>();
            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                if (!includeInactive && !root.activeSelf) continue;
                if (root is T t) result.Add(t);
                result.AddRange(root.GetComponentsInChildren<T>(includeInactive));
            }
            return result.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        List<Component> components = new List<Component>();
        bool active = true;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every object here gets a RectTransform; in Unity, a plain GameObject has an ordinary
            // Transform.
            AddComponent(typeof(RectTransform));
            Scene.roots.Add(this);
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => SceneManager.GetActiveScene();

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            bool now = activeInHierarchy;
            if (!was && now) PlayerLoop.Activate(this);
            else if (was && !now) PlayerLoop.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type) && components.Count > 0) return components[0];
            // Only the first type of each RequireComponent is added, while Unity adds every listed
            // type.
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (require.m_Type0 != null && !typeof(Transform).IsAssignableFrom(require.m_Type0) && GetComponent(require.m_Type0) == null)
                    AddComponent(require.m_Type0);
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            if (activeInHierarchy) PlayerLoop.Activate(component);
            return component;
        }

        internal void RemoveComponent(Component c)
        {
            if (activeInHierarchy) PlayerLoop.Deactivate(c);
            c.destroyed = true;
            components.Remove(c);
        }

        internal void DestroyGameObject()
        {
            if (activeInHierarchy) PlayerLoop.Deactivate(this);
            foreach (var child in transform.Children.ToList()) child.gameObject.DestroyGameObject();
            foreach (var c in components) { PlayerLoop.Forget(c); c.destroyed = true; }
            transform.SetParent(null);
            Scene.roots.Remove(this);
            destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeSelf) return;
            result.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.Children) Collect(child.gameObject, includeInactive, result);
        }

        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.GetComponents<T>());
            return result.ToArray();
        }

        public void SendMessage(string methodName, object value = null) => BroadcastTo(new[] { this }, methodName, value);
        public void BroadcastMessage(string methodName, object value = null) => BroadcastTo(GetComponentsInChildren<Transform>(true).Select(t => t.gameObject), methodName, value);

        static void BroadcastTo(IEnumerable<GameObject> gameObjects, string methodName, object value)
        {
            foreach (var go in gameObjects)
                foreach (var c in go.components.ToList())
                {
                    var m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (m != null) m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
                }
        }

        /// <summary>
        /// Matches the bare name only; Unity's GameObject.Find also accepts a slash-separated path.
        /// </summary>
        public static GameObject Find(string name) => FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);

        internal GameObject CloneHierarchy(Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            PlayerLoop.suspended = true;
            GameObject copy;
            try
            {
                copy = CopyTree(map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component) RemapFields(pair.Value, map);
                copy.name = name + "(Clone)";
                copy.active = false;
                copy.transform.SetParent(parent, false);
            }
            finally { PlayerLoop.suspended = false; }
            copy.SetActive(active);
            return copy;
        }

        GameObject CopyTree(Dictionary<Object, Object> map)
        {
            var copy = (GameObject)MemberwiseClone();
            copy.components = new List<Component>();
            map[this] = copy;
            Scene.roots.Add(copy);
            foreach (var c in components)
            {
                var cc = c.CloneComponent();
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in transform.Children.ToList())
            {
                var childCopy = child.gameObject.CopyTree(map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        static void RemapFields(object target, Dictionary<Object, Object> map)
        {
            for (var type = target.GetType(); type != null && type != typeof(Object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(target);
                    if (value is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(target, mapped);
                    else if (value is Events.UnityEventBase e) f.SetValue(target, e.CloneFor(map));
                    else if (value is IList list && !(value is Array) && f.FieldType.IsGenericType && typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]) && !(f.DeclaringType == typeof(Transform)))
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (var item in list) copy.Add(item is Object io && map.TryGetValue(io, out var m) ? m : item);
                        f.SetValue(target, copy);
                    }
                }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
        public void BroadcastMessage(string methodName, object value = null) => gameObject.BroadcastMessage(methodName, value);
        internal virtual Component CloneComponent()
        {
            // MemberwiseClone shares every reference that is not an Object, such as arrays, lists
            // and plain classes, between original and copy. Unity's Instantiate copies serialised
            // fields.
            var copy = (Component)MemberwiseClone();
            if (copy is MonoBehaviour mb) mb.awoken = mb.started = false;
            return copy;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> Children = new List<Transform>();
        Transform _parent;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localEulerAngles;
        public Vector3 eulerAngles;

        public Transform parent { get => _parent; set => SetParent(value); }
        public int childCount => Children.Count;
        public Transform root => _parent == null ? this : _parent.root;
        public Vector3 position
        {
            // Parent rotation is left out: only the scaled offset is added. In Unity the offset is
            // also rotated.
            get => _parent == null ? localPosition : _parent.position + Vector3.Scale(localPosition, _parent.lossyScale);
            set => localPosition = _parent == null ? value : Vector3.Scale(value - _parent.position, _parent.lossyScale.Inverse());
        }
        /// <summary>
        /// This is just the local rotation; in Unity it also includes every parent's rotation.
        /// </summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(localScale, _parent.lossyScale);
        /// <summary>
        /// Fixed axes whatever the rotation; in Unity, right and up turn with the transform.
        /// </summary>
        public Vector3 right => Vector3.right;
        public Vector3 up => Vector3.up;

        public Transform GetChild(int index) => Children[index];
        public int GetSiblingIndex() => _parent == null ? Scene.roots.IndexOf(gameObject) : _parent.Children.IndexOf(this);
        public void SetSiblingIndex(int index) { if (_parent == null) return; _parent.Children.Remove(this); _parent.Children.Insert(Math.Min(Math.Max(index, 0), _parent.Children.Count), this); }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        /// <summary>
        /// Searches direct children by exact name only; Unity's Transform.Find also accepts a
        /// slash-separated path.
        /// </summary>
        public Transform Find(string n) => Children.FirstOrDefault(c => c.gameObject.name == n);
        public Transform FindChild(string n) => Find(n);
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t._parent) if (t == p) return true; return false; }
        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
        public void DetachChildren() { foreach (var c in Children.ToList()) c.SetParent(null); }
        public void Translate(Vector3 v) => localPosition += v;
        /// <summary>
        /// Only localEulerAngles changes, and localRotation stays as it was; Unity's Rotate turns
        /// the transform itself.
        /// </summary>
        public void Rotate(Vector3 v) => localEulerAngles += v;
        public Vector3 TransformPoint(Vector3 p) => position + Vector3.Scale(p, lossyScale);
        public Vector3 InverseTransformPoint(Vector3 p) => Vector3.Scale(p - position, lossyScale.Inverse());

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>
        /// worldPositionStays is ignored and local values are kept; with true, Unity recomputes
        /// local values so the world pose stays the same.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            var go = gameObject;
            bool was = go.activeInHierarchy;
            if (_parent != null) _parent.Children.Remove(this); else Scene.roots.Remove(go);
            _parent = p;
            if (p != null) p.Children.Add(this); else if (!go.destroyed) Scene.roots.Add(go);
            bool now = go.activeInHierarchy;
            if (!was && now) PlayerLoop.Activate(go);
            else if (was && !now) PlayerLoop.Deactivate(go);
        }

        internal override Component CloneComponent()
        {
            var t = (Transform)base.CloneComponent();
            t.Children = new List<Transform>();
            t._parent = null;
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin;
        public Vector2 offsetMax;
        /// <summary>
        /// Built from sizeDelta and pivot alone, without anchors or parent size, unlike Unity. For
        /// example, size 100x50 with pivot 0.5 gives (-50, -25, 100, 50).
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        public void SetSizeWithCurrentAnchors(Axis axis, float size) { if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size; }
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect; var p = position; var s = lossyScale;
            corners[0] = p + new Vector3(r.xMin * s.x, r.yMin * s.y);
            corners[1] = p + new Vector3(r.xMin * s.x, r.yMax * s.y);
            corners[2] = p + new Vector3(r.xMax * s.x, r.yMax * s.y);
            corners[3] = p + new Vector3(r.xMax * s.x, r.yMin * s.y);
        }
        public enum Axis { Horizontal, Vertical }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy) PlayerLoop.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        public bool useGUILayout = true;

        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName)
            => StartCoroutine((IEnumerator)GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null));
        public void StopCoroutine(Coroutine routine) => PlayerLoop.StopCoroutine(routine);
        public void StopCoroutine(IEnumerator routine) => PlayerLoop.StopCoroutine(this, routine);
        public void StopAllCoroutines() => PlayerLoop.StopAll(this);
        public void Invoke(string methodName, float time) => StartCoroutine(InvokeLater(methodName, time));
        /// <summary>
        /// Does nothing, so a pending Invoke still runs; Unity's CancelInvoke stops it.
        /// </summary>
        public void CancelInvoke() { }
        public static void print(object message) => Debug.Log(message);

        IEnumerator InvokeLater(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null);
        }
    }

    public class YieldInstruction { }
    public class CustomYieldInstruction : YieldInstruction, IEnumerator
    {
        public virtual bool keepWaiting => false;
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal IEnumerator root;
        internal float waitUntil;
        internal Coroutine waitFor;
        internal bool done;
    }

    /// <summary>The engine's frame: lifecycle calls, Update and coroutines. The host calls Frame() once a frame.</summary>
    public static class PlayerLoop
    {
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool suspended;
        static readonly BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static void Call(Component c, string method)
        {
            for (var type = c.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var m = type.GetMethod(method, Any | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try
                {
                    var result = m.Invoke(c, null);
                    if (result is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
                }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
                return;
            }
        }

        internal static void Activate(GameObject go)
        {
            if (suspended) return;
            foreach (var c in go.GetComponents<Component>()) Activate(c);
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        internal static void Activate(Component c)
        {
            if (suspended) return;
            if (!(c is MonoBehaviour mb) || c.destroyed) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed) Call(mb, "OnEnable");
        }

        internal static void Deactivate(GameObject go)
        {
            if (suspended) return;
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            foreach (var c in go.GetComponents<Component>()) Deactivate(c);
        }

        internal static void Deactivate(Component c)
        {
            if (suspended) return;
            if (!(c is MonoBehaviour mb) || !mb.awoken) return;
            StopAll(mb);
            if (mb.enabled) Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (b.enabled) Activate(mb);
            else { StopAll(mb); Call(mb, "OnDisable"); }
        }

        internal static void Forget(Component c) { if (c is MonoBehaviour mb) StopAll(mb); }

        /// <summary>One frame: Start for new components, Update, the coroutines, LateUpdate; then input and time advance.</summary>
        public static void Frame()
        {
            // No FixedUpdate, OnGUI or rendering step runs here, unlike Unity's frame.
            var behaviours = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToList();
            foreach (var b in behaviours)
                if (!b.started && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
            foreach (var b in behaviours)
                if (b.isActiveAndEnabled) Call(b, "Update");
            RunCoroutines();
            foreach (var b in behaviours)
                if (b.isActiveAndEnabled) Call(b, "LateUpdate");
            Time.Advance();
            Input.EndFrame();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            Step(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) { if (co != null) { co.done = true; coroutines.Remove(co); } }
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner && c.root == routine).ToList()) StopCoroutine(co);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner).ToList()) StopCoroutine(co);
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.waitFor != null && !co.waitFor.done) continue;
                if (Time.time < co.waitUntil) continue;
                Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void Step(Coroutine co)
        {
            co.waitFor = null;
            co.waitUntil = 0;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.done = true; return; }
                if (!moved) { co.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case null: return;
                    case WaitForSeconds w: co.waitUntil = Time.time + w.seconds; return;
                    // Counts against Time.time, like WaitForSeconds; Unity measures this wait in
                    // unscaled real time.
                    case WaitForSecondsRealtime w: co.waitUntil = Time.time + w.seconds; return;
                    case Coroutine other: co.waitFor = other; return;
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    // WaitForEndOfFrame and WaitForFixedUpdate resume at the next frame's
                    // coroutine pass. Unity resumes them at the end of the same frame or at a
                    // fixed update.
                    default: return;
                }
            }
            co.done = true;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class PropertyAttribute : Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    public sealed class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
    public sealed class ExecuteInEditMode : Attribute { }
    public sealed class ExecuteAlways : Attribute { }
    public sealed class DisallowMultipleComponent : Attribute { }
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } public ContextMenu(string itemName, bool isValidateFunction) { } }
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        public string name => "Main";
        public bool isLoaded => true;
        public GameObject[] GetRootGameObjects() => roots.Where(r => !r.destroyed).ToArray();
        public int rootCount => roots.Count;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
        /// <summary>
        /// Loading does nothing here, so the current objects stay; Unity replaces the scene's
        /// objects.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) { }
        public static void LoadScene(string sceneName) { }
    }
}
