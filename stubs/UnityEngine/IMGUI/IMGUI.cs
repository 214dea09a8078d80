// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI, GUILayout, GUIStyle, GUILayoutOption, RectOffset; Unity
// engine, not rebuilt), used only by the project's tester and debug scripts from OnGUI: it draws nothing, keeps the
// state it is given (colour, styles), answers false for every button (nothing is ever clicked) and gives sliders back
// their value.
using System;

namespace UnityEngine
{
    public class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }

        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public class GUIStyle
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption(string type, object value)
        {
            Type = type;
            Value = value;
        }

        internal string Type { get; }
        internal object Value { get; }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        public static bool Button(Rect position, string text) => false;

        public static void Label(Rect position, string text)
        {
        }
    }

    public static class GUILayout
    {
        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static bool Button(string text, params GUILayoutOption[] options) => false;

        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            float min = Math.Min(leftValue, rightValue);
            float max = Math.Max(leftValue, rightValue);
            return Math.Clamp(value, min, max);
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption("Width", width);

        public class VerticalScope : IDisposable
        {
            public VerticalScope(params GUILayoutOption[] options)
            {
            }

            public VerticalScope(GUIStyle style, params GUILayoutOption[] options)
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
