// Stand-in for UnityEngine.Input: plain. Nothing is pressed and no finger touches the screen.
using System;

namespace UnityEngine {
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None, Q }

    public struct Touch {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input {
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount { get { return 0; } }

        // There are no touches, so every index is out of range.
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
        public static bool GetKeyDown(KeyCode key) { return false; }
    }
}
