// Stand-in for UnityEngine.Input, Touch, TouchPhase and KeyCode (Unity engine, not rebuilt): no input device; a host or test may feed state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// No keyboard, mouse, pad or touch screen is attached: nothing is pressed, axes are 0, there are no touches.
    /// A host (Player) or a test may feed state with the Simulate* methods; a press or release shows in the
    /// *Down/*Up queries during the first frame (Time.frameCount) in which it is asked about, as a frame of Unity would.
    /// As in Unity's default input settings, the button "Fire1" is the mouse's first button.
    /// </summary>
    public static class Input
    {
        private sealed class Control
        {
            public bool Pressed;
            public bool EdgePending;
            public int EdgeFrame = -1;

            public void Set(bool pressed)
            {
                if (pressed == Pressed) return;
                Pressed = pressed;
                EdgePending = true;
            }

            private bool OnEdgeFrame()
            {
                int frame = Time.frameCount;
                if (EdgePending)
                {
                    EdgePending = false;
                    EdgeFrame = frame;
                }
                return EdgeFrame == frame;
            }

            public bool Down() => Pressed && OnEdgeFrame();
            public bool Up() => !Pressed && OnEdgeFrame();
        }

        private static readonly object Gate = new object();
        private static readonly Dictionary<string, Control> Buttons = new Dictionary<string, Control>();
        private static readonly Dictionary<KeyCode, Control> Keys = new Dictionary<KeyCode, Control>();
        private static readonly Dictionary<int, Control> MouseButtons = new Dictionary<int, Control>();
        private static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        private static Touch[] currentTouches = new Touch[0];
        private static Vector3 currentMousePosition;

        public static Vector3 mousePosition
        {
            get { lock (Gate) return currentMousePosition; }
        }

        public static bool touchSupported { get; private set; }

        public static Touch[] touches
        {
            get { lock (Gate) return (Touch[])currentTouches.Clone(); }
        }

        public static Touch GetTouch(int index)
        {
            lock (Gate)
            {
                if (index < 0 || index >= currentTouches.Length) throw new ArgumentException("Index out of bounds.");
                return currentTouches[index];
            }
        }

        public static float GetAxis(string axisName)
        {
            lock (Gate) return Axes.TryGetValue(axisName, out float v) ? v : 0f;
        }

        public static bool GetButton(string buttonName)
        {
            lock (Gate) return Button(buttonName).Pressed;
        }

        public static bool GetButtonDown(string buttonName)
        {
            lock (Gate) return Button(buttonName).Down();
        }

        public static bool GetButtonUp(string buttonName)
        {
            lock (Gate) return Button(buttonName).Up();
        }

        public static bool GetKeyDown(KeyCode key)
        {
            lock (Gate) return Get(Keys, key).Down();
        }

        public static bool GetMouseButtonDown(int button)
        {
            lock (Gate) return Get(MouseButtons, button).Down();
        }

        public static bool GetMouseButtonUp(int button)
        {
            lock (Gate) return Get(MouseButtons, button).Up();
        }

        /// <summary>Names of connected joysticks: none.</summary>
        public static string[] GetJoystickNames() => new string[0];

        // Host side ////

        public static void SimulateMousePosition(Vector3 position)
        {
            lock (Gate) currentMousePosition = position;
        }

        public static void SimulateMouseButton(int button, bool pressed)
        {
            lock (Gate) Get(MouseButtons, button).Set(pressed);
        }

        public static void SimulateKey(KeyCode key, bool pressed)
        {
            lock (Gate) Get(Keys, key).Set(pressed);
        }

        public static void SimulateButton(string buttonName, bool pressed)
        {
            lock (Gate) Button(buttonName).Set(pressed);
        }

        public static void SimulateAxis(string axisName, float value)
        {
            lock (Gate) Axes[axisName] = Mathf.Clamp(value, -1f, 1f);
        }

        /// <summary>Makes the device a touch screen and sets this frame's touches.</summary>
        public static void SimulateTouches(params Touch[] frameTouches)
        {
            lock (Gate)
            {
                touchSupported = true;
                currentTouches = frameTouches != null ? (Touch[])frameTouches.Clone() : new Touch[0];
            }
        }

        /// <summary>Back to no device at all.</summary>
        public static void ResetSimulation()
        {
            lock (Gate)
            {
                Buttons.Clear();
                Keys.Clear();
                MouseButtons.Clear();
                Axes.Clear();
                currentTouches = new Touch[0];
                currentMousePosition = Vector3.zero;
                touchSupported = false;
            }
        }

        private static Control Button(string buttonName) => buttonName == "Fire1" ? Get(MouseButtons, 0) : Get(Buttons, buttonName);

        private static Control Get<TKey>(Dictionary<TKey, Control> controls, TKey key)
        {
            if (!controls.TryGetValue(key, out Control control))
            {
                control = new Control();
                controls[key] = control;
            }
            return control;
        }
    }
}
