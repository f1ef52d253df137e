// Engine stand-in: objects, game objects, components, transforms and Instantiate's copy rule.
// Own code, only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ContextMenu : Attribute {
        public readonly string menuItem;
        public ContextMenu(string itemName) { menuItem = itemName; }
    }
    public interface ISerializationCallbackReceiver {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public class Object {
        static int lastId;
        internal static List<Object> all = new List<Object>();
        static List<Object> pendingDestroy = new List<Object>();
        readonly int instanceId = ++lastId;
        internal bool destroyed;
        internal string m_name;

        public Object() { all.Add(this); }

        public string name {
            get => this is Component c ? c.gameObject.m_name : m_name;
            set { if (this is Component c) c.gameObject.m_name = value; else m_name = value; }
        }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceId;
        public override int GetHashCode() => instanceId;
        /// <summary>
        /// Equals compares references only in this stub, while Unity's Equals, like its ==, also
        /// treats a destroyed object as equal to null.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);

        public static bool operator ==(Object a, Object b) {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static void Destroy(Object obj) {
            if (obj) pendingDestroy.Add(obj);
        }
        /// <summary>
        /// No OnDisable or OnDestroy message reaches the destroyed behaviours here, unlike Unity. A
        /// Transform is skipped silently, where Unity reports an error.
        /// </summary>
        public static void DestroyImmediate(Object obj) {
            if (!obj) return;
            if (obj is GameObject go) {
                foreach (var child in go.transform.children.ToArray()) DestroyImmediate(child.gameObject);
                foreach (var c in go.components) c.destroyed = true;
                go.transform.SetParentRaw(null);
            } else if (obj is Component c && !(c is Transform)) c.gameObject.components.Remove(c);
            else if (obj is Transform) return;
            obj.destroyed = true;
        }
        internal static void DestroyPending() {
            var list = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (var o in list) DestroyImmediate(o);
            all.RemoveAll(o => o.destroyed);
        }
        internal static void DestroyAll() {
            foreach (var o in all.ToArray()) o.destroyed = true;
            all.Clear();
            pendingDestroy.Clear();
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            all.OfType<T>().Where(o => !o.destroyed && (o is GameObject g ? g : o is Component c ? c.gameObject : null) is GameObject go && go.activeInHierarchy && go.scene.IsValid()).ToArray();

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, t => { t.position = position; t.rotation = rotation; });

        /// <summary>
        /// Only game objects and components can be copied here. Any other object, such as a
        /// ScriptableObject, fails the cast to GameObject, while Unity clones it.
        /// </summary>
        static Object Clone(Object original, Action<Transform> place) {
            var srcGo = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var go = CopyTree(srcGo, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, map);
            go.m_name = srcGo.m_name + "(Clone)";
            place?.Invoke(go.transform);
            go.sceneHandle = SceneManager.activeHandle;
            if (go.scene.IsValid())
                foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>()) mb.Awaken();
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map) {
            var go = new GameObject(src.m_name) { isStatic = src.isStatic };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.components) {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
                CopyTree(child.gameObject, map).transform.SetParentRaw(go.transform);
            return go;
        }

        // Copies what the engine serialises: public or [SerializeField] fields, not [NonSerialized].
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map) {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly && Serialized(f.FieldType))
                        f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map));
        }

        static bool SerializableClass(Type t) => t.IsClass && !t.IsArray && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool Serialized(Type t) =>
            t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)
            || t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector3Int) || t == typeof(Quaternion) || t == typeof(Color) || t == typeof(Bounds) || t == typeof(Rect)
            || SerializableClass(t) || t.IsArray && Serialized(t.GetElementType()) || IsList(t) && Serialized(t.GetGenericArguments()[0]);

        static object CopyValue(object v, Type t, Dictionary<Object, Object> map) {
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (SerializableClass(t)) {
                var copy = Activator.CreateInstance(t, true);
                if (v != null) CopyFields(v, copy, map);
                return copy;
            }
            if (v is Array a) {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), t.GetElementType(), map), i);
                return copy;
            }
            if (v is IList list && IsList(t)) {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list) copy.Add(CopyValue(item, t.GetGenericArguments()[0], map));
                return copy;
            }
            return v;
        }
    }

    public class ScriptableObject : Object {
        /// <summary>
        /// No Awake or OnEnable is sent to the new instance, unlike Unity.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public static class Resources {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.all.OfType<T>().Where(o => !o.destroyed).ToArray();
    }

    public class GameObject : Object {
        internal List<Component> components = new List<Component>();
        internal int sceneHandle;
        public bool isStatic;

        public GameObject(string name) {
            m_name = name;
            sceneHandle = SceneManager.activeHandle;
            var t = new Transform { m_gameObject = this };
            components.Add(t);
        }
        public GameObject() : this("New Game Object") { }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// No active state is kept in this stub, so every game object that is not destroyed counts
        /// as active in the hierarchy.
        /// </summary>
        public bool activeInHierarchy => !destroyed;
        public Scene scene => new Scene(transform.root.gameObject.sceneHandle);

        public T AddComponent<T>() where T : Component {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.m_gameObject = this;
            components.Add(c);
            c.OnAdded();
            if (c is MonoBehaviour mb && scene.IsValid()) mb.Awaken();
            return c;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => transform.SelfAndDescendants().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
        public T GetComponentInParent<T>() {
            for (var t = transform; t != null; t = t.parent) {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>
        /// Every primitive type gets the same unit box mesh and a BoxCollider here. Unity gives
        /// each type its own mesh and a matching collider, such as a SphereCollider for a sphere.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Box(Vector3.zero, Vector3.one);
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public class Component : Object {
        internal GameObject m_gameObject;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        internal virtual void OnAdded() { }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public class MonoBehaviour : Behaviour {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) {
            var co = new Coroutine(this, routine);
            if (co.Step()) PlayerLoop.coroutines.Add(co);
            return co;
        }

        /// <summary>
        /// OnEnable is never sent here, whereas Unity follows Awake with OnEnable for an enabled
        /// behaviour on an active object.
        /// </summary>
        internal void Awaken() {
            if (Application.isEditor) PlayerLoop.Send(this, "OnValidate");
            PlayerLoop.Send(this, "Awake");
        }
    }

    public class Transform : Component {
        Vector3 m_localPosition;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;
        Transform m_parent;
        internal List<Transform> children = new List<Transform>();

        internal IEnumerable<Transform> SelfAndDescendants() => new[] { this }.Concat(children.SelectMany(c => c.SelfAndDescendants()));
        internal void SetParentRaw(Transform p) {
            m_parent?.children.Remove(this);
            m_parent = p;
            p?.children.Add(this);
        }

        public Transform root => m_parent == null ? this : m_parent.root;
        public Transform parent {
            get => m_parent;
            set {
                var pos = position; var rot = rotation; var scale = lossyScale;
                SetParentRaw(value);
                position = pos; rotation = rot;
                var ps = value ? value.lossyScale : Vector3.one;
                m_localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
        }
        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 position {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p) => position + TransformVector(p);
        public Vector3 InverseTransformPoint(Vector3 p) => InverseTransformVector(p - position);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) {
            var local = m_localRotation * Vector3.Scale(m_localScale, v);
            return m_parent == null ? local : m_parent.TransformVector(local);
        }
        public Vector3 InverseTransformVector(Vector3 v) {
            var p = m_parent == null ? v : m_parent.InverseTransformVector(v);
            p = Quaternion.Inverse(m_localRotation) * p;
            return new Vector3(p.x / m_localScale.x, p.y / m_localScale.y, p.z / m_localScale.z);
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle) {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        // World bounds of a box given in this transform's local space.
        internal Bounds WorldBounds(Bounds local) {
            var b = new Bounds(TransformPoint(local.center), Vector3.zero);
            var e = local.extents;
            for (int i = 0; i < 8; i++)
                b.Encapsulate(TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }
    }
}
