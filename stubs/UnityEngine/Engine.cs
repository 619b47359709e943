// Stand-in for Unity: Time, Input, Debug, Application and PlayerPrefs (plain, own code).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static int frameCount;
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static float deltaTime { get { return 0.02f; } }
        public static float time { get { return frameCount * 0.02f; } }
    }

    public enum KeyCode { None, A, C, D, E, F, H, Q, R, S, W, X, Space, UpArrow, DownArrow, LeftArrow, RightArrow, Mouse0, Mouse1, Mouse2 }

    // The host presses and releases keys and mouse buttons (Mouse0..2); a press or release is seen in the next frame.
    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        public static void Press(KeyCode key) { if (held.Add(key)) down.Add(key); }
        public static void Release(KeyCode key) { if (held.Remove(key)) up.Add(key); }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        public static float GetAxis(string axisName)
        {
            if (axisName == "Horizontal") return Axis(KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow);
            if (axisName == "Vertical") return Axis(KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow);
            return 0;
        }

        static float Axis(KeyCode neg, KeyCode neg2, KeyCode pos, KeyCode pos2)
        {
            return (GetKey(pos) || GetKey(pos2) ? 1 : 0) - (GetKey(neg) || GetKey(neg2) ? 1 : 0);
        }

        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
        }

        internal static void Reset()
        {
            EndFrame(); held.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogException(Exception e)
        {
            Console.WriteLine(e.GetType().Name + ": " + e.Message + " (in " + e.TargetSite?.DeclaringType?.Name + "." + e.TargetSite?.Name + ")");
        }
    }

    public static class Application
    {
        public static void Quit() { Host.quit = true; }
    }

    // Kept in a plain key=value file, written on Save and read back at the next start.
    public static class PlayerPrefs
    {
        static string file = "PlayerPrefs.txt";
        static Dictionary<string, string> values;

        public static string path { get { return file; } set { file = value; Reload(); } }

        internal static void Reload() { values = null; }

        static Dictionary<string, string> Values()
        {
            if (values != null) return values;
            values = new Dictionary<string, string>();
            if (File.Exists(file))
                foreach (string line in File.ReadAllLines(file))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            return values;
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values().TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static void SetString(string key, string value) { Values()[key] = value; }

        public static float GetFloat(string key, float defaultValue)
        {
            return Values().TryGetValue(key, out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetFloat(string key, float value) { Values()[key] = value.ToString(CultureInfo.InvariantCulture); }

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Values()) lines.Add(pair.Key + "=" + pair.Value);
            File.WriteAllLines(file, lines);
        }
    }
}
