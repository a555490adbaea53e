// Stand-in for the Unity engine: Time, Input, Screen, Application, Debug, and PlayerPrefs kept in a text file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine;

public enum KeyCode
{
    None = 0,
    Backspace = 8,
    Return = 13,
    Escape = 27,
    Space = 32
}

public enum TouchPhase
{
    Began,
    Moved,
    Stationary,
    Ended,
    Canceled
}

public enum RuntimePlatform
{
    OSXPlayer = 1,
    WindowsPlayer = 2,
    IPhonePlayer = 8,
    Android = 11,
    LinuxPlayer = 13
}

public struct Touch
{
    public int fingerId;
    public Vector2 position;
    public TouchPhase phase;
}

public static class Time
{
    static readonly Stopwatch clock = Stopwatch.StartNew();

    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static int frameCount { get; internal set; }
    public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
}

// Set by the host between frames (Engine.key_down, touch, mouse, axis); "down" and "up" states last one frame.
public static class Input
{
    static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
    static readonly List<Touch> touch_list = new List<Touch>();
    static bool mouse_down;
    static bool mouse_held;
    static bool mouse_up;
    static float axis_h;
    static float axis_v;

    public static Vector3 mousePosition { get; private set; }
    public static int touchCount => touch_list.Count;
    public static Touch[] touches => touch_list.ToArray();
    public static Touch GetTouch(int index) => touch_list[index];
    public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
    /// <summary>
    /// Only button 0 is tracked; any other button reads false here, while Unity reports buttons 1
    /// and 2 as well.
    /// </summary>
    public static bool GetMouseButtonDown(int button) => button == 0 && mouse_down;
    public static bool GetMouseButton(int button) => button == 0 && mouse_held;
    public static bool GetMouseButtonUp(int button) => button == 0 && mouse_up;
    /// <summary>
    /// An unknown axis name gives 0 here, while Unity throws an ArgumentException for an axis that
    /// is not set up; values also come back exactly as the host set them, without Unity's
    /// smoothing.
    /// </summary>
    public static float GetAxis(string axis_name) => axis_name == "Horizontal" ? axis_h : (axis_name == "Vertical" ? axis_v : 0f);

    internal static void key_down(KeyCode k) => keys.Add(k);
    internal static void touch(Touch t) => touch_list.Add(t);

    internal static void axis(float h, float v)
    {
        axis_h = h;
        axis_v = v;
    }

    internal static void mouse(int state, Vector3 position)
    {
        mousePosition = position;
        mouse_down |= state == 0;
        mouse_held = state != 2;
        mouse_up |= state == 2;
    }

    internal static void end_frame()
    {
        keys.Clear();
        touch_list.Clear();
        mouse_down = false;
        mouse_up = false;
    }

    internal static void clear()
    {
        mouse(2, Vector3.zero);
        axis(0f, 0f);
        end_frame();
    }
}

public static class Screen
{
    public static int width { get; private set; } = 1920;
    public static int height { get; private set; } = 1080;
    public static float dpi => 0f;

    public static void SetResolution(int w, int h, bool full_screen)
    {
        // Takes effect at once and full_screen is ignored; Unity applies a new resolution at the
        // next frame.
        width = w;
        height = h;
    }
}

public static class Application
{
    /// <summary>
    /// Always LinuxPlayer in this stub, whatever machine runs it.
    /// </summary>
    public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
    /// <summary>
    /// Prints the address instead of opening it.
    /// </summary>
    public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    public static void Quit() => Engine.quit = true;
}

// Each message is one line on standard output.
public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message ?? "Null");
    public static void LogWarning(object message) => Log("Warning: " + message);
    public static void LogError(object message) => Log("Error: " + message);
    public static void LogException(Exception exception) => Engine.log_exception(exception);
}

// One line a key: key<TAB>i:number or key<TAB>s:text, with backslash escapes.
public static class PlayerPrefs
{
    static Dictionary<string, object> values;

    static Dictionary<string, object> data => values ?? load();

    internal static Dictionary<string, object> load()
    {
        values = new Dictionary<string, object>();
        foreach (string line in File.Exists(Engine.prefs_file) ? File.ReadAllLines(Engine.prefs_file) : new string[0])
        {
            string[] kv = line.Split('\t');
            string text = kv.Length == 2 && kv[1].Length >= 2 ? unescape(kv[1].Substring(2)) : null;
            if (text != null && kv[1].StartsWith("s:"))
            {
                values[unescape(kv[0])] = text;
            }
            else if (text != null && kv[1].StartsWith("i:") && int.TryParse(text, out int i))
            {
                values[unescape(kv[0])] = i;
            }
        }
        return values;
    }

    static string escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
    static string unescape(string s) => s.Replace("\\\\", "\0").Replace("\\t", "\t").Replace("\\n", "\n").Replace("\\r", "\r").Replace("\0", "\\");

    public static void Save()
    {
        try
        {
            File.WriteAllLines(Engine.prefs_file, data.Select(kv => escape(kv.Key) + "\t" + (kv.Value is int ? "i:" + kv.Value : "s:" + escape((string)kv.Value))));
        }
        catch (Exception e)
        {
            Debug.LogError("PlayerPrefs: " + e.Message);
        }
    }

    static void set(string key, object value)
    {
        data[key] = value;
        // Every change is written to the file at once, while Unity keeps changes in memory until
        // Save is called or the application quits.
        Save();
    }

    public static int GetInt(string key, int defaultValue = 0) => data.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
    public static string GetString(string key, string defaultValue = "") => data.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
    public static void SetInt(string key, int value) => set(key, value);
    public static void SetString(string key, string value) => set(key, value ?? "");
    public static bool HasKey(string key) => data.ContainsKey(key);

    public static void DeleteAll()
    {
        data.Clear();
        Save();
    }
}

public static partial class Engine
{
    static string prefs_path;

    // The PlayerPrefs file: GAME_PREFS, else playerprefs.txt in the working directory; setting it reloads.
    public static string prefs_file
    {
        get => prefs_path ?? (prefs_path = Environment.GetEnvironmentVariable("GAME_PREFS") is string env && env != "" ? env : Path.GetFullPath("playerprefs.txt"));
        set
        {
            prefs_path = value;
            PlayerPrefs.load();
        }
    }

    public static void key_down(KeyCode k) => Input.key_down(k);
    public static void touch(int finger_id, TouchPhase phase, Vector2 pos) => Input.touch(new Touch { fingerId = finger_id, phase = phase, position = pos });
    public static void mouse(int state, Vector3 pos) => Input.mouse(state, pos);
    public static void axis(float h, float v) => Input.axis(h, v);
}
