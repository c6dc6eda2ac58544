// Stand-in for the standard assets' cross-platform input: the axes hold what the host program sets.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static float GetAxis(string name) { return axes.TryGetValue(name, out float v) ? v : 0f; }

        /// <summary>Sets the axis as a touch on the on-screen joystick would.</summary>
        public static void SetAxis(string name, float value) { axes[name] = value; }
    }

    /// <summary>The on-screen joystick.</summary>
    public class Joystick : MonoBehaviour
    {
    }
}
