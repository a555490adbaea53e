// The host that plays Unity's part for the built game: it loads the scenes built in code, runs the
// frame loop in real time and turns typed lines into clicks, touches and keys.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

public static partial class host
{
    /// <summary>
    /// Holds the lines typed on standard input; the reader thread adds them and Main's loop takes
    /// them, so the queue has to work across threads.
    /// </summary>
    static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
    /// <summary>
    /// Set by the reader at end of input; it is volatile so the main loop sees the change.
    /// </summary>
    static volatile bool input_done;
    /// <summary>
    /// Typed touches that have not been delivered yet, one queue per finger id; step hands out one
    /// per frame.
    /// </summary>
    static readonly Dictionary<int, Queue<Touch>> fingers = new Dictionary<int, Queue<Touch>>();
    /// <summary>
    /// The last touch of each finger that is still down, kept in phase Stationary and repeated
    /// every frame until the finger ends.
    /// </summary>
    static readonly Dictionary<int, Touch> held = new Dictionary<int, Touch>();

    public static void Main(string[] args)
    {
        // Scenes and prefabs are registered before the first scene is loaded.
        register_all();
        Engine.load_scene("manager");
        // The reader is a background thread, so a ReadLine that is still waiting does not keep the
        // process alive.
        Thread reader = new Thread(read_input);
        reader.IsBackground = true;
        reader.Start();
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        double wait_until = 0;
        while (!Engine.quit)
        {
            double now = clock.Elapsed.TotalSeconds;
            string line;
            // Several commands can run in the same frame until a wait is reached; for example, at
            // now = 2.0 the line "wait 1.5" holds later lines until 3.5 while frames keep running.
            while (!Engine.quit && now >= wait_until && lines.TryDequeue(out line))
            {
                string[] w = words(line);
                // Only a well-formed "wait N" is handled here; anything else, including a bad
                // wait, goes to apply, which reports errors.
                if (w.Length > 1 && w[0] == "wait" && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float wait))
                {
                    wait_until = now + wait;
                }
                else
                {
                    apply(line);
                }
            }
            // The loop ends when input is closed, nothing is queued and the last wait is over, or
            // when the game has asked to quit.
            if (Engine.quit || (input_done && lines.IsEmpty && now >= wait_until))
            {
                break;
            }
            // dt is the real time since the last frame, capped at 0.1: a 0.3 s stall steps the
            // game by 0.1, not 0.3.
            step((float)Math.Min(now - last, 0.1));
            last = now;
            // Paces the loop to at most 60 frames a second by sleeping for the time left until
            // last + 1/60.
            double rest = last + 1.0 / 60 - clock.Elapsed.TotalSeconds;
            if (rest > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
        }
        if (Engine.quit)
        {
            // After a quit, one more frame runs with dt 0 before the output is flushed.
            Engine.step(0f);
        }
        Console.Out.Flush();
        // Exits at once rather than waiting on the reader thread.
        Environment.Exit(0);
    }

    static void read_input()
    {
        string line;
        // ReadLine returns null at end of input, which ends the loop.
        while ((line = Console.ReadLine()) != null)
        {
            lines.Enqueue(line);
        }
        input_done = true;
    }

    static void apply(string line)
    {
        try
        {
            // Any exception from a command, such as a missing word or a number that does not
            // parse, becomes one host: line and the loop goes on.
            run_command(line);
        }
        catch (Exception e)
        {
            Console.WriteLine("host: " + line.Trim() + ": " + e.Message);
        }
    }

    static string[] words(string line)
    {
        // Splits on spaces and tabs and drops empty pieces, so extra spacing does no harm.
        return line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
    }

    static float number(string s)
    {
        // Uses the invariant culture, so "0.5" parses the same way under every locale.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    // Applies one typed command between frames; `show` returns the screen it prints. `wait` runs
    // the frames itself, 0.02 s each at real-time pace, as replies from the network take real time
    // (Main's loop handles `wait` on its own).
    public static string run_command(string line)
    {
        string[] w = words(line);
        // Blank lines and lines whose first word starts with # do nothing.
        if (w.Length == 0 || w[0].StartsWith("#"))
        {
            return null;
        }
        // rest is everything after the command word with its inner spaces kept, so "click play
        // button" clicks an object named "play button".
        string rest = w.Length > 1 ? line.Trim().Substring(w[0].Length).Trim() : "";
        switch (w[0])
        {
            case "click":
                click(rest);
                break;
            case "button":
                // The value is optional; without it, any ui_button with that fun matches.
                button(w[1], w.Length > 2 ? (int?)int.Parse(w[2], CultureInfo.InvariantCulture) : null);
                break;
            case "type":
                // The first word after the command names the object and the rest is the text:
                // "type name_label hello there" puts in "hello there".
                type(w[1], w.Length > 2 ? rest.Substring(w[1].Length).Trim() : "");
                break;
            case "key":
                // The key name is matched without regard to case.
                Engine.key_down((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
                break;
            case "touch":
                int id = int.Parse(w[1]);
                if (!fingers.ContainsKey(id))
                {
                    fingers[id] = new Queue<Touch>();
                }
                // For example, "touch 0 began 100 200" queues a Began at (100, 200) for finger 0,
                // and step delivers it on the next frame.
                fingers[id].Enqueue(new Touch { fingerId = id, phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), w[2], true), position = new Vector2(number(w[3]), number(w[4])) });
                break;
            case "mouse":
                // down, hold and up become states 0, 1 and 2.
                int state = Array.IndexOf(new[] { "down", "hold", "up" }, w[1]);
                if (state < 0)
                {
                    throw new ArgumentException("mouse down|hold|up X Y");
                }
                Engine.mouse(state, new Vector3(number(w[2]), number(w[3]), 0));
                break;
            case "axis":
                Engine.axis(number(w[1]), number(w[2]));
                break;
            case "wait":
                Stopwatch clock = Stopwatch.StartNew();
                // The 0.001 margin absorbs the rounding of repeated 0.02 sums, so "wait 0.1" runs
                // five steps. Each step then sleeps until t seconds after the start, and when it
                // is behind it does not sleep.
                for (float t = 0.02f; t <= number(w[1]) + 0.001f && !Engine.quit; t += 0.02f)
                {
                    step(0.02f);
                    Thread.Sleep(Math.Max(0, (int)(t * 1000 - clock.ElapsedMilliseconds)));
                }
                break;
            case "show":
                // The screen is both printed and returned to the caller.
                string s = screen();
                Console.Write(s);
                Console.Out.Flush();
                return s;
            case "quit":
                Engine.quit = true;
                break;
            default:
                Console.WriteLine("host: unknown command: " + line.Trim());
                break;
        }
        return null;
    }

    // One frame. A finger that touched stays on the screen (Stationary) until its `ended`, as a
    // held finger reports a touch every frame; each typed touch phase is seen for one frame.
    public static void step(float dt)
    {
        // Covers both fingers with queued touches and fingers still held; the keys are copied to a
        // list first because held changes inside the loop.
        foreach (int id in fingers.Keys.Union(held.Keys).ToList())
        {
            // For example, "touch 1 began 10 20" with nothing after it gives Began once and then
            // Stationary at (10, 20) every frame; a later "touch 1 ended 10 20" is delivered once
            // and drops finger 1 from held.
            if (fingers.TryGetValue(id, out Queue<Touch> q) && q.Count > 0)
            {
                Touch t = q.Dequeue();
                Engine.touch(id, t.phase, t.position);
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    held.Remove(id);
                }
                else
                {
                    t.phase = TouchPhase.Stationary;
                    held[id] = t;
                }
            }
            else if (held.TryGetValue(id, out Touch h))
            {
                Engine.touch(id, h.phase, h.position);
            }
        }
        // Touches are passed in before the engine frame, so that frame sees them.
        Engine.step(dt);
    }

    // ---------------------------------------------------------------- the screen

    // The scene name, then every active UILabel, TextMesh and progress bar as `name: text`.
    public static string screen()
    {
        // Progress bar values print with up to three decimals, so 0.5 shows as 0.5 and a third as
        // 0.333. An object with more than one of these parts gives one line for each.
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("scene: " + Engine.scene_name);
        foreach (GameObject g in all_objects(true))
        {
            UILabel l = g.GetComponent<UILabel>();
            TextMesh tm = g.GetComponent<TextMesh>();
            UIProgressBar pb = g.GetComponent<UIProgressBar>();
            foreach (string text in new[] { l?.text, tm?.text, pb?.value.ToString("0.###", CultureInfo.InvariantCulture) }.Where(x => x != null))
            {
                sb.AppendLine(g.name + ": " + text);
            }
        }
        return sb.ToString();
    }

    // Live scene objects in hierarchy order; only active ones when active_only.
    static List<GameObject> all_objects(bool active_only)
    {
        List<GameObject> all = new List<GameObject>();
        foreach (GameObject root in Engine.roots())
        {
            walk(root.transform, active_only, all);
        }
        return all;
    }

    static void walk(Transform t, bool active_only, List<GameObject> all)
    {
        // An inactive object stops the walk, so with active_only every object returned is active
        // in the hierarchy, not just active itself.
        if (t == null || (active_only && !t.gameObject.activeSelf))
        {
            return;
        }
        all.Add(t.gameObject);
        for (int i = 0; i < t.childCount; i++)
        {
            walk(t.GetChild(i), active_only, all);
        }
    }

    // ---------------------------------------------------------------- input

    static void click(string name)
    {
        // The first active object with that exact name, in hierarchy order, gets OnClick; having
        // no receiver is not an error.
        GameObject g = all_objects(true).FirstOrDefault(o => o.name == name);
        if (g == null)
        {
            Console.WriteLine("host: no active object " + name);
            return;
        }
        g.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }

    // Clicks the scene's ui_button with that fun (and value); a hidden one cannot be clicked; with
    // none in the scene, a transient one under the UI root does the click.
    static void button(string fun, int? value)
    {
        // The search includes hidden objects so that a hidden button can be told apart from one
        // that does not exist.
        List<ui_button> match = all_objects(false).Select(o => o.GetComponent<ui_button>())
            .Where(b => b != null && b.fun == fun && (value == null || b.values == value)).ToList();
        // Of the matches, the first one that is active in the hierarchy is clicked.
        ui_button shown = match.FirstOrDefault(b => b.gameObject.activeInHierarchy);
        if (shown != null)
        {
            shown.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            return;
        }
        if (match.Count > 0)
        {
            Console.WriteLine("host: button " + fun + " is not shown");
            return;
        }
        // When no such button exists anywhere, a temporary one with that fun and value (0 by
        // default) is made under root_for(fun), clicked and then destroyed.
        GameObject g = new GameObject("button " + fun);
        g.transform.parent = root_for(fun).transform;
        ui_button ub = g.AddComponent<ui_button>();
        ub.fun = fun;
        ub.values = value ?? 0;
        g.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        UnityEngine.Object.Destroy(g);
    }

    // The root whose own scripts answer fun, else the scene's UI root.
    static GameObject root_for(string fun)
    {
        const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        List<GameObject> roots = Engine.roots().Where(r => r.activeSelf).ToList();
        // Picks the first active root with any component that has an instance method named fun, of
        // any access; methods are matched by name only.
        GameObject answers = roots.FirstOrDefault(r => r.GetComponents<MonoBehaviour>().Any(c => c.GetType().GetMethods(any).Any(m => m.Name == fun)));
        // Otherwise it uses ui_root when that is live and active, else the last active root, else
        // a new object named ui_root.
        return answers ?? (ui_root != null && ui_root.activeInHierarchy ? ui_root : roots.LastOrDefault() ?? new GameObject("ui_root"));
    }

    // Puts text into the input and label named name, as typing into an NGUI input does.
    static void type(string name, string text)
    {
        List<GameObject> all = all_objects(false).Where(o => o.name == name).ToList();
        // An active object is preferred; otherwise a hidden one with that name is used.
        GameObject g = all.FirstOrDefault(o => o.activeInHierarchy) ?? all.FirstOrDefault();
        if (g == null)
        {
            Console.WriteLine("host: no object " + name);
            return;
        }
        UIInput input = g.GetComponent<UIInput>();
        UILabel l = g.GetComponent<UILabel>();
        if (input != null)
        {
            // Both parts are set when the object has both.
            input.value = text;
        }
        if (l != null)
        {
            l.text = text;
        }
    }
}
