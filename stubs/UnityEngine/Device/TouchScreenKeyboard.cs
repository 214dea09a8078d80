// Stand-in for UnityEngine.TouchScreenKeyboard (Unity engine, not rebuilt): no on-screen keyboard exists, so none opens.
namespace UnityEngine
{
    public enum TouchScreenKeyboardType
    {
        Default = 0,
    }

    public class TouchScreenKeyboard
    {
        private TouchScreenKeyboard()
        {
        }

        /// <summary>No on-screen keyboard: returns null, as Unity does where the platform has none.</summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection) => null;

        public bool active { get; private set; }
        public bool done { get; private set; }
    }
}
