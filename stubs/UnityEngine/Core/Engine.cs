// Stand-in for Unity's native player loop (engine not available here): object registry, lifecycle in
// Unity's order, coroutines, Invoke timers, end-of-frame destroys and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal sealed class InvokeEntry { public MonoBehaviour owner; public string method; public float time, repeat; public bool removed; }

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> Invokes = new List<InvokeEntry>();
        internal static readonly List<(Object obj, float time)> PendingDestroys = new List<(Object, float)>();
        static readonly List<Component> s_Deferred = new List<Component>();
        static int s_DeferDepth;

        internal static readonly List<SceneData> LoadedScenes = new List<SceneData>();
        internal static readonly SceneData DontDestroyScene = new SceneData("DontDestroyOnLoad");
        internal static SceneData ActiveScene, Building;
        internal static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        internal static readonly List<Action> SceneOps = new List<Action>();

        static bool s_InFrame, s_InEndOfFrame;
        internal static int NextFrame => Time.frameCount + 1;

        // ---- lifecycle ----
        // While a scene is built or a tree cloned, Awake/OnEnable wait until it is complete.
        internal static void BeginDefer() => s_DeferDepth++;
        internal static void EndDefer()
        {
            if (--s_DeferDepth > 0) return;
            var list = s_Deferred.ToArray();
            s_Deferred.Clear();
            foreach (Component c in list) c.m_Deferred = false;
            foreach (Component c in list) Wake(c);
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb) Behaviours.Add(mb);
            if (s_DeferDepth > 0) { c.m_Deferred = true; s_Deferred.Add(c); }
            else Wake(c);
        }

        // Awake the first time the object is active in the hierarchy, then OnEnable if enabled.
        static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb) || !mb.IsAlive || mb.m_Deferred || !mb.m_GameObject.activeInHierarchy) return;
            if (!mb.m_Awoken) { mb.m_Awoken = true; Call(mb, "Awake"); }
            Refresh(mb);
        }

        internal static void Refresh(MonoBehaviour mb)
        {
            bool on = mb.IsAlive && mb.m_Awoken && !mb.m_Deferred && mb.m_Enabled && mb.m_GameObject.activeInHierarchy;
            if (on == mb.m_On) return;
            mb.m_On = on;
            Call(mb, on ? "OnEnable" : "OnDisable");
        }

        // After an active-state change of go: Awake/OnEnable or OnDisable below it; deactivation stops coroutines.
        internal static void Sync(GameObject go)
        {
            bool active = go.activeInHierarchy;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                if (active) Wake(mb);
                else { Refresh(mb); mb.StopAllCoroutines(); }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) Sync(child.m_GameObject);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj.IsAlive) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            var comps = new List<Component>();
            var objects = new List<GameObject>();
            void Gather(GameObject g)
            {
                objects.Add(g);
                comps.AddRange(g.m_Components);
                foreach (Transform t in g.m_Transform.m_Children) Gather(t.m_GameObject);
            }
            if (obj is GameObject go) Gather(go);
            else if (obj is Component one) comps.Add(one);
            else { obj.m_Destroyed = true; return; }
            foreach (Component c in comps)
                if (c is MonoBehaviour mb && mb.m_On) { mb.m_On = false; Call(mb, "OnDisable"); }
            foreach (Component c in comps)
                if (c is MonoBehaviour mb && mb.m_Awoken && mb.IsAlive) Call(mb, "OnDestroy");
            foreach (Component c in comps)
            {
                c.m_Destroyed = true;
                if (c is MonoBehaviour mb) { mb.m_On = false; mb.StopAllCoroutines(); Behaviours.Remove(mb); }
            }
            foreach (GameObject g in objects) { g.m_Destroyed = true; Objects.Remove(g); }
            if (obj is GameObject root) root.m_Transform.m_Parent?.m_Children.Remove(root.m_Transform);
            else ((Component)obj).m_GameObject.m_Components.Remove((Component)obj);
        }

        // ---- messages, found by name with any access modifier ----
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

        static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (s_Methods.TryGetValue((type, name, args), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == args && !m.ContainsGenericParameters) { found = m; break; }
            return s_Methods[(type, name, args)] = found;
        }

        // Exceptions are logged and the loop goes on, as in Unity.
        static object Invoke(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        internal static void Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            if (m != null && Invoke(m, mb, null) is IEnumerator e && name == "Start") StartCoroutine(mb, e, null);
        }

        internal static void CallPlain(object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 0);
            if (m != null) Invoke(m, target, null);
        }

        internal static object CallByName(MonoBehaviour mb, string name, object value, out bool found)
        {
            MethodInfo m = (value != null ? FindMethod(mb.GetType(), name, 1) : null) ?? FindMethod(mb.GetType(), name, 0) ?? FindMethod(mb.GetType(), name, 1);
            found = m != null;
            return m == null ? null : Invoke(m, mb, m.GetParameters().Length == 1 ? new[] { value } : null);
        }

        internal static bool CallMessage(MonoBehaviour mb, string name, object value)
        {
            CallByName(mb, name, value, out bool found);
            return found;
        }

        internal static void SendToAll(string message, object arg)
        {
            foreach (MonoBehaviour mb in Behaviours.ToArray())
            {
                if (!mb.IsAlive || !mb.m_Awoken || !mb.m_GameObject.activeInHierarchy) continue;
                MethodInfo m = FindMethod(mb.GetType(), message, arg == null ? 0 : 1);
                if (m != null) Invoke(m, mb, arg == null ? null : new[] { arg });
            }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.IsAlive || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = owner, m_MethodName = methodName };
            c.m_Stack.Add(routine);
            owner.m_Coroutines.Add(c);
            Coroutines.Add(c);
            Advance(c);
            return c;
        }

        // Runs the coroutine to its next wait; nested enumerators start at once.
        static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0) { Finish(c); return; }
                IEnumerator top = c.m_Stack[c.m_Stack.Count - 1];
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.Stop(); return; }
                if (c.m_Done) return;
                c.m_Wait = null;
                c.m_ResumeFrame = NextFrame;
                if (c.m_Stack.Count == 0 || c.m_Stack[c.m_Stack.Count - 1] != top) return;   // stopped from inside
                if (!moved) { c.m_Stack.RemoveAt(c.m_Stack.Count - 1); continue; }
                object y = top.Current;
                switch (y)
                {
                    case WaitForSeconds w: c.m_Wait = w; c.m_ResumeTime = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame _: c.m_Wait = y; if (s_InFrame && !s_InEndOfFrame) c.m_ResumeFrame = Time.frameCount; return;
                    case Coroutine _: c.m_Wait = y; c.m_ResumeFrame = 0; return;
                    case AsyncOperation _: c.m_Wait = y; return;
                    case IEnumerator nested: c.m_Stack.Add(nested); continue;
                    default: return;
                }
            }
        }

        // A coroutine that waited on this one goes on at once.
        static void Finish(Coroutine c)
        {
            c.Stop();
            foreach (Coroutine w in Coroutines.ToArray())
                if (!w.m_Done && w.m_Wait == c) Advance(w);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.m_Done || Time.frameCount < c.m_ResumeFrame || endOfFrame != c.m_Wait is WaitForEndOfFrame) return false;
            switch (c.m_Wait)
            {
                case WaitForSeconds _: return Time.time >= c.m_ResumeTime;
                case Coroutine other: return other.m_Done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in Coroutines.ToArray()) if (Ready(c, endOfFrame)) Advance(c);
            Coroutines.RemoveAll(c => c.m_Done);
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) =>
            Invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time, repeat = repeat });

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in Invokes) if (e.owner == owner && (method == null || e.method == method)) e.removed = true;
            Invokes.RemoveAll(e => e.removed);
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in Invokes.ToArray())
            {
                if (e.removed || !e.owner.IsAlive || Time.time < e.time) { e.removed |= !e.owner.IsAlive; continue; }
                if (e.repeat > 0f) e.time += e.repeat; else e.removed = true;
                MethodInfo m = FindMethod(e.owner.GetType(), e.method, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                else Invoke(m, e.owner, null);
            }
            Invokes.RemoveAll(e => e.removed);
        }

        // ---- finding: objects active in the hierarchy ----
        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                else foreach (Component c in go.m_Components.ToArray()) if (c.IsAlive && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static IEnumerable<T> Live<T>() where T : Object
        {
            foreach (Object o in FindAll(typeof(T))) yield return (T)o;
        }

        // ---- scenes ----
        internal static void LoadScene(string name, LoadSceneMode mode) => SceneOps.Add(() =>
        {
            if (!SceneBuilders.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in LoadedScenes.ToArray()) UnloadNow(s);
                foreach (GameObject go in Objects.ToArray())
                    if (go.m_Scene == null && !go.m_IsAsset && go.m_Transform.m_Parent == null) DestroyNow(go);
            }
            var scene = new SceneData(name);
            LoadedScenes.Add(scene);
            if (mode == LoadSceneMode.Single || ActiveScene == null) ActiveScene = scene;
            SceneData previous = Building;
            Building = scene;
            BeginDefer();
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Building = previous; EndDefer(); }
        });

        internal static void UnloadNow(SceneData scene)
        {
            if (!LoadedScenes.Contains(scene)) return;
            foreach (GameObject go in Objects.ToArray())
                if (go.m_Scene == scene && go.m_Transform.m_Parent == null) DestroyNow(go);
            LoadedScenes.Remove(scene);
            if (ActiveScene == scene) ActiveScene = LoadedScenes.Count > 0 ? LoadedScenes[0] : null;
        }

        // ---- the frame ----
        internal static void Step(float deltaTime)
        {
            if (s_InFrame) throw new InvalidOperationException("EngineHost.Step called from inside a frame");
            s_InFrame = true;
            try
            {
                Time.Advance(deltaTime);
                Input.BeginFrame();
                foreach (Action op in SceneOps.ToArray()) { SceneOps.Remove(op); op(); }
                foreach (MonoBehaviour mb in Behaviours.ToArray())
                    if (mb.IsAlive && !mb.m_Started && mb.m_On) { mb.m_Started = true; Call(mb, "Start"); }
                // This frame sends no FixedUpdate and runs no physics or animation step, while
                // Unity's player loop runs both between Start and Update.
                ForStarted("Update");
                RunCoroutines(false);
                RunInvokes();
                ForStarted("LateUpdate");
                foreach (Camera cam in Live<Camera>()) cam.EndFrame();
                ForStarted("OnGUI");
                s_InEndOfFrame = true;
                RunCoroutines(true);
                for (int guard = 0; guard < 100 && PendingDestroys.Exists(p => p.time <= Time.time); guard++)
                {
                    var due = PendingDestroys.FindAll(p => p.time <= Time.time);
                    PendingDestroys.RemoveAll(p => p.time <= Time.time);
                    foreach (var p in due) DestroyNow(p.obj);
                }
            }
            finally { s_InFrame = s_InEndOfFrame = false; }
        }

        static void ForStarted(string message)
        {
            foreach (MonoBehaviour mb in Behaviours.ToArray())
                if (mb.IsAlive && mb.m_Started && mb.m_On) Call(mb, message);
        }

        internal static void Clear()
        {
            foreach (GameObject go in Objects)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
            }
            Objects.Clear(); Behaviours.Clear(); Coroutines.Clear(); Invokes.Clear(); PendingDestroys.Clear();
            s_Deferred.Clear(); s_DeferDepth = 0;
            LoadedScenes.Clear(); SceneOps.Clear();
            ActiveScene = Building = null;
        }
    }
}
