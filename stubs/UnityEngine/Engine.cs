// Stand-in for the Unity engine's player loop: scenes, frames, lifecycle messages, coroutines, timers, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs the game's frames. The program that hosts the game sets SceneBuilder, which lays a scene's
    /// objects when the scene loads, and calls Frame once per frame.
    /// </summary>
    public static class Engine
    {
        /// <summary>Game time of one frame at normal speed: 30 frames make a second.</summary>
        public const float FrameTime = 1f / 30f;

        /// <summary>Lays the named scene; every object it makes gets Awake only once it returns.</summary>
        public static Action<string> SceneBuilder;

        /// <summary>Errors the scripts raised, as the engine's console would list them.</summary>
        public static readonly List<string> errors = new List<string>();

        internal static int frame;
        internal static bool mouseDown, mouseNext;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<float, Object>> doomed = new List<KeyValuePair<float, Object>>();
        static readonly List<Timed> timed = new List<Timed>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static bool laying;
        static List<GameObject> laid;
        internal static string activeScene = "";
        internal static List<AsyncOperation> loads = new List<AsyncOperation>();

        struct Timed
        {
            public float time;
            public GameObject target;
            public string message;
        }

        /// <summary>Forgets every object, coroutine and timer, and sets game time back to zero.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) go.destroyed = true;
            objects.Clear();
            coroutines.Clear();
            doomed.Clear();
            timed.Clear();
            loads.Clear();
            Physics2D.inside.Clear();
            errors.Clear();
            activeScene = "";
            frame = 0;
            mouseDown = mouseNext = false;
            Time.time = 0f;
            Time.timeScale = 1f;
            Time.deltaTime = FrameTime;
            Application.isQuitting = false;
        }

        /// <summary>
        /// Makes a prefab: an object outside the scene that takes no messages and no queries, ready to
        /// be copied by Instantiate.
        /// </summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            GameObject go = new GameObject(name, Array.FindAll(components, t => t == typeof(RectTransform)));
            go.isAsset = true;
            foreach (Type t in components) if (t != typeof(RectTransform)) go.AddComponent(t);
            return go;
        }

        /// <summary>Runs one frame: scene loading, Start, Update, trigger messages, coroutines, clip events, end-of-frame destroys.</summary>
        public static void Frame()
        {
            frame++;
            // deltaTime is a fixed 1/30 s scaled by timeScale, whatever real time passed; Unity
            // measures it. At timeScale 0.5 each frame adds about 0.0167 s to Time.time.
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            mouseDown = mouseNext;
            mouseNext = false;

            AdvanceLoads();

            List<Behaviour> pending;
            int rounds = 0;
            while ((pending = Behaviours(b => !b.started)).Count > 0 && rounds++ < 10)
            {
                foreach (Behaviour b in pending)
                {
                    if (!b.live || b.started || b.destroyed) continue;
                    b.started = true;
                    b.EngineStart();
                    if (b is MonoBehaviour mb) Call(mb, "Start");
                }
            }

            foreach (Behaviour b in Behaviours(b => b.started))
            {
                // Only Update is sent here, since this loop has no FixedUpdate or LateUpdate
                // phase.
                if (b.live && !b.destroyed && b is MonoBehaviour mb) Call(mb, "Update");
            }
            // Trigger messages go out after Update here. In Unity the physics step that sends them
            // runs before Update.
            Physics2D.SendTriggerMessages();

            foreach (Coroutine c in coroutines.ToArray()) Resume(c);
            coroutines.RemoveAll(c => c.done);

            while (timed.Count > 0 && timed[0].time <= Time.time)
            {
                Timed t = timed[0];
                timed.RemoveAt(0);
                if (t.target && t.target.activeInHierarchy) t.target.SendMessage(t.message);
            }

            for (int i = 0; i < doomed.Count; i++)
            {
                if (doomed[i].Key <= Time.time)
                {
                    Object o = doomed[i].Value;
                    doomed.RemoveAt(i--);
                    DestroyNow(o);
                }
            }
        }

        /// <summary>Objects that are neither destroyed nor prefabs, in the order they were made.</summary>
        internal static IEnumerable<GameObject> Live()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && !go.transform.root.gameObject.isAsset) yield return go;
            }
        }

        /// <summary>Every object not destroyed, prefabs included.</summary>
        internal static IEnumerable<GameObject> All()
        {
            foreach (GameObject go in objects.ToArray()) if (!go.destroyed) yield return go;
        }

        static List<Behaviour> Behaviours(Predicate<Behaviour> match)
        {
            List<Behaviour> list = new List<Behaviour>();
            foreach (GameObject go in Live())
            {
                foreach (Component c in go.components) if (c is Behaviour b && b.live && match(b)) list.Add(b);
            }
            return list;
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            if (laying) laid.Add(go);
        }

        /// <summary>A component added at run time wakes at once on an active object.</summary>
        internal static void Added(Component c)
        {
            if (!laying && c is Behaviour b && Runs(c.gameObject) && c.gameObject.activeInHierarchy) Wake(b);
        }

        static bool Runs(GameObject go) { return !go.transform.root.gameObject.isAsset; }

        static void Wake(Behaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                if (b is MonoBehaviour mb) Call(mb, "Awake");
            }
            if (b.m_Enabled && !b.live && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.live = true;
                if (b is MonoBehaviour mb) Call(mb, "OnEnable");
            }
        }

        static void Sleep(Behaviour b)
        {
            if (!b.live) return;
            b.live = false;
            if (b is MonoBehaviour mb)
            {
                Call(mb, "OnDisable");
                foreach (Coroutine c in coroutines) if (c.owner == mb) c.stopped = true;
            }
        }

        /// <summary>Sends Awake/OnEnable or OnDisable through the hierarchy whose activeInHierarchy changed.</summary>
        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now || laying || !Runs(go)) return;
            foreach (Behaviour b in go.GetComponentsInChildren<Behaviour>(true))
            {
                if (!b.gameObject.activeInHierarchy && now) continue;
                if (now) Wake(b);
                else Sleep(b);
            }
        }

        internal static MethodInfo Method(Type type, string name, params Type[] parameters)
        {
            string key = type.FullName + "." + name + "/" + parameters.Length;
            if (!methods.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                }
                methods[key] = m;
            }
            return m;
        }

        /// <summary>Calls a message method if the behaviour has it; an IEnumerator result runs as a coroutine.</summary>
        internal static bool Call(MonoBehaviour target, string name, params object[] args)
        {
            MethodInfo m = Method(target.GetType(), name, args.Length == 0 ? Type.EmptyTypes : Array.ConvertAll(args, a => a.GetType()));
            if (m == null) return false;
            try
            {
                object result = m.Invoke(target, args);
                if (result is IEnumerator routine) StartCoroutine(target, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(target.GetType().Name + "." + name + ": " + e.InnerException);
            }
            return true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner };
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because " + owner.name + " is inactive");
                c.done = true;
                return c;
            }
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Resume(Coroutine c)
        {
            if (c.done) return;
            if (c.stopped || !c.owner || !c.owner.gameObject.activeInHierarchy)
            {
                c.done = true;
                return;
            }
            if (c.resumeFrame > frame) return;
            if (c.waitFor is WaitForSeconds && Time.time < c.resumeTime) return;
            if (c.waitFor is Coroutine inner && !inner.done) return;
            if (c.waitFor is AsyncOperation op && !op.isDone) return;
            Step(c);
        }

        /// <summary>Runs the coroutine to its next yield and notes what it waits for.</summary>
        static void Step(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(c.owner.GetType().Name + " coroutine: " + e);
                    c.done = true;
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitFor = y;
                // Every yielded value that is not a nested routine resumes no earlier than the
                // next frame. So a wait that Unity resumes later in the same frame, such as
                // WaitForEndOfFrame, lasts a whole frame here.
                c.resumeFrame = frame + 1;
                if (y is WaitForSeconds w) c.resumeTime = Time.time + w.seconds;
                return;
            }
            c.done = true;
        }

        /// <summary>Sends message to the object's behaviours after delay seconds of game time.</summary>
        internal static void SendLater(GameObject target, string message, float delay)
        {
            Timed t = new Timed { time = Time.time + delay, target = target, message = message };
            int at = timed.FindIndex(x => x.time > t.time);
            timed.Insert(at < 0 ? timed.Count : at, t);
        }

        internal static void DestroyLater(Object obj, float t)
        {
            if ((object)obj == null) return;
            doomed.Add(new KeyValuePair<float, Object>(t <= 0f ? float.MinValue : Time.time + t, obj));
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                // As in Unity, the whole hierarchy is disabled before any of it is destroyed.
                foreach (Behaviour b in go.GetComponentsInChildren<Behaviour>(true)) Sleep(b);
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                if (go.transform.m_Parent != null) go.transform.m_Parent.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                Sleep(b);
                if (b.awoken && b is MonoBehaviour mb) Call(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        /// <summary>Copies the object's whole hierarchy, pointing references inside it at the copies.</summary>
        internal static T Clone<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return (T)(Object)Copier.CopyAsset(original);
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from) Copier.CopyFields(from, (Component)pair.Value, map);
            }
            Transform ct = copy.transform;
            if (placed)
            {
                ct.SetParent(parent, false);
                ct.position = position;
                ct.rotation = rotation;
            }
            else
            {
                ct.SetParent(parent, false);
            }
            if (!laying && copy.activeInHierarchy && Runs(copy))
            {
                foreach (Behaviour b in copy.GetComponentsInChildren<Behaviour>()) Wake(b);
            }
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.m_Active = source.m_Active;
            Transform st = source.transform, ct = copy.transform;
            ct.m_LocalPosition = st.m_LocalPosition;
            ct.m_LocalRotation = st.m_LocalRotation;
            ct.m_LocalScale = st.m_LocalScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_GameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in st.children)
            {
                if (child.gameObject.destroyed) continue;
                GameObject cg = CopyTree(child.gameObject, map);
                cg.transform.m_Parent = ct;
                ct.children.Add(cg.transform);
            }
            return copy;
        }

        /// <summary>Loads the scene queued by SceneManager once it may activate.</summary>
        static void AdvanceLoads()
        {
            // Loading progress is simulated here: it rises by 0.3 each frame and stops at 0.9. A
            // load queued before the first frame with activation allowed reaches 0.3, 0.6 and then
            // 0.9, and lays its scene in the third frame.
            foreach (AsyncOperation op in loads) op.m_Progress = Math.Min(0.9f, op.m_Progress + 0.3f);
            if (loads.Count == 0) return;
            AsyncOperation next = loads[0];
            if (!next.allowSceneActivation || next.m_Progress < 0.9f) return;
            loads.RemoveAt(0);
            foreach (GameObject go in All())
            {
                if (go.transform.m_Parent == null && !go.dontDestroy) DestroyNow(go);
            }
            doomed.RemoveAll(d => d.Value.destroyed);
            timed.RemoveAll(t => !t.target);
            LayScene(next.sceneName);
            next.m_Progress = 1f;
            next.isDone = true;
        }

        static void LayScene(string name)
        {
            if (SceneBuilder == null) throw new InvalidOperationException("No scene builder to lay " + name);
            activeScene = name;
            laid = new List<GameObject>();
            laying = true;
            try
            {
                SceneBuilder(name);
            }
            finally
            {
                laying = false;
            }
            foreach (GameObject go in laid)
            {
                if (go.destroyed || !Runs(go) || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray()) if (c is Behaviour b) Wake(b);
            }
        }
    }
}
