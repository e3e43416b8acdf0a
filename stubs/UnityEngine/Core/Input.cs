// Stand-in for the Unity engine: UnityEngine.Input (and Cursor). No device here: the host or a test
// sets keys and axes (Input.SetKey, Input.SetAxis); a key's "down" edge lasts until the end of the
// frame.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>Keyboard and joystick state as the host sets it.</summary>
    public static partial class Input
    {
        private const int KeyCount = 512;
        private static readonly bool[] s_Held = new bool[KeyCount];
        private static readonly bool[] s_Down = new bool[KeyCount];
        private static bool s_AnyDown;
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static Dictionary<string, KeyCode> s_KeyNames;

        // ---- Host side ----

        /// <summary>Presses or releases a key; the down edge is seen until the end of the frame.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            int k = (int)key;
            if (k <= 0 || k >= KeyCount || s_Held[k] == held)
            {
                return;
            }
            s_Held[k] = held;
            if (held)
            {
                s_Down[k] = true;
                s_AnyDown = true;
            }
        }

        /// <summary>Sets a virtual axis ("Horizontal", "Vertical", ...) read by GetAxis/GetAxisRaw.</summary>
        public static void SetAxis(string axisName, float value)
        {
            s_Axes[axisName] = value;
        }

        internal static void EndFrame()
        {
            Array.Clear(s_Down);
            s_AnyDown = false;
        }

        internal static void Reset()
        {
            Array.Clear(s_Held);
            EndFrame();
            s_Axes.Clear();
        }

        // ---- Program side ----

        public static bool GetKey(KeyCode key) => Read(s_Held, key);

        public static bool GetKeyDown(KeyCode key) => Read(s_Down, key);

        public static bool GetKeyDown(string name) => GetKeyDown(ParseName(name));

        public static bool anyKeyDown => s_AnyDown;

        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float value) ? value : 0f;

        public static float GetAxisRaw(string axisName) => s_Axes.TryGetValue(axisName, out float value) ? value : 0f;

        private static bool Read(bool[] state, KeyCode key)
        {
            int k = (int)key;
            return k > 0 && k < KeyCount && state[k];
        }

        /// <summary>
        /// Key code of an engine key name, for the names the program uses ("joystick button 7"): the
        /// code's words in lower case ("JoystickButton7" -> "joystick button 7", "Space" -> "space").
        /// </summary>
        private static KeyCode ParseName(string name)
        {
            if (s_KeyNames is null)
            {
                Dictionary<string, KeyCode> names = new Dictionary<string, KeyCode>();
                foreach (KeyCode code in Enum.GetValues(typeof(KeyCode)))
                {
                    names.TryAdd(KeyName(code), code);
                }
                s_KeyNames = names;
            }
            if (!s_KeyNames.TryGetValue(name?.Trim().ToLowerInvariant() ?? "", out KeyCode key))
            {
                throw new ArgumentException("Input Key named: " + name + " is unknown");
            }
            return key;
        }

        private static string KeyName(KeyCode code)
        {
            string n = code.ToString();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < n.Length; i++)
            {
                char c = n[i];
                bool boundary = i > 0 && (char.IsUpper(c) || (char.IsDigit(c) && !char.IsDigit(n[i - 1])));
                if (boundary)
                {
                    sb.Append(' ');
                }
                sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }
    }

    /// <summary>How the cursor image is drawn.</summary>
    public enum CursorMode
    {
        Auto = 0
    }

    /// <summary>The mouse cursor (nothing is drawn).</summary>
    public static partial class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }
}
