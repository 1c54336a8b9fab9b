// Stand-in for the Unity engine: Input, whose keys and touches the host sets before a frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None, Escape, O, R }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        static readonly List<Touch> s_touches = new List<Touch>();
        static bool s_mouseHeld, s_mouseUp;

        public static Vector3 mousePosition { get; private set; }
        public static bool GetMouseButton(int button) { return button == 0 && s_mouseHeld; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_mouseUp; }

        /// <summary>Host: the pointer moves to the screen point and the left button goes down (or up) in the next frame.</summary>
        public static void HostMouse(Vector2 screenPoint, bool pressed)
        {
            mousePosition = screenPoint;
            if (!pressed && s_mouseHeld) s_mouseUp = true;
            s_mouseHeld = pressed;
        }

        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
        public static int touchCount { get { return s_touches.Count; } }
        public static Touch GetTouch(int index) { return s_touches[index]; }

        /// <summary>Host: the key goes down in the next frame.</summary>
        public static void HostKeyDown(KeyCode key) { s_down.Add(key); }
        /// <summary>Host: the key comes up in the next frame.</summary>
        public static void HostKeyUp(KeyCode key) { s_up.Add(key); }
        /// <summary>Host: the fingers on the screen from the next frame on.</summary>
        public static void HostTouches(params Touch[] touches)
        {
            s_touches.Clear();
            s_touches.AddRange(touches);
        }

        internal static void EndFrame()
        {
            s_down.Clear();
            s_up.Clear();
            s_mouseUp = false;
        }

        internal static void Reset()
        {
            EndFrame();
            s_touches.Clear();
            s_mouseHeld = false;
            mousePosition = Vector3.zero;
        }
    }
}
