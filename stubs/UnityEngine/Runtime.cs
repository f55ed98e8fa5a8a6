// Plain stand-in for Unity's input, time, log, application, screen, cursor, settings and layer
// services. The host sets what a player's machine would give: keys, mouse, screen, quality names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        KeypadEnter = 271,
        F1 = 282,
        Print = 316,
    }

    /// <summary>
    /// The host holds keys and buttons down or lets them go; the Down and Up edges last one frame.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly bool[] buttons = new bool[3];
        private static readonly bool[] buttonsDown = new bool[3];
        private static readonly bool[] buttonsUp = new bool[3];

        public static Vector3 mousePosition { get; set; }

        /// <summary>
        /// The wheel's steps in this frame, positive away from the user.
        /// </summary>
        public static Vector2 mouseScrollDelta { get; set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKey(string name) => held.Contains(ToKeyCode(name));
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyDown(string name) => down.Contains(ToKeyCode(name));
        public static bool GetMouseButton(int button) => buttons[button];
        public static bool GetMouseButtonDown(int button) => buttonsDown[button];
        public static bool GetMouseButtonUp(int button) => buttonsUp[button];

        /// <summary>
        /// A key by its KeyCode name in any case ("z", "escape", "f1"), or "enter" for Return.
        /// </summary>
        public static KeyCode ToKeyCode(string name)
        {
            if (name.Equals("enter", StringComparison.OrdinalIgnoreCase))
            {
                return KeyCode.Return;
            }
            if (Enum.TryParse(name, true, out KeyCode key) && Enum.IsDefined(typeof(KeyCode), key) && !char.IsDigit(name[0]))
            {
                return key;
            }
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key))
            {
                down.Add(key);
            }
            else if (!pressed)
            {
                held.Remove(key);
            }
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed && !buttons[button])
            {
                buttonsDown[button] = true;
            }
            else if (!pressed && buttons[button])
            {
                buttonsUp[button] = true;
            }
            buttons[button] = pressed;
        }

        internal static void EndFrame()
        {
            down.Clear();
            Array.Clear(buttonsDown, 0, 3);
            Array.Clear(buttonsUp, 0, 3);
            mouseScrollDelta = default;
        }

        internal static void Reset()
        {
            held.Clear();
            Array.Clear(buttons, 0, 3);
            EndFrame();
            mousePosition = Vector3.zero;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Always the engine's fixed step, however long the frame took; in Unity deltaTime is the
        /// measured length of the last frame, and it only equals fixedDeltaTime inside FixedUpdate.
        /// </summary>
        public static float deltaTime => Engine.fixedDeltaTime;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine(exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace);
        }
    }

    public static class Application
    {
        public static string version { get; set; } = "1.0";

        /// <summary>
        /// Set by Quit; the host reads it and ends the program.
        /// </summary>
        public static bool quitRequested { get; internal set; }

        public static void Quit()
        {
            quitRequested = true;
        }
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; }
        public static int width { get; set; } = 1000;
        public static int height { get; set; } = 1000;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined,
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        private static int level;

        public static string[] names { get; set; } = { "Low", "Medium", "High" };

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index)
        {
            level = Math.Max(0, Math.Min(index, names.Length - 1));
        }
    }

    /// <summary>
    /// Kept in memory and written to the file at path by Save; the host and the tests set path.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string _path = "PlayerPrefs.txt";

        public static string path
        {
            get => _path;
            set
            {
                _path = value;
                values = null;
            }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(_path))
                    {
                        foreach (string[] line in File.ReadAllLines(_path).Select(l => l.Split('\t')).Where(l => l.Length == 3))
                        {
                            values[line[0]] = line[1] == "int" ? int.Parse(line[2], CultureInfo.InvariantCulture)
                                : line[1] == "float" ? float.Parse(line[2], CultureInfo.InvariantCulture) : (object)line[2];
                        }
                    }
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;

        public static void Save()
        {
            File.WriteAllLines(_path, Values.Select(p => p.Key + "\t" + (p.Value is int ? "int" : p.Value is float ? "float" : "string")
                + "\t" + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
        }

        public static IEnumerable<KeyValuePair<string, object>> All => Values.OrderBy(p => p.Key);
    }

    public struct LayerMask
    {
        private static readonly string[] layerNames = new string[32];
        private int mask;

        static LayerMask()
        {
            Reset();
        }

        public int value
        {
            get => mask;
            set => mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.mask;
        public static implicit operator LayerMask(int value) => new LayerMask { mask = value };

        /// <summary>
        /// Unity's built-in layers 0, 1, 2, 4 and 5; the host names the rest.
        /// </summary>
        internal static void Reset()
        {
            Array.Clear(layerNames, 0, 32);
            layerNames[0] = "Default";
            layerNames[1] = "TransparentFX";
            layerNames[2] = "Ignore Raycast";
            layerNames[4] = "Water";
            layerNames[5] = "UI";
        }

        public static void SetLayerName(int layer, string name)
        {
            layerNames[layer] = name;
        }

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(layerNames, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | (1 << l));
        }
    }
}
