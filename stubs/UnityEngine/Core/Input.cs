// Stand-in for the Unity engine: UnityEngine.Input (and Cursor). No device here: the host or a test
// sets keys, axes and the mouse position (Input.SetKey, Input.SetAxis, Input.mousePosition); a key's
// "down" and "up" edges last until the end of the frame.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>Keyboard, joystick and mouse state as the host sets it.</summary>
    public static partial class Input
    {
        private const int KeyCount = 512;
        private static readonly bool[] s_Held = new bool[KeyCount];
        private static readonly bool[] s_Down = new bool[KeyCount];
        private static readonly bool[] s_Up = new bool[KeyCount];
        private static bool s_AnyDown;
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static Dictionary<string, KeyCode> s_KeyNames;

        /// <summary>Mouse position in pixels (settable by the host).</summary>
        public static Vector3 mousePosition { get; set; }

        // ---- Host side ----

        /// <summary>Presses or releases a key; the down/up edge is seen until the end of the frame.</summary>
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
            else
            {
                s_Up[k] = true;
            }
        }

        /// <summary>Sets a virtual axis ("Horizontal", "Vertical", ...) read by GetAxis/GetAxisRaw.</summary>
        public static void SetAxis(string axisName, float value)
        {
            s_Axes[axisName] = value;
        }

        /// <summary>Key code of an engine key name ("a", "space", "left shift", "joystick button 7", "[+]", "f1"...).</summary>
        public static bool TryParseKeyName(string name, out KeyCode key)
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
            return s_KeyNames.TryGetValue(name?.Trim().ToLowerInvariant() ?? "", out key);
        }

        private static string KeyName(KeyCode code)
        {
            string n = code.ToString();
            switch (code)
            {
                case KeyCode.UpArrow: return "up";
                case KeyCode.DownArrow: return "down";
                case KeyCode.LeftArrow: return "left";
                case KeyCode.RightArrow: return "right";
                case KeyCode.KeypadPeriod: return "[.]";
                case KeyCode.KeypadDivide: return "[/]";
                case KeyCode.KeypadMultiply: return "[*]";
                case KeyCode.KeypadMinus: return "[-]";
                case KeyCode.KeypadPlus: return "[+]";
                case KeyCode.KeypadEnter: return "enter";
                case KeyCode.KeypadEquals: return "equals";
            }
            if (n.StartsWith("Alpha"))
            {
                return n.Substring(5);
            }
            if (n.StartsWith("Keypad"))
            {
                return "[" + n.Substring(6) + "]";
            }
            // "JoystickButton7" -> "joystick button 7", "LeftShift" -> "left shift".
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < n.Length; i++)
            {
                char c = n[i];
                bool boundary = i > 0 && (char.IsUpper(c) || (char.IsDigit(c) && !char.IsDigit(n[i - 1]) && !(n[i - 1] == 'F' && i == 1)));
                if (boundary)
                {
                    sb.Append(' ');
                }
                sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }

        internal static void EndFrame()
        {
            Array.Clear(s_Down);
            Array.Clear(s_Up);
            s_AnyDown = false;
        }

        internal static void Reset()
        {
            Array.Clear(s_Held);
            EndFrame();
            s_Axes.Clear();
            mousePosition = Vector3.zero;
        }

        // ---- Program side ----

        public static bool GetKey(KeyCode key) => Read(s_Held, key);

        public static bool GetKeyDown(KeyCode key) => Read(s_Down, key);

        public static bool GetKeyUp(KeyCode key) => Read(s_Up, key);

        public static bool GetKey(string name) => GetKey(ParseName(name));

        public static bool GetKeyDown(string name) => GetKeyDown(ParseName(name));

        public static bool GetKeyUp(string name) => GetKeyUp(ParseName(name));

        public static bool anyKey => Array.IndexOf(s_Held, true) >= 0;

        public static bool anyKeyDown => s_AnyDown;

        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float value) ? value : 0f;

        public static float GetAxisRaw(string axisName) => s_Axes.TryGetValue(axisName, out float value) ? value : 0f;

        private static bool Read(bool[] state, KeyCode key)
        {
            int k = (int)key;
            return k > 0 && k < KeyCount && state[k];
        }

        private static KeyCode ParseName(string name)
        {
            if (!TryParseKeyName(name, out KeyCode key))
            {
                throw new ArgumentException("Input Key named: " + name + " is unknown");
            }
            return key;
        }
    }

    /// <summary>How the cursor image is drawn.</summary>
    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    /// <summary>The mouse cursor (state only).</summary>
    public static partial class Cursor
    {
        internal static Texture2D s_Texture;
        internal static Vector2 s_Hotspot;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            s_Texture = texture;
            s_Hotspot = hotspot;
        }
    }
}
