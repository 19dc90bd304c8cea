// Stand-in for the Unity engine (the host is not rebuilt): Object, GameObject, Component,
// Behaviour, MonoBehaviour and coroutine handles. The lifecycle itself lives in EngineLoop.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string m_name = "";
        internal bool m_destroyed; // gone: compares equal to null
        internal bool m_dying;     // destruction in progress (callbacks running)

        public virtual string name { get => m_name; set => m_name = value; }

        private static bool IsDead(Object o) => o is null || o.m_destroyed;

        // A destroyed object (or a real null) equals null; two live objects compare by reference.
        public static bool operator ==(Object a, Object b)
        {
            if (a is null) return IsDead(b);
            if (b is null) return a.m_destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsDead(o);

        public override bool Equals(object other) => other is null ? m_destroyed : other is Object o && this == o;

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        // Unity defers Destroy to the end of the frame; in this stand-in it is immediate, like DestroyImmediate.
        public static void Destroy(Object obj) => EngineLoop.DestroyObject(obj);

        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyObject(obj);

        public override string ToString() => name + " (" + GetType().Name + ")";
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private readonly Transform m_transform;
        private bool m_activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform { m_gameObject = this };
            m_components.Add(m_transform);
            EngineLoop.Register(this);
            EngineLoop.Register(m_transform);
        }

        public Transform transform => m_transform;
        /// <summary>
        /// Any int is stored here, whereas Unity's layer setter accepts only 0 to 31 and logs an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf) return false;
                Transform p = m_transform.m_parent;
                return p is null || p.m_gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_destroyed || m_activeSelf == value) return;
            m_activeSelf = value;
            EngineLoop.RefreshHierarchy(this);
        }

        public T AddComponent<T>() where T : Component
        {
            if (m_destroyed || m_dying) return null;
            var c = (T)Activator.CreateInstance(typeof(T), nonPublic: true);
            c.m_gameObject = this;
            m_components.Add(c);
            EngineLoop.Register(c);
            EngineLoop.InitSerializedFields(c);
            EngineLoop.Awaken(c);
            return c;
        }

        // First live component assignable to T (T may be an interface or a base class).
        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && c is T t) return t;
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;

        public override string name
        {
            get => m_gameObject?.name;
            set { if (m_gameObject is not null) m_gameObject.name = value; }
        }

        public T GetComponent<T>() => m_gameObject is null ? default : m_gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                EngineLoop.UpdateEnabledState(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;
        internal bool m_enabledSent; // OnEnable sent and no OnDisable since

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);

        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutine(this, routine);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal bool m_done;
        internal int m_yieldFrame;
        internal double m_waitUntil;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }
}
