// Stand-in for UnityEngine (engine object model); not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Models an engine object graph. A GameObject holds its components, and its Transform is
    /// always the first one. Transforms link into a parent tree, and scene membership together with
    /// active flags decides when Awake, OnEnable and OnDisable go out through EngineLoop.
    /// Instantiate rebuilds a GameObject tree with fresh components, then copies public or
    /// [SerializeField] fields from each source component. References to objects inside the copied
    /// tree are remapped to their copies, and outside references are kept.
    /// </summary>
    public class Object
    {
        internal string objectName = "";
        internal bool dead;

        public string name
        {
            get => this is Component c ? c.go.objectName : objectName;
            set { if (this is Component c) c.go.objectName = value; else objectName = value; }
        }

        static bool Gone(Object o) => o is null || o.dead;
        public static bool operator ==(Object a, Object b) => Gone(a) ? Gone(b) : (object)a == b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object exists) => !Gone(exists);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public static void Destroy(Object obj) { if (obj) EngineLoop.doomed.Add(obj); }
        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, (position, rotation));

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var r = new List<T>();
            foreach (var g in EngineLoop.sceneObjects)
                if (g.ActiveInTree)
                {
                    if (g is T x) r.Add(x);
                    foreach (var c in g.components) if (c is T y) r.Add(y);
                }
            return r.ToArray();
        }

        static T Clone<T>(T o, Transform parent, (Vector3 pos, Quaternion rot)? pose) where T : Object
        {
            var src = o as GameObject ?? (o as Component)?.go;
            if (src is null) return (T)o.MemberwiseClone();
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var sources = new List<Component>();
            var root = Copy(src, map, sources);
            root.objectName = src.objectName + "(Clone)";
            foreach (var c in sources) CopyFields(c, map[c], c.GetType(), map);
            var t = root.transform;
            if (parent is not null) { t.parentTransform = parent; parent.children.Add(t); }
            else { t.localPosition = src.transform.position; t.localRotation = src.transform.rotation; }
            if (pose is { } given) { t.position = given.pos; t.rotation = given.rot; }
            root.SetInScene(parent is null || parent.go.scene);
            if (root.Live) root.Activate(true);
            return (T)map[o];
        }

        static GameObject Copy(GameObject s, Dictionary<object, object> map, List<Component> sources)
        {
            var g = new GameObject(s.objectName, (Transform)Activator.CreateInstance(s.transform.GetType()), false) { isActiveSelf = s.isActiveSelf, layer = s.layer };
            map[s] = g;
            foreach (var c in s.components)
            {
                Component d = g.transform;
                if (c is not Transform) { d = (Component)Activator.CreateInstance(c.GetType(), true); d.go = g; g.components.Add(d); }
                d.isEnabled = c.isEnabled; map[c] = d; sources.Add(c);
            }
            foreach (var child in s.transform.children)
            {
                var k = Copy(child.go, map, sources).transform;
                k.parentTransform = g.transform; g.transform.children.Add(k);
            }
            return g;
        }

        // Unity-like serialization: public or [SerializeField] fields, no delegates; references into the tree remapped.
        static void CopyFields(object a, object b, Type t, Dictionary<object, object> map)
        {
            for (; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        var v = CopyValue(f.GetValue(a), map);
                        if (v != Skip) f.SetValue(b, v);
                    }
        }

        static readonly object Skip = new object();

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            object CopyElement(object x) { x = CopyValue(x, map); return x == Skip ? null : x; }
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string: return v;
                case Array a:
                    var r = (Array)a.Clone();
                    for (int i = 0; i < a.Length; i++) r.SetValue(CopyElement(a.GetValue(i)), i);
                    return r;
                case IList l when v.GetType().IsGenericType:
                    var n = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) n.Add(CopyElement(e));
                    return n;
            }
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (!t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace?.StartsWith("System") == true) return Skip;
            var c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, c, t, map);
            return c;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool isEnabled = true, awoken, started;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool isActiveSelf = true, scene;
        public int layer;
        public Transform transform { get; private set; }

        public GameObject(string name = "New Game Object") : this(name, new Transform(), true) { }

        internal GameObject(string name, Transform t, bool inScene)
        {
            EngineLoop.Use();
            objectName = name; transform = t; t.go = this; components.Add(t);
            if (inScene) SetInScene(true);
        }

        public GameObject gameObject => this;
        public bool activeSelf => isActiveSelf;
        public bool activeInHierarchy => Live;
        internal bool ActiveInTree => isActiveSelf && (transform.parentTransform is null || transform.parentTransform.go.ActiveInTree);
        internal bool Live => scene && ActiveInTree;

        public void SetActive(bool value)
        {
            if (isActiveSelf == value) return;
            bool was = Live;
            isActiveSelf = value;
            if (Live != was) Activate(!was);
        }

        internal void Activate(bool up)
        {
            foreach (var c in components.ToArray())
            {
                if (Live != up) return;
                if (c.dead || c is not MonoBehaviour) continue;
                if (up)
                {
                    if (!c.awoken) { c.awoken = true; EngineLoop.Send(c, "Awake"); }
                    if (c.isEnabled) EngineLoop.Send(c, "OnEnable");
                }
                else if (c.awoken && c.isEnabled) EngineLoop.Send(c, "OnDisable");
            }
            foreach (var t in transform.children.ToArray()) if (t.go.isActiveSelf) t.go.Activate(up);
        }

        internal void SetInScene(bool inScene)
        {
            if (scene != inScene)
            {
                scene = inScene;
                if (inScene) EngineLoop.sceneObjects.Add(this); else EngineLoop.sceneObjects.Remove(this);
            }
            foreach (var t in transform.children) t.go.SetInScene(inScene);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Asking for typeof(Transform) adds a second Transform as an extra component here, and the
        /// transform property keeps the first one, whereas Unity refuses and returns null.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (!r.type.IsAbstract && components.Find(r.type.IsInstanceOfType) is null) AddComponent(r.type);
            if (componentType == typeof(RectTransform)) return transform as RectTransform ?? ToRect();
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            if (Live && c is MonoBehaviour)
            {
                c.awoken = true;
                EngineLoop.Send(c, "Awake");
                if (c.isEnabled) EngineLoop.Send(c, "OnEnable");
            }
            return c;
        }

        RectTransform ToRect()
        {
            var o = transform;
            var r = new RectTransform { go = this, parentTransform = o.parentTransform, children = o.children, localPosition = o.localPosition, localRotation = o.localRotation };
            if (o.parentTransform is not null) o.parentTransform.children[o.parentTransform.children.IndexOf(o)] = r;
            foreach (var c in o.children) c.parentTransform = r;
            components[0] = transform = r;
            o.dead = true;
            return r;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Collect(l, includeInactive);
            return l.ToArray();
        }

        void Collect<T>(List<T> l, bool all)
        {
            if (!all && !ActiveInTree) return;
            foreach (var c in components) if (c is T t) l.Add(t);
            foreach (var k in transform.children) k.go.Collect(l, all);
        }

        /// <summary>
        /// No active check is made here, so components on inactive ancestors are found, whereas
        /// Unity by default skips inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t.parentTransform)
                if (t.go.GetComponent<T>() is T c) return c;
            return default;
        }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new();
        [SerializeField] internal Vector3 localPosition;
        [SerializeField] internal Quaternion localRotation = Quaternion.identity;

        public Transform parent { get => parentTransform; set => SetParent(value); }
        /// <summary>
        /// There is no scale anywhere in this stub. World position is the parent's position plus
        /// the parent-rotated local position, whereas Unity also applies parent scale.
        /// </summary>
        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition;
            set => localPosition = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
        }
        public Quaternion rotation
        {
            get => parentTransform is null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 forward => rotation * Vector3.forward;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// A root transform is left unchanged here, whereas Unity moves a root object to the end of
        /// the scene hierarchy.
        /// </summary>
        public void SetAsLastSibling()
        {
            if (parentTransform?.children.Remove(this) == true) parentTransform.children.Add(this);
        }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            this.localPosition = localPosition;
            this.localRotation = localRotation;
        }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            var (pos, rot) = (position, rotation);
            bool was = go.Live;
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            if (parent is not null && parent.go.scene != go.scene) go.SetInScene(parent.go.scene);
            if (worldPositionStays) { position = pos; rotation = rot; }
            if (go.Live != was) go.Activate(!was);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta, anchorMin = new Vector2(.5f, .5f), anchorMax = new Vector2(.5f, .5f), pivot = new Vector2(.5f, .5f);
        /// <summary>
        /// Here this is just localPosition's x and y, regardless of anchors, pivot or sizeDelta,
        /// whereas Unity measures it from the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpaceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal Type type;
        public RequireComponent(Type requiredComponent) => type = requiredComponent;
    }
}
