// Stand-in for Unity's UnityEngine.Input, Touch, TouchPhase, KeyCode and Event (engine not available here).
// The host sets held states (EngineHost.SetTouches/SetKey); each frame derives the
// Down/Up flags and the touch phases and deltas. As on a phone, touches also drive the mouse and "Fire1".
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum KeyCode { None = 0, Escape = 27, K = 107 }

    // The GUI event of an OnGUI call: OnGUI is sent once a frame here, as that frame's repaint.
    public enum EventType { Repaint = 7 }

    public sealed class Event
    {
        public static Event current { get; } = new Event();
        public EventType type => EventType.Repaint;
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // Held by the host for the next frames.
        internal static Vector2 s_HostMouse;
        internal static Touch[] s_HostTouches = new Touch[0];
        internal static readonly HashSet<KeyCode> s_HostKeys = new HashSet<KeyCode>();

        // This frame.
        static Touch[] s_Touches = new Touch[0];
        static bool s_Mouse, s_MouseDown, s_MouseUp;
        static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>(), s_KeysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => s_Touches.Length;
        public static Touch GetTouch(int index) => s_Touches[index];
        public static bool GetButton(string buttonName) => buttonName == "Fire1" && s_Mouse;
        public static bool GetButtonDown(string buttonName) => buttonName == "Fire1" && s_MouseDown;
        public static bool GetButtonUp(string buttonName) => buttonName == "Fire1" && s_MouseUp;
        public static bool GetKeyDown(KeyCode key) => s_KeysDown.Contains(key);
        // No mouse wheel or stick on a phone: every axis is at rest.
        public static float GetAxis(string axisName) => 0f;

        internal static void BeginFrame()
        {
            // A lifted finger is reported once more with phase Ended.
            var now = new List<Touch>();
            foreach (Touch t in s_HostTouches)
            {
                Touch n = t;
                int prev = Array.FindIndex(s_Touches, p => p.fingerId == t.fingerId && p.phase != TouchPhase.Ended);
                n.deltaPosition = prev < 0 ? Vector2.zero : t.position - s_Touches[prev].position;
                n.phase = prev < 0 ? TouchPhase.Began : n.deltaPosition == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
                now.Add(n);
            }
            foreach (Touch p in s_Touches)
                if (p.phase != TouchPhase.Ended && !Array.Exists(s_HostTouches, t => t.fingerId == p.fingerId))
                    now.Add(new Touch { fingerId = p.fingerId, position = p.position, phase = TouchPhase.Ended });
            s_Touches = now.ToArray();

            if (s_HostTouches.Length > 0) s_HostMouse = s_HostTouches[0].position;
            bool held = s_HostTouches.Length > 0;
            s_MouseDown = held && !s_Mouse;
            s_MouseUp = !held && s_Mouse;
            s_Mouse = held;
            mousePosition = new Vector3(s_HostMouse.x, s_HostMouse.y, 0f);

            s_KeysDown.Clear();
            foreach (KeyCode k in s_HostKeys) if (!s_Keys.Contains(k)) s_KeysDown.Add(k);
            s_Keys.Clear();
            s_Keys.UnionWith(s_HostKeys);
        }

        internal static void Reset()
        {
            s_HostMouse = Vector2.zero; s_HostTouches = new Touch[0];
            s_HostKeys.Clear();
            s_Touches = new Touch[0]; s_Mouse = s_MouseDown = s_MouseUp = false;
            s_Keys.Clear(); s_KeysDown.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
