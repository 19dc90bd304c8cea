// Stand-in for the Unity engine (the host is not rebuilt): Time and the host's frame loop. EngineLoop
// is the stand-in's own entry point (Unity has no such class): it keeps the object registry, sends
// the script messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, triggers),
// runs coroutines and destroys objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class EngineLoop
    {
        private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        private static readonly List<Component> s_components = new List<Component>(); // creation order
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static List<(BoxCollider, BoxCollider)> s_triggerPairs = new List<(BoxCollider, BoxCollider)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        private static int s_frame;
        private static double s_time;

        // Runs frames: Start, trigger enter/exit, Update, coroutines, LateUpdate; then clears the
        // key/button down states.
        public static void Step(int frames = 1, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < frames; i++)
            {
                s_frame++;
                s_time += deltaTime;
                Time.time = (float)s_time;
                Time.deltaTime = deltaTime;
                Time.unscaledDeltaTime = deltaTime;

                foreach (MonoBehaviour mb in Behaviours())
                {
                    if (mb.m_started || !mb.m_awoken || !IsLive(mb) || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                    mb.m_started = true;
                    Send(mb, "Start");
                }

                UpdateTriggers();

                foreach (MonoBehaviour mb in Behaviours())
                    if (CanUpdate(mb)) Send(mb, "Update");

                RunCoroutines();

                foreach (MonoBehaviour mb in Behaviours())
                    if (CanUpdate(mb)) Send(mb, "LateUpdate");

                Input.EndFrame();
            }
        }

        // Destroys every GameObject (OnDisable/OnDestroy run), forgets trigger pairs and coroutines,
        // and resets Time, Input and Cursor. For use between tests.
        public static void Reset()
        {
            Exception first = null;
            foreach (GameObject go in s_gameObjects.ToList())
            {
                if (go.m_destroyed || go.transform.m_parent is not null) continue;
                try { DestroyObject(go); }
                catch (Exception e) { first ??= e; }
            }
            s_gameObjects.Clear();
            s_components.Clear();
            s_coroutines.Clear();
            s_triggerPairs.Clear();
            s_frame = 0;
            s_time = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.unscaledDeltaTime = 0f;
            Input.Clear();
            Cursor.visible = true;
            if (first is not null) throw first;
        }

        // ---- registry ----

        internal static void Register(GameObject go) => s_gameObjects.Add(go);
        internal static void Register(Component c) => s_components.Add(c);
        internal static IEnumerable<Component> Components() => s_components;

        private static List<MonoBehaviour> Behaviours() => s_components.OfType<MonoBehaviour>().ToList();

        private static bool IsLive(Object o) => !o.m_destroyed && !o.m_dying;

        private static bool CanUpdate(MonoBehaviour mb) =>
            IsLive(mb) && mb.m_started && mb.enabled && mb.gameObject.activeInHierarchy;

        // ---- messages ----

        private static MethodInfo FindMessage(Type type, string name, Type argType)
        {
            if (s_messages.TryGetValue((type, name), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; found is null && t is not null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (argType is null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType == argType)
                    {
                        found = m;
                        break;
                    }
                }
            }
            s_messages[(type, name)] = found;
            return found;
        }

        private static void Send(MonoBehaviour mb, string message, Collider arg = null)
        {
            Type argType = message.StartsWith("OnTrigger", StringComparison.Ordinal) ? typeof(Collider) : null;
            MethodInfo m = FindMessage(mb.GetType(), message, argType);
            if (m is null) return;
            m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, argType is null ? null : new object[] { arg }, null);
        }

        // ---- lifecycle ----

        // Awake (once), then OnEnable if still enabled, when the object is active in hierarchy.
        internal static void Awaken(Component c)
        {
            if (c.m_awoken || !IsLive(c) || !c.m_gameObject.activeInHierarchy) return;
            c.m_awoken = true;
            if (c is MonoBehaviour mb)
            {
                Send(mb, "Awake");
                UpdateEnabledState(mb);
            }
        }

        // Sends OnEnable/OnDisable when the "awake, enabled and active in hierarchy" state changes.
        internal static void UpdateEnabledState(Behaviour b)
        {
            if (b is not MonoBehaviour mb || mb.m_gameObject is null) return;
            bool want = IsLive(mb) && mb.m_awoken && mb.enabled && mb.m_gameObject.activeInHierarchy;
            if (want == mb.m_enabledSent) return;
            mb.m_enabledSent = want;
            Send(mb, want ? "OnEnable" : "OnDisable");
        }

        // After SetActive or reparenting: activation callbacks for the object and its descendants.
        internal static void RefreshHierarchy(GameObject root)
        {
            foreach (GameObject go in Subtree(root))
            {
                foreach (Component c in go.m_components.ToList())
                {
                    if (!IsLive(c)) continue;
                    if (go.activeInHierarchy && !c.m_awoken) Awaken(c);
                    else if (c is Behaviour b) UpdateEnabledState(b);
                    if (!go.activeInHierarchy && c is MonoBehaviour mb) StopCoroutines(mb);
                }
            }
        }

        private static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
                foreach (Transform child in list[i].transform.m_children)
                    list.Add(child.m_gameObject);
            return list;
        }

        // Destruction is immediate in this stand-in (Unity defers Destroy to the end of the frame).
        internal static void DestroyObject(Object obj)
        {
            if (obj is null || obj.m_destroyed || obj.m_dying) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy the Transform component of '" + t.name + "'; destroy its GameObject instead.");
                    break;
                case Component c:
                    c.m_dying = true;
                    if (c is Behaviour b) UpdateEnabledState(b);
                    if (c is MonoBehaviour mb)
                    {
                        StopCoroutines(mb);
                        if (mb.m_awoken) Send(mb, "OnDestroy");
                    }
                    c.m_destroyed = true;
                    c.m_gameObject.m_components.Remove(c);
                    s_components.Remove(c);
                    break;
                default:
                    obj.m_destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            List<GameObject> all = Subtree(root);
            foreach (GameObject go in all)
            {
                go.m_dying = true;
                foreach (Component c in go.m_components) c.m_dying = true;
            }
            foreach (GameObject go in all)
                foreach (Component c in go.m_components.ToList())
                {
                    if (c is Behaviour b) UpdateEnabledState(b);
                    if (c is MonoBehaviour mb) StopCoroutines(mb);
                }
            foreach (GameObject go in all)
                foreach (Component c in go.m_components.ToList())
                    if (c.m_awoken && c is MonoBehaviour mb) Send(mb, "OnDestroy");
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_components)
                {
                    c.m_destroyed = true;
                    s_components.Remove(c);
                }
                go.m_destroyed = true;
                s_gameObjects.Remove(go);
            }
            root.transform.m_parent?.m_children.Remove(root.transform);
        }

        // ---- serializer ----

#pragma warning disable SYSLIB0050 // [Serializable]/[NonSerialized] flags are what Unity's serializer reads

        // What Unity's serializer does before Awake: null serialized fields of type AnimationCurve or
        // of a [Serializable] class get an instance, arrays an empty one.
        internal static void InitSerializedFields(Component c)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = c.GetType(); t is not null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeFieldAttribute), false)) continue;
                    if (f.GetValue(c) is not null) continue;
                    object value = NewSerializedValue(f.FieldType);
                    if (value is not null) f.SetValue(c, value);
                }
            }
        }

        private static object NewSerializedValue(Type t)
        {
            if (t == typeof(AnimationCurve)) return new AnimationCurve();
            if (t.IsArray) return t.GetArrayRank() == 1 ? Array.CreateInstance(t.GetElementType(), 0) : null;
            bool serializableClass = t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                && (t.Attributes & TypeAttributes.Serializable) != 0
                && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly
                && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is not null;
            return serializableClass ? Activator.CreateInstance(t, nonPublic: true) : null;
        }
#pragma warning restore SYSLIB0050

        // ---- triggers ----

        private static void UpdateTriggers()
        {
            var colliders = s_components.OfType<BoxCollider>().Where(b => b.IsLive).ToList();
            var bounds = new (Vector3 min, Vector3 max)[colliders.Count];
            for (int i = 0; i < colliders.Count; i++)
                colliders[i].GetWorldBounds(out bounds[i].min, out bounds[i].max);

            var now = new List<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    if (!colliders[i].isTrigger && !colliders[j].isTrigger) continue;
                    (Vector3 amin, Vector3 amax) = bounds[i];
                    (Vector3 bmin, Vector3 bmax) = bounds[j];
                    if (amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y
                        && amin.z <= bmax.z && bmin.z <= amax.z)
                        now.Add((colliders[i], colliders[j]));
                }

            var previous = s_triggerPairs;
            s_triggerPairs = now;
            var previousSet = new HashSet<(BoxCollider, BoxCollider)>(previous);
            var nowSet = new HashSet<(BoxCollider, BoxCollider)>(now);
            foreach ((BoxCollider a, BoxCollider b) in previous)
            {
                if (nowSet.Contains((a, b))) continue;
                SendTrigger(a, "OnTriggerExit", b);
                SendTrigger(b, "OnTriggerExit", a);
            }
            foreach ((BoxCollider a, BoxCollider b) in now)
            {
                if (previousSet.Contains((a, b))) continue;
                SendTrigger(a, "OnTriggerEnter", b);
                SendTrigger(b, "OnTriggerEnter", a);
            }
        }

        // Goes to every MonoBehaviour on the collider's object (as in Unity, disabled ones too).
        private static void SendTrigger(Collider self, string message, Collider other)
        {
            GameObject go = self.m_gameObject;
            if (!IsLive(go) || !go.activeInHierarchy) return;
            foreach (MonoBehaviour mb in go.m_components.OfType<MonoBehaviour>().ToList())
                if (IsLive(mb) && mb.m_awoken && go.activeInHierarchy) Send(mb, message, other);
        }

        // ---- coroutines ----

        // Runs the routine at once up to its first yield; the loop resumes it afterwards.
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine is null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (!IsLive(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_owner = owner, m_routine = routine };
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_coroutines)
                if (ReferenceEquals(co.m_owner, owner) && ReferenceEquals(co.m_routine, routine)) co.m_done = true;
        }

        private static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_coroutines)
                if (ReferenceEquals(co.m_owner, owner)) co.m_done = true;
        }

        private static void Advance(Coroutine co)
        {
            bool more;
            try { more = co.m_routine.MoveNext(); }
            catch { co.m_done = true; throw; }
            if (co.m_done) return; // stopped itself
            if (!more)
            {
                co.m_done = true;
                return;
            }
            object current = co.m_routine.Current;
            co.m_yieldFrame = s_frame;
            co.m_waitUntil = current is WaitForSeconds w ? s_time + w.m_seconds : double.NegativeInfinity;
        }

        // yield null: next frame; WaitForSeconds(s): once Time.time >= yield time + s.
        private static void RunCoroutines()
        {
            foreach (Coroutine co in s_coroutines.ToList())
            {
                if (co.m_done) continue;
                if (!IsLive(co.m_owner) || !co.m_owner.gameObject.activeInHierarchy)
                {
                    co.m_done = true;
                    continue;
                }
                if (s_frame > co.m_yieldFrame && s_time >= co.m_waitUntil - 1e-9)
                    Advance(co);
            }
            s_coroutines.RemoveAll(co => co.m_done);
        }
    }
}
