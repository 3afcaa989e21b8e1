// Stand-in for the Unity engine (not Unity's code): objects, game objects, components, behaviours
// and their lifecycle, as the game's scripts rely on them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    /// <summary>
    /// Header, Tooltip and Range drop their constructor arguments here, whereas Unity's attributes
    /// keep them in the fields header, tooltip, and min and max.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    public class Object
    {
        public string name;
        internal bool destroyed;
        internal bool dontDestroyOnLoad;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !(o == null); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && this == null; }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        /// <summary>
        /// Gives the bare name, whereas Unity's Object.ToString appends the type in parentheses, as
        /// in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name; }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Cloner.Clone(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Cloner.Clone(original, position, rotation);
        }

        /// <summary>Removed at the end of the frame.</summary>
        public static void Destroy(Object obj) { Destroy(obj, 0); }

        /// <summary>Removed after t seconds, at the end of that frame.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (obj != null)
                EngineLoop.PendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj) { EngineLoop.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            // Only components are searched, so FindObjectOfType<GameObject>() gives null in this
            // stub, whereas Unity returns a game object.
            foreach (GameObject go in EngineLoop.Live())
                foreach (Component c in go.components)
                    if (c is T t)
                        return t;
            return null;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool _activeSelf = true;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            EngineLoop.Objects.Add(this);
            AddComponent<Transform>();
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            if (register)
                EngineLoop.Objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get { return !destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            bool before = activeInHierarchy;
            _activeSelf = value;
            if (before != activeInHierarchy)
                ActiveChanged(value);
        }

        /// <summary>Awake on the first activation, then OnEnable; OnDisable on deactivation, down the hierarchy.</summary>
        internal void ActiveChanged(bool active)
        {
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
            {
                if (active)
                {
                    b.Activate();
                }
                else
                {
                    EngineLoop.Routines.RemoveAll(r => r.owner == b);
                    if (b.enabled)
                        b.Call("OnDisable");
                }
            }
            foreach (Transform child in transform.children.ToList())
                if (child.gameObject._activeSelf)
                    child.gameObject.ActiveChanged(active);
        }

        public T AddComponent<T>() where T : Component
        {
            Component c = Attach(typeof(T));
            if (c is MonoBehaviour b && activeInHierarchy)
                b.Activate();
            return (T)c;
        }

        internal Component Attach(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            c.name = name;
            if (c is Transform replacement && components.Count > 0)
            {
                // A RectTransform takes the place of the plain Transform, as in Unity.
                Transform old = transform;
                Transform parent = old.parent;
                old.SetParent(null, false);
                components[0] = replacement;
                replacement.SetParent(parent, false);
                return c;
            }
            components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T t)
                    return t;
            return default(T);
        }

        public void SendMessage(string methodName, object value)
        {
            // If no behaviour has a method of that name, nothing happens here, whereas Unity's
            // SendMessage by default logs an error that the message has no receiver.
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
                b.Call(methodName, value);
        }

        public static GameObject Find(string name)
        {
            // The whole name is compared as one string, whereas Unity's Find also accepts a path
            // containing '/' and walks the hierarchy along it.
            return EngineLoop.Live().FirstOrDefault(go => go.name == name);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that no object carries, defined or not, gives null here, or an empty array
            // from the plural form below, whereas Unity throws when the tag is not defined.
            return EngineLoop.Live().FirstOrDefault(go => go.tag == tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineLoop.Live().Where(go => go.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }

        public bool CompareTag(string tag) { return gameObject.tag == tag; }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        /// <summary>This object first, then each parent up to the root.</summary>
        public T GetComponentInParent<T>()
        {
            // Inactive game objects are searched too, whereas Unity's GetComponentInParent skips
            // components on inactive game objects unless includeInactive is set.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                if (this is MonoBehaviour b && gameObject.activeInHierarchy && b.awoken)
                    b.Call(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class YieldInstruction { }
    public class Coroutine : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>Awake on the first activation, then OnEnable while enabled.</summary>
        internal void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
            }
            if (enabled && !destroyed)
                Call("OnEnable");
        }

        /// <summary>Calls the most derived method of that name, private ones included; an exception is logged.</summary>
        internal bool Call(string method, params object[] args)
        {
            MethodInfo m = Find(GetType(), method, args.Length);
            if (m == null)
                return false;
            try
            {
                m.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        private static readonly Dictionary<(Type, string, int), MethodInfo> Methods = new Dictionary<(Type, string, int), MethodInfo>();

        private static MethodInfo Find(Type type, string method, int argCount)
        {
            lock (Methods)
            {
                if (Methods.TryGetValue((type, method, argCount), out MethodInfo found))
                    return found;
                for (Type t = type; t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == argCount);
                return Methods[(type, method, argCount)] = found;
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The routine is started even when the object is inactive, where Unity logs an error
            // and does not start it; and the Coroutine returned is a fresh object not linked to
            // the routine, unlike Unity's handle, which StopCoroutine(Coroutine) accepts.
            EngineLoop.Routine r = new EngineLoop.Routine { owner = this, body = routine };
            EngineLoop.Routines.Add(r);
            EngineLoop.Advance(r);
            return new Coroutine();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            EngineLoop.Routines.RemoveAll(r => r.body == routine);
        }

        public void Invoke(string methodName, float time)
        {
            EngineLoop.Invokes.Add(new EngineLoop.Invocation { owner = this, method = methodName, due = Time.time + time, repeat = -1 });
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineLoop.Invokes.Add(new EngineLoop.Invocation { owner = this, method = methodName, due = Time.time + time, repeat = repeatRate });
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            _parent?.children.Remove(this);
            _parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }

        public Transform root { get { return _parent == null ? this : _parent.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        /// <summary>The direct child of that name.</summary>
        public Transform FindChild(string childName)
        {
            return children.FirstOrDefault(c => c.name == childName);
        }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up); }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return _parent == null ? p : _parent.TransformPoint(p);
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = localRotation * Vector3.Scale(localScale, vector);
            return _parent == null ? v : _parent.TransformVector(v);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = _parent == null ? point : _parent.InverseTransformPoint(point);
            p = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }
    }

    public class RectTransform : Transform { }

    /// <summary>
    /// Instantiate: copies the whole hierarchy; each component is created anew and gets the
    /// original's public and [SerializeField] fields, references inside the hierarchy pointed at
    /// their copies.
    /// </summary>
    internal static class Cloner
    {
        public static T Clone<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyObjects(source, null, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map);
            Transform t = copy.transform;
            t.localPosition = position ?? source.transform.position;
            t.localRotation = rotation ?? source.transform.rotation;
            if (copy.activeInHierarchy)
                copy.ActiveChanged(true);
            return (T)map[original];
        }

        static GameObject CopyObjects(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name + (parent == null ? "(Clone)" : ""), true);
            copy.tag = source.tag;
            copy._activeSelf = source.activeSelf;
            map[source] = copy;
            foreach (Component c in source.components)
                map[c] = copy.Attach(c.GetType());
            copy.transform.SetParent(parent, false);
            foreach (Transform child in source.transform.children)
                CopyObjects(child.gameObject, copy.transform, map);
            return copy;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.FieldType.IsSubclassOf(typeof(Delegate)))
                        yield return f;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), type.GetElementType(), map), i);
                return copy;
            }
            if (value != null && type.IsClass && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute)))
            {
                object copy = Activator.CreateInstance(value.GetType(), true);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}
