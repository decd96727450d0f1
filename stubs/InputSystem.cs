// Stand-in for the Unity engine: the Input System's keyboard and mouse, whose state the host sets and each frame latches.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private bool held;

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        // Host API: holds the button down or lets it go; seen from the next InputSystem.Update().
        public void SetPressed(bool pressed)
        {
            held = pressed;
        }

        // Takes this frame's state and its edges against the previous frame's.
        internal void Latch()
        {
            bool wasPressed = isPressed;
            isPressed = held;
            wasPressedThisFrame = isPressed && !wasPressed;
            wasReleasedThisFrame = !isPressed && wasPressed;
        }

        internal void ResetState()
        {
            held = false;
            isPressed = false;
            wasPressedThisFrame = false;
            wasReleasedThisFrame = false;
        }
    }

    public class KeyControl : ButtonControl
    {
        public KeyControl(Key keyCode)
        {
            this.keyCode = keyCode;
        }

        public Key keyCode { get; }
    }

    public class Vector2Control
    {
        private Vector2 current;

        public Vector2 ReadValue() => current;

        internal void Latch(Vector2 value)
        {
            current = value;
        }
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        Space = 1,
        A,
        D,
        E,
        F,
        S,
        W,
        LeftShift,
        LeftCtrl
    }

    public class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        private Keyboard()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                keys.Add(key, new KeyControl(key));
            }
        }

        // Always there.
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key] => keys[key];

        internal void Latch()
        {
            foreach (KeyControl key in keys.Values)
            {
                key.Latch();
            }
        }

        internal void ResetState()
        {
            foreach (KeyControl key in keys.Values)
            {
                key.ResetState();
            }
        }
    }

    public class Mouse
    {
        private Vector2 pendingDelta;

        private Mouse()
        {
        }

        // Always there.
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();

        // This frame's motion in pixels.
        public Vector2Control delta { get; } = new Vector2Control();

        // Host API: motion for the next frame only.
        public void SetDelta(Vector2 motion)
        {
            pendingDelta = motion;
        }

        internal void Latch()
        {
            leftButton.Latch();
            rightButton.Latch();
            middleButton.Latch();
            delta.Latch(pendingDelta);
            pendingDelta = Vector2.zero;
        }

        internal void ResetState()
        {
            leftButton.ResetState();
            rightButton.ResetState();
            middleButton.ResetState();
            delta.Latch(Vector2.zero);
            pendingDelta = Vector2.zero;
        }
    }

    public static class InputSystem
    {
        // Called by the engine at the start of every frame.
        public static void Update()
        {
            Keyboard.current.Latch();
            Mouse.current.Latch();
        }

        // Lets every key and button go and clears the mouse motion (Engine.Reset).
        public static void ResetDevices()
        {
            Keyboard.current.ResetState();
            Mouse.current.ResetState();
        }
    }
}
