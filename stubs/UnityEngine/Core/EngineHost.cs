// Stand-in for the Unity player that hosts the scripts (engine not available here; not Unity API): the
// host drives scenes built by registered code, the frame loop, input and application messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        // Set by Application.Quit(); the host stops when it sees it.
        public static bool QuitRequested { get; set; }

        // Destroys every object (no messages), forgets scenes and pending loads, resets time, input, the
        // device, reachability and logMessageReceived, and reloads PlayerPrefs from the given folder.
        // Registered scene builders stay.
        public static void Reset(string persistentDataPath)
        {
            Engine.Clear();
            Time.Reset();
            Input.Reset();
            SystemInfo.Reset();
            Directory.CreateDirectory(persistentDataPath);
            Application.persistentDataPath = persistentDataPath;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Application.ClearEvents();
            QuitRequested = false;
            PlayerPrefs.Load();
        }

        // build creates the scene's objects; their Awake/OnEnable run after it returns, in creation order.
        public static void RegisterScene(string name, Action build) => Engine.SceneBuilders[name] = build;

        // Makes the object that build returns a prefab: in no scene, never awake, found by no search;
        // Instantiate makes live copies of it.
        public static GameObject Prefab(Func<GameObject> build)
        {
            Engine.BeginDefer();
            try
            {
                GameObject go = build();
                go.transform.SetParent(null, true);
                go.m_IsAsset = true;
                go.m_Scene = null;
                return go;
            }
            finally { Engine.EndDefer(); }
        }

        // One frame: scene loads, Start, Update, coroutines, Invoke, LateUpdate, OnGUI, end of frame, destroys.
        public static void Step(float deltaTime) => Engine.Step(deltaTime);

        public static void Run(float seconds, float deltaTime = 1f / 30f)
        {
            for (float t = 0f; t < seconds - 1e-5f; t += deltaTime) Step(deltaTime);
        }

        // What SystemInfo reports from now on: memory in megabytes and the operating system's name.
        public static void SetDevice(int systemMemorySize, string operatingSystem)
        {
            SystemInfo.systemMemorySize = systemMemorySize;
            SystemInfo.operatingSystem = operatingSystem;
        }

        // Input held for the following frames; touches also move the mouse and hold "Fire1".
        public static void SetTouches(params Touch[] touches) => Input.s_HostTouches = touches ?? new Touch[0];
        public static void SetKey(KeyCode key, bool held) { if (held) Input.s_HostKeys.Add(key); else Input.s_HostKeys.Remove(key); }

        public static void SendPause(bool paused) => Engine.SendToAll("OnApplicationPause", paused);
        public static void SendFocus(bool focus) => Engine.SendToAll("OnApplicationFocus", focus);
        public static void SendQuit() => Engine.SendToAll("OnApplicationQuit", null);

        // Sets a field by name (any access, base classes searched) the way a scene file would. A GameObject
        // given for a component field (or the reverse) is converted, also inside arrays and lists.
        public static void SetField(object target, string fieldName, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(fieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f == null) continue;
                f.SetValue(f.IsStatic ? null : target, Convert(value, f.FieldType));
                return;
            }
            throw new MissingFieldException(target.GetType().Name, fieldName);
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (typeof(Component).IsAssignableFrom(type) && value is GameObject go) return go.GetComponent(type);
            if (typeof(Component).IsAssignableFrom(type) && value is Component c) return c.gameObject.GetComponent(type);
            if (type == typeof(GameObject) && value is Component comp) return comp.gameObject;
            Type element = type.IsArray ? type.GetElementType()
                         : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (element == null || !(value is IEnumerable items)) return System.Convert.ChangeType(value, type);
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
            foreach (object item in items) list.Add(Convert(item, element));
            if (!type.IsArray) return list;
            Array array = Array.CreateInstance(element, list.Count);
            list.CopyTo(array, 0);
            return array;
        }
    }
}
