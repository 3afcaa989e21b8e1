// Stand-in for Unity Standard Assets' CrossPlatformInput (touch joystick and buttons): the host sets
// axes and presses buttons; the game reads them.
using System.Collections.Generic;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        private static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        private static readonly HashSet<string> ButtonsDown = new HashSet<string>();

        public static float GetAxis(string name) { return Axes.TryGetValue(name, out float v) ? v : 0; }

        /// <summary>True once after SetButtonDown of that name, then false.</summary>
        public static bool GetButtonDown(string name) { return ButtonsDown.Remove(name); }

        public static void SetAxis(string name, float value) { Axes[name] = value; }
        public static void SetButtonDown(string name) { ButtonsDown.Add(name); }
    }
}
