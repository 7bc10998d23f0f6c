// Stand-in for UnityEngine's object model: GameObjects holding components and children, inactive
// prefabs as templates, Instantiate cloning a hierarchy, Awake on activation, Destroy with OnDestroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;
        string m_name = "";

        public virtual string name { get => m_name; set => m_name = value; }

        static bool Alive(Object o) => o is not null && !o.m_destroyed;
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = Clone(original, null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.Wake();
            return copy;
        }

        /// <summary>
        /// worldPositionStays is ignored, so the copy keeps its local position under the parent,
        /// unlike Unity, which keeps the world position when it is true.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            var copy = Clone(original, parent);
            copy.Wake();
            return copy;
        }

        // copies every component's fields; references into the copied hierarchy point at the copies
        static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = Copy(original, map);
            copy.name = original.name + "(Clone)";
            // Here every clone is active, whereas in Unity a clone of an inactive original is
            // inactive too.
            copy.m_active = true;   // a prefab is an inactive template; what is made from it lives
            foreach (var pair in map)
            {
                if (pair.Value is not Component component || component is Transform) continue;
                for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(component);
                        if (value is Object o && map.TryGetValue(o, out var mapped)) field.SetValue(component, mapped);
                        else if (value is IList list && value.GetType().IsGenericType) field.SetValue(component, Activator.CreateInstance(value.GetType(), list));
                    }
            }
            if (parent != null) copy.transform.SetParent(parent, false);
            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(false) { name = original.name, m_active = original.m_active, layer = original.layer };
            map[original] = copy;
            foreach (var component in original.m_components)
            {
                // Every field is copied here, private ones too; Unity's clone carries only
                // serialized fields and leaves the others at their defaults.
                var clone = (Component)component.MemberwiseClone();
                clone.m_gameObject = copy;
                clone.m_awake = false;
                if (clone is Transform t) t.m_children = new List<Transform>();
                if (clone is MonoBehaviour b)
                {
                    b.m_started = false;
                    b.m_coroutines = new List<Coroutine>();
                    b.m_invokes = new List<(string, float, float)>();
                }
                copy.m_components.Add(clone);
                map[component] = clone;
            }
            foreach (var child in original.transform.m_children)
                Copy(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        /// <summary>
        /// Destroy acts at once here; Unity waits until the end of the current frame.
        /// </summary>
        public static void Destroy(Object o) => DestroyImmediate(o);

        public static void DestroyImmediate(Object o)
        {
            if (!Alive(o)) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.m_children.ToArray()) DestroyImmediate(child.gameObject);
                foreach (var component in go.m_components.ToArray()) component.Dispose();
                go.transform.m_parent?.m_children.Remove(go.transform);
                go.m_destroyed = true;
            }
            else if (o is Transform t) DestroyImmediate(t.gameObject);
            else if (o is Component c)
            {
                c.Dispose();
                c.gameObject.m_components.Remove(c);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_active = true;
        public int layer;

        public GameObject() : this("") { }

        internal GameObject(bool bare) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            foreach (var type in components)
                if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
        }

        public Transform transform => (Transform)m_components[0];
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (transform.m_parent == null || transform.m_parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            m_active = value;
            // Only Awake runs on activation; this stub never calls OnEnable or OnDisable, as Unity
            // does.
            if (activeInHierarchy) Wake();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = Attach((Component)Activator.CreateInstance(type, true));
            if (activeInHierarchy) component.WakeUp();
            return component;
        }

        Component Attach(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_components.Find(type.IsInstanceOfType);

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false) is { Length: > 0 } all ? all[0] : default;

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var component in m_components)
                if (component is T found) result.Add(found);
            foreach (var child in transform.m_children)
                child.gameObject.GetComponentsInChildren(includeInactive, result);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.m_parent)
                if (t.gameObject.GetComponent(typeof(T)) is T found) return found;
            return default;
        }

        // Awake once, for every component of the active hierarchy, parents first
        internal void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (var component in m_components.ToArray()) component.WakeUp();
            foreach (var child in transform.m_children.ToArray()) child.gameObject.Wake();
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awake;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();

        internal void WakeUp()
        {
            if (m_awake || m_destroyed) return;
            m_awake = true;
            Frames.Live.Add(this);
            Frames.Call(this, "Awake");
        }

        internal void Dispose()
        {
            if (m_destroyed) return;
            if (m_awake) Frames.Call(this, "OnDestroy");
            Frames.Live.Remove(this);
            m_destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal IEnumerator m_routine;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;
        internal List<Coroutine> m_coroutines = new List<Coroutine>();
        internal List<(string method, float next, float rate)> m_invokes = new List<(string, float, float)>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { m_routine = routine };
            if (routine.MoveNext()) m_coroutines.Add(coroutine);
            return coroutine;
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            m_invokes.Add((methodName, Time.time + time, repeatRate));
        }
    }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => m_parent;
        public Transform root => m_parent == null ? this : m_parent.root;
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];

        public Vector3 position
        {
            // Parent rotation and scale are left out of world position here, unlike Unity, which
            // applies both.
            get => m_parent == null ? localPosition : m_parent.position + localPosition;
            set => localPosition = m_parent == null ? value : value - m_parent.position;
        }

        public Vector3 lossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var world = position;
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent?.m_children.Add(this);
            if (worldPositionStays) position = world;
        }

        public Transform Find(string path)
        {
            var found = this;
            foreach (var part in path.Split('/'))
                if ((found = found.m_children.Find(c => c.name == part)) == null) return null;
            return found;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_parent)
                if (t == parent) return true;
            return false;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot = new Vector2(0.5f, 0.5f), sizeDelta, anchoredPosition, offsetMin, offsetMax;
    }

    public static class Time
    {
        public static float time, deltaTime, unscaledTime;
    }

    /// <summary>The frame loop the host drives: Update, due invokes and coroutines, then LateUpdate.</summary>
    public static class Frames
    {
        internal static readonly List<Component> Live = new List<Component>();
        static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Run(int count, float dt = 0.1f)
        {
            for (var i = 0; i < count; i++) Step(dt);
        }

        public static void Step(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Time.unscaledTime += dt;
            foreach (var behaviour in Running())
            {
                if (!behaviour.m_started && (behaviour.m_started = true)) Call(behaviour, "Start");
                Call(behaviour, "Update");
            }
            foreach (var behaviour in Running())
            {
                for (var i = 0; i < behaviour.m_invokes.Count && !behaviour.m_destroyed; i++)
                {
                    var (method, next, rate) = behaviour.m_invokes[i];
                    if (next > Time.time) continue;
                    behaviour.m_invokes[i] = (method, next + rate, rate);
                    Call(behaviour, method);
                }
                // Each yield waits exactly one frame, whatever is yielded; Unity honours
                // WaitForSeconds and nested coroutines.
                foreach (var coroutine in behaviour.m_coroutines.ToArray())
                    if (!coroutine.m_routine.MoveNext()) behaviour.m_coroutines.Remove(coroutine);
            }
            // Bodies only move by velocity times dt inside the frame; Unity steps physics on a
            // fixed timestep with FixedUpdate, gravity and collisions, none of which happen here.
            foreach (var component in Live.ToArray())
                if (component is Rigidbody body && !body.m_destroyed && body.gameObject.activeInHierarchy)
                    body.position += body.linearVelocity * dt;
            foreach (var behaviour in Running()) Call(behaviour, "LateUpdate");
        }

        static List<MonoBehaviour> Running() =>
            Live.FindAll(c => c is MonoBehaviour b && b.enabled && !b.m_destroyed && b.gameObject.activeInHierarchy).ConvertAll(c => (MonoBehaviour)c);

        internal static void Call(Component component, string name)
        {
            if (component.m_destroyed) return;
            var type = component.GetType();
            if (!Methods.TryGetValue((type, name), out var method))
            {
                for (var t = type; method == null && t != typeof(Component); t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Methods[(type, name)] = method;
            }
            try
            {
                method?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                // The exception leaves Step and ends the frame, unlike Unity, which logs an
                // exception from Awake or Update and goes on with the other scripts.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
