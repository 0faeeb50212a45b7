// Part of the plain stand-in for the Unity engine (not Unity's code).
using System;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        RightControl = 305,
        LeftControl = 306
    }

    // Nothing is ever pressed: there is no input device in the plain stand-in.
    public static class Input
    {
        public static bool mousePresent => false;
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool touchSupported => false;
        public static int touchCount => 0;
        public static Vector3 mousePosition => Vector3.zero;
        public static Vector2 mouseScrollDelta => Vector2.zero;

        public static Touch GetTouch(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index), "No touches in the plain stand-in.");
        }

        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static bool GetKey(KeyCode key) => false;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0,
        NumbersAndPunctuation = 2
    }

    // There is no on-screen keyboard: an opened one is not active, as where the platform has none.
    public class TouchScreenKeyboard
    {
        private TouchScreenKeyboard()
        {
        }

        public bool active { get; set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection,
            bool multiline, bool secure, bool alert, string textPlaceholder)
        {
            return new TouchScreenKeyboard();
        }
    }
}
