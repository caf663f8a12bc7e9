// Stands in for Unity's engine (UnityEngine), which can't be had or run here: objects, the
// transform tree, components and the messages the engine sends them, written from the calls that
// the mod and the host's part make.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube }

    public enum Space { Self }

    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; } = "";

        /// <summary>
        /// A destroyed object equals null and tests false, as in the engine.
        /// </summary>
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj) World.DestroyQueue.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyImmediate(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyImmediate(c);
                go.transform.SetParent(null, false);
                World.Objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) return;
                if (c is MonoBehaviour b && b.awoken) World.Send(b, "OnDestroy");
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// A live copy of a prefab or scene object at the pose given: it runs in the world and its
        /// components get Awake once the whole copy is built.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = World.Copy(source, source.name + "(Clone)", false, map);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            World.Wake(copy);
            return (T)map[original];
        }

        /// <summary>
        /// Every live component of type T on an active object, in the order they were made.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Component =>
            World.Live().SelectMany(go => go.components).OfType<T>().ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        /// <summary>
        /// True on the root of a prefab: nothing under it gets messages or runs frames.
        /// </summary>
        internal bool asset;
        internal bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            World.Objects.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Live objects are those whose root is not a prefab.
        /// </summary>
        internal bool InWorld => !transform.root.gameObject.asset;

        public void SetActive(bool value)
        {
            active = value;
            if (value) World.Wake(this);
        }

        internal void Attach(Component c)
        {
            c.attachedTo = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// On a live, active object the new component gets Awake at once; on a prefab it waits
        /// for a copy.
        /// </summary>
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (InWorld && activeInHierarchy && c is MonoBehaviour b) World.Awake(b);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>
        /// This object's and its descendants' components, parents first; inactive objects only
        /// when includeInactive is set.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            void Walk(GameObject go)
            {
                if (!includeInactive && !go.activeSelf) return;
                found.AddRange(go.components.OfType<T>());
                foreach (Transform child in go.transform.children) Walk(child.gameObject);
            }
            if (includeInactive || activeInHierarchy) Walk(this);
            return found.ToArray();
        }

        /// <summary>
        /// A unit primitive with a renderer and a collider: a sphere or cube 1 across, a capsule
        /// or cylinder 1 across and 2 tall.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else go.AddComponent<CapsuleCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject attachedTo;

        public GameObject gameObject => attachedTo;
        public Transform transform => attachedTo.transform;

        public override string name
        {
            get => attachedTo.name;
            set => attachedTo.name = value;
        }

        public T GetComponent<T>() => attachedTo.GetComponent<T>();
        public T[] GetComponents<T>() => attachedTo.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => attachedTo.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => attachedTo.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => parentTransform;

        public Transform root => parentTransform ? parentTransform.root : this;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        /// <summary>
        /// With worldPositionStays the world pose and scale are kept, so the local ones are
        /// worked out against the new parent.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 p = position, s = lossyScale;
            Quaternion r = rotation;
            if (parentTransform) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent) newParent.children.Add(this);
            if (!worldPositionStays) return;
            position = p;
            rotation = r;
            Vector3 ps = newParent ? newParent.lossyScale : Vector3.one;
            localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
        }

        public Vector3 position
        {
            get => parentTransform ? parentTransform.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentTransform ? parentTransform.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parentTransform ? parentTransform.rotation * localRotation : localRotation;
            set => localRotation = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * value : value;
        }

        public Vector3 lossyScale => parentTransform ? Vector3.Scale(parentTransform.lossyScale, localScale) : localScale;

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 local) => position + rotation * Vector3.Scale(lossyScale, local);

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 p = Quaternion.Inverse(rotation) * (world - position), s = lossyScale;
            return new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
        }

        /// <summary>
        /// Turns by eulers degrees about the object's own axes.
        /// </summary>
        public void Rotate(Vector3 eulers, Space relativeTo) => localRotation = localRotation * Quaternion.Euler(eulers);
    }

    /// <summary>
    /// The host's side of the engine: the objects that exist, the copying behind Instantiate, and
    /// the frame loop that sends the messages.
    /// </summary>
    public static class World
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Object> DestroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Advances the world frames fixed steps; each runs FixedUpdate, physics and then
        /// OnPhysicsStep, where the engine reports collisions, Update and LateUpdate, then the
        /// destroys asked for during the frame.
        /// </summary>
        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Broadcast("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Broadcast("OnPhysicsStep");
                Broadcast("Update");
                Broadcast("LateUpdate");
                while (DestroyQueue.Count > 0)
                {
                    Object[] doomed = DestroyQueue.ToArray();
                    DestroyQueue.Clear();
                    foreach (Object o in doomed) Object.DestroyImmediate(o);
                }
            }
        }

        /// <summary>
        /// Live objects that are active in the hierarchy, parents before children.
        /// </summary>
        internal static List<GameObject> Live()
        {
            List<GameObject> live = new List<GameObject>();
            void Walk(GameObject go)
            {
                if (!go.activeSelf) return;
                live.Add(go);
                foreach (Transform child in go.transform.children) Walk(child.gameObject);
            }
            foreach (GameObject go in Objects.ToArray())
                if (!go.transform.parent && !go.asset) Walk(go);
            return live;
        }

        /// <summary>
        /// Start comes before a behaviour's first update of any kind.
        /// </summary>
        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in Live().SelectMany(go => go.components).OfType<MonoBehaviour>().ToArray())
            {
                if (!b || !b.enabled || !b.awoken || !b.gameObject.activeInHierarchy) continue;
                if (!b.started)
                {
                    b.started = true;
                    Send(b, "Start");
                    if (!b || !b.enabled) continue;
                }
                Send(b, message);
            }
        }

        internal static void Awake(MonoBehaviour b)
        {
            if (b.awoken) return;
            b.awoken = true;
            Send(b, "Awake");
        }

        /// <summary>
        /// Sends Awake to every component under go that is live, active and not yet awake.
        /// </summary>
        internal static void Wake(GameObject go)
        {
            if (!go.InWorld || !go.activeInHierarchy) return;
            foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>()) Awake(b);
        }

        /// <summary>
        /// Calls the method of that name, private ones and those of base classes included. An
        /// exception is logged, as the engine logs it, and the frame goes on.
        /// </summary>
        internal static void Send(MonoBehaviour b, string message)
        {
            Type type = b.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                        null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            try
            {
                method?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        /// <summary>
        /// Copies a hierarchy: names, layers, active flags, local poses and every serialized
        /// field, with references into the hierarchy pointed at the copy's own objects. Nothing
        /// is woken here.
        /// </summary>
        internal static GameObject Copy(GameObject source, string name, bool asset, Dictionary<Object, Object> map)
        {
            GameObject CopyTree(GameObject from, Transform parent)
            {
                GameObject to = new GameObject(from.name) { layer = from.layer };
                to.active = from.activeSelf;
                map[from] = to;
                map[from.transform] = to.transform;
                to.transform.SetParent(parent, false);
                to.transform.localPosition = from.transform.localPosition;
                to.transform.localRotation = from.transform.localRotation;
                to.transform.localScale = from.transform.localScale;
                foreach (Component c in from.components)
                {
                    if (c is Transform) continue;
                    Component made = (Component)Activator.CreateInstance(c.GetType(), true);
                    to.Attach(made);
                    map[c] = made;
                }
                foreach (Transform child in from.transform.children) CopyTree(child.gameObject, to.transform);
                return to;
            }

            GameObject root = CopyTree(source, null);
            root.name = name;
            root.asset = asset;
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
            {
                if (!(pair.Key is Component) || pair.Key is Transform) continue;
                for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized)
                            f.SetValue(pair.Value, CopyValue(f.GetValue(pair.Key), map));
            }
            return root;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array array:
                    Array copied = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copied.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copied;
                case IList list when value.GetType().IsGenericType:
                    IList copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(CopyValue(item, map));
                    return copy;
                default:
                    return value;
            }
        }
    }
}
