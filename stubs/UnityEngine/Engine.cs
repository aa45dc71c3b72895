// Stands in for Unity's engine loop (not a Unity type): the host and the tests drive frames, input and the scene through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>The fixed frame step: every frame advances Time by 1/30 s (times Time.timeScale).</summary>
        public const float FrameStep = 1f / 30f;

        private static string s_GameFolder = Path.GetFullPath(".");

        internal static readonly List<GameObject> SceneObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        private static bool s_InEndOfFrame;
        private static string s_PendingClick;
        internal static string s_Click;

        /// <summary>The game's folder (data/): Application.dataPath, persistentDataPath, streamingAssetsPath and Resources read from here.</summary>
        public static string GameFolder
        {
            get { return s_GameFolder; }
            set { s_GameFolder = Path.GetFullPath(value); }
        }

        /// <summary>Errors and exceptions logged since the last Reset (also printed).</summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>Labels and button texts drawn by OnGUI in the last frame.</summary>
        public static readonly List<string> GUILabels = new List<string>();

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Destroys every object and sets time, input, random, prefs and caches back to the start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in SceneObjects.ToArray())
            {
                if (go && go.transform.m_Parent == null) DestroyNow(go);
            }
            SceneObjects.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            s_PendingDestroy.Clear();
            Resources.s_Cache.Clear();
            PlayerPrefs.DeleteAll();
            Camera.s_Main = null;
            Time.s_Time = 0f;
            Time.s_UnscaledTime = 0f;
            Time.s_FrameCount = 0;
            Time.s_DeltaTime = FrameStep;
            Time.timeScale = 1f;
            Input.Clear();
            Random.InitState(Random.StartSeed);
            s_PendingClick = null;
            s_Click = null;
            GUILabels.Clear();
            Errors.Clear();
            QuitRequested = false;
        }

        /// <summary>Runs one frame: Start, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end-of-frame coroutines, destroys.</summary>
        public static void Frame()
        {
            Time.s_FrameCount++;
            Time.s_DeltaTime = FrameStep * Time.timeScale;
            Time.s_Time += Time.s_DeltaTime;
            Time.s_UnscaledTime += FrameStep;
            MonoBehaviour[] snapshot = Behaviours.ToArray();
            foreach (MonoBehaviour b in snapshot)
            {
                if (Runs(b) && !b.m_Started)
                {
                    b.m_Started = true;
                    if (SendMessage(b, "Start") is IEnumerator e && b.isActiveAndEnabled) StartCoroutine(b, e);
                }
            }
            // FixedUpdate runs exactly once per Frame, and Time.s_DeltaTime stays at the frame
            // step while it runs. Unity runs FixedUpdate zero or more times per rendered frame on
            // its own fixed timestep.
            Call(snapshot, "FixedUpdate");
            Call(snapshot, "Update");
            RunCoroutines(false);
            Call(snapshot, "LateUpdate");
            s_Click = s_PendingClick;
            s_PendingClick = null;
            GUILabels.Clear();
            // OnGUI is called once per Frame, and a label given to ClickGUI is visible only during
            // that call. Unity calls OnGUI once per GUI event, which is usually several times a
            // frame (at least a layout pass and a repaint pass).
            Call(snapshot, "OnGUI");
            s_Click = null;
            s_InEndOfFrame = true;
            RunCoroutines(true);
            s_InEndOfFrame = false;
            ProcessDestroy();
            Input.EndFrame();
        }

        private static bool Runs(MonoBehaviour b)
        {
            return !b.m_Destroyed && b.m_Awoken && b.isActiveAndEnabled;
        }

        private static void Call(MonoBehaviour[] snapshot, string message)
        {
            foreach (MonoBehaviour b in snapshot)
            {
                if (Runs(b) && b.m_Started) SendMessage(b, message);
            }
        }

        public static void KeyPress(KeyCode key)
        {
            Input.s_Held.Add(key);
            Input.s_Down.Add(key);
            Input.s_ReleaseAtEnd.Add(key);
        }

        /// <summary>Holds a key down (true) until it is let go (false), for modifiers such as LeftShift.</summary>
        public static void KeyHold(KeyCode key, bool down)
        {
            if (down && Input.s_Held.Add(key)) Input.s_Down.Add(key);
            if (!down && Input.s_Held.Remove(key)) Input.s_Up.Add(key);
        }

        public static void SetMouse(float x, float y)
        {
            Input.s_MousePosition = new Vector3(x, y, 0f);
        }

        public static void MouseDown() { MouseDown(0); }

        public static void MouseDown(int button)
        {
            Input.s_Mouse[button] = true;
            Input.s_MouseDown[button] = true;
        }

        public static void MouseUp() { MouseUp(0); }

        public static void MouseUp(int button)
        {
            Input.s_Mouse[button] = false;
            Input.s_MouseUp[button] = true;
        }

        public static void Scroll(float delta)
        {
            Input.s_Scroll = new Vector2(0f, delta);
        }

        /// <summary>The OnGUI button with this label returns true during the next frame.</summary>
        public static void ClickGUI(string label)
        {
            s_PendingClick = label;
        }

        /// <summary>A scene object with the behaviour; its public (and [SerializeField]) fields of engine object types get blank placeholders first, as a scene would fill them.</summary>
        public static GameObject CreateSceneObject(string name, Type behaviour)
        {
            GameObject go = new GameObject(name);
            if (behaviour != null) AddFilled(go, behaviour, new HashSet<Type>());
            return go;
        }

        /// <summary>Adds the component with its engine-object fields filled: a component of that type already on the object,
        /// else the child named as the field (made blank when missing).</summary>
        internal static Component AddFilled(GameObject go, Type type, HashSet<Type> chain)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            chain.Add(type);
            for (Type t = type; t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || f.GetValue(c) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string))
                    {
                        f.SetValue(c, "");
                    }
                    else if (typeof(Object).IsAssignableFrom(ft))
                    {
                        f.SetValue(c, Placeholder(ft, f.Name, go, chain));
                    }
                    else if (ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType()))
                    {
                        f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(ft.GetGenericArguments()[0]))
                    {
                        f.SetValue(c, Activator.CreateInstance(ft));
                    }
                }
            }
            chain.Remove(type);
            Attach(go, c);
            return c;
        }

        private static Object Placeholder(Type t, string name, GameObject owner, HashSet<Type> chain)
        {
            if (t.IsAbstract || chain.Contains(t)) return null;
            if (t != typeof(Transform) && typeof(Component).IsAssignableFrom(t) && owner.GetComponent(t) is Component existing) return existing;
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                Transform named = owner.transform.Find(name);
                GameObject go = named != null ? named.gameObject : new GameObject(name, owner.m_InScene);
                go.transform.SetParent(owner.transform, false);
                if (t == typeof(GameObject)) return go;
                if (t == typeof(Transform)) return go.transform;
                if (go.GetComponent(t) is Component c) return c;
                return typeof(MonoBehaviour).IsAssignableFrom(t) ? AddFilled(go, t, chain) : go.AddComponent(t);
            }
            return Resources.Blank(t, name);
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb && go.m_InScene)
            {
                mb.m_Registered = true;
                Behaviours.Add(mb);
                UpdateActivation(mb);
            }
        }

        /// <summary>Calls Awake, OnEnable and OnDisable as the object tree's activity changed.</summary>
        internal static void UpdateActivation(GameObject root)
        {
            if (root == null || !root.m_InScene || root.m_Destroyed) return;
            foreach (Component c in root.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb) UpdateActivation(mb);
            }
            foreach (Transform child in root.transform.m_Children.ToArray()) UpdateActivation(child.m_GameObject);
        }

        internal static void UpdateActivation(MonoBehaviour b)
        {
            if (b.m_Destroyed || !b.m_Registered) return;
            bool active = b.m_GameObject.activeInHierarchy;
            if (active && !b.m_Awoken)
            {
                b.m_Awoken = true;
                SendMessage(b, "Awake");
                if (b.m_Destroyed) return;
                active = b.m_GameObject.activeInHierarchy;
            }
            bool on = active && b.m_Enabled;
            if (on && !b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = true;
                SendMessage(b, "OnEnable");
            }
            else if (!on && b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = false;
                SendMessage(b, "OnDisable");
            }
            if (!active) StopCoroutines(b);
        }

        private static void StopCoroutines(MonoBehaviour b)
        {
            foreach (Coroutine c in Coroutines)
            {
                if (ReferenceEquals(c.m_Owner, b)) c.m_Done = true;
            }
        }

        /// <summary>Calls a method of the behaviour by name (any visibility, no arguments); logs what it throws.</summary>
        internal static object SendMessage(MonoBehaviour b, string message)
        {
            Type type = b.GetType();
            (Type, string) key = (type, message);
            if (!s_Messages.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_Messages[key] = m;
            }
            if (m == null) return null;
            try
            {
                return m.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return null;
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (!obj) return;
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        private static void ProcessDestroy()
        {
            List<KeyValuePair<Object, float>> due = s_PendingDestroy.FindAll(p => p.Value <= Time.time);
            s_PendingDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (KeyValuePair<Object, float> p in due) DestroyNow(p.Key);
            SceneObjects.RemoveAll(go => go.m_Destroyed);
            Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                DestroyTree(go);
                if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.RemoveAll(t => ReferenceEquals(t, go.transform));
                go.transform.m_Parent = null;
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.m_GameObject.m_Components.RemoveAll(x => ReferenceEquals(x, c));
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.m_Children.ToArray()) DestroyTree(child.m_GameObject);
            foreach (Component c in go.m_Components.ToArray()) DestroyComponent(c);
            go.m_Destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour b && b.m_Registered)
            {
                if (b.m_OnEnableCalled)
                {
                    b.m_OnEnableCalled = false;
                    SendMessage(b, "OnDisable");
                }
                if (b.m_Awoken) SendMessage(b, "OnDestroy");
                StopCoroutines(b);
            }
            c.m_Destroyed = true;
        }

        /// <summary>Clones a GameObject tree (or a component's tree, or an asset) as a new scene object.</summary>
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
            if (src == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<MonoBehaviour> added = new List<MonoBehaviour>();
            GameObject clone = CloneTree(src, map, added);
            clone.name = src.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null && worldStays)
            {
                t.position = src.transform.position;
                t.rotation = src.transform.rotation;
            }
            foreach (Object o in map.Values)
            {
                if (o is Component c && !(o is Transform)) Remap(c, map);
            }
            foreach (MonoBehaviour b in added)
            {
                b.m_Registered = true;
                Behaviours.Add(b);
            }
            UpdateActivation(clone);
            return map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<MonoBehaviour> added)
        {
            GameObject go = new GameObject(src.name, true);
            go.tag = src.tag;
            go.layer = src.layer;
            go.m_ActiveSelf = src.m_ActiveSelf;
            Transform st = src.transform, t = go.transform;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            map[src] = go;
            map[st] = t;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy;
                if (c is MonoBehaviour mb)
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    CopySerialized(c, copy);
                    added.Add((MonoBehaviour)copy);
                    ((MonoBehaviour)copy).m_Enabled = mb.m_Enabled;
                }
                else
                {
                    copy = (Component)c.CloneAsset();
                    copy.m_Destroyed = false;
                }
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject cc = CloneTree(child.m_GameObject, map, added);
                cc.transform.m_Parent = t;
                t.m_Children.Add(cc.transform);
            }
            return go;
        }

        /// <summary>Copies what Unity would serialise: public fields and [SerializeField] ones, collections copied.</summary>
        private static void CopySerialized(Component from, Component to)
        {
            // Unity copies fields of [Serializable] classes by value and leaves out fields of
            // types it cannot serialise. This stub copies the reference of any other class-typed
            // field, so the clone shares that object with the original. Arrays and List<T> get a
            // new container, but their elements are shared.
            for (Type t = from.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    // Unity serializes no dictionaries, sets or delegates: the clone keeps its own
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() != typeof(List<>))) continue;
                    object v = f.GetValue(from);
                    if (v is Array a) v = a.Clone();
                    else if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(v.GetType(), l);
                    f.SetValue(to, v);
                }
            }
        }

        /// <summary>Points references to objects inside the cloned tree at their clones.</summary>
        private static void Remap(Component c, Dictionary<Object, Object> map)
        {
            // Every instance field of the clone's components is remapped, including private and
            // non-serialised ones, but only in top-level fields, Object arrays and lists of
            // Object. Unity remaps references only within serialised data, and there it also
            // remaps fields inside nested serialisable classes.
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.Name == "m_GameObject") continue;
                    object v = f.GetValue(c);
                    if (v is Object o)
                    {
                        if (map.TryGetValue(o, out Object n)) f.SetValue(c, n);
                    }
                    else if (v is Object[] arr)
                    {
                        arr = (Object[])arr.Clone();
                        for (int i = 0; i < arr.Length; i++)
                        {
                            if (arr[i] is Object e && map.TryGetValue(e, out Object n)) arr[i] = n;
                        }
                        f.SetValue(c, arr);
                    }
                    else if (v is IList list && v.GetType().IsGenericType && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]))
                    {
                        list = (IList)Activator.CreateInstance(v.GetType(), list);
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i] is Object e && map.TryGetValue(e, out Object n)) list[i] = n;
                        }
                        f.SetValue(c, list);
                    }
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine };
            c.m_Stack.Push(routine);
            Coroutines.Add(c);
            Step(c);
            return c;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (!c.m_Owner || !c.m_Owner.m_GameObject.activeInHierarchy)
                {
                    c.m_Done = true;
                    continue;
                }
                if (Ready(c, endOfFrame)) Step(c);
            }
            Coroutines.RemoveAll(c => c.m_Done);
        }

        private static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.m_WaitKind == 1) return endOfFrame && Time.frameCount >= c.m_WaitFrame;
            if (endOfFrame) return false;
            switch (c.m_WaitKind)
            {
                case 0: return Time.frameCount > c.m_WaitFrame;
                case 2: return Time.frameCount > c.m_WaitFrame && Time.time >= c.m_WaitTime;
                case 3: return ((Coroutine)c.m_WaitObject).m_Done;
                case 4: return !KeepWaiting(c.m_WaitObject);
            }
            return true;
        }

        private static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0)
                {
                    c.m_Done = true;
                    foreach (Coroutine w in Coroutines.ToArray())
                    {
                        if (!w.m_Done && w.m_WaitKind == 3 && w.m_WaitObject == c) Step(w);
                    }
                    return;
                }
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.m_Done = true;
                    return;
                }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    continue;
                }
                if (Wait(c, top.Current)) return;
            }
        }

        /// <summary>Sets what the coroutine waits for after yielding y; false when it goes on at once.</summary>
        private static bool Wait(Coroutine c, object y)
        {
            c.m_WaitFrame = Time.frameCount;
            c.m_WaitObject = y;
            switch (y)
            {
                case null:
                    c.m_WaitKind = 0;
                    return true;
                case WaitForSeconds ws:
                    c.m_WaitKind = 2;
                    c.m_WaitTime = Time.time + ws.m_Seconds;
                    return true;
                case WaitForEndOfFrame _:
                    c.m_WaitKind = 1;
                    if (s_InEndOfFrame) c.m_WaitFrame++;
                    return true;
                case Coroutine other:
                    c.m_WaitKind = 3;
                    return !other.m_Done;
                case IEnumerator e:
                    c.m_Stack.Push(e);
                    return false;
            }
            if (y.GetType().GetProperty("keepWaiting", typeof(bool)) != null)
            {
                c.m_WaitKind = 4;
                return KeepWaiting(y);
            }
            c.m_WaitKind = 0;
            return true;
        }

        private static bool KeepWaiting(object o)
        {
            return (bool)o.GetType().GetProperty("keepWaiting", typeof(bool)).GetValue(o);
        }
    }
}
