// Does Unity's part for one device: the settings, the frame loop and the typed commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Stubs;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Host
{
    public const float FrameTime = 1f / 30f;

    public World World { get; }
    /// <summary>The settings the scenes read (base-url, dictionary-url, ...), after defaults.</summary>
    public Dictionary<string, string> Options { get; } = new Dictionary<string, string>()
    {
        { "prefs", "player.prefs" },
        { "base-url", "http://127.0.0.1:5080/" },
        { "dictionary-url", "http://127.0.0.1:5080/find-word" },
        { "relay", "127.0.0.1:5055" },
        { "scene", "splashScreen" },
    };
    /// <summary>True once `quit` ran or the game called Application.Quit.</summary>
    public bool Done { get { World.Enter(); return quit || World.QuitRequested; } }

    bool quit, realTime;
    readonly Stopwatch clock = Stopwatch.StartNew();
    double lastFrame;

    /// <summary>
    /// Real time (the console program): frames follow the wall clock and `wait` sleeps.
    /// Stepped (default, tests): every frame is 1/30 s and I/O settles before each frame.
    /// </summary>
    public bool RealTime
    {
        get { return realTime; }
        set { World.Enter(); realTime = value; World.SettleIO = !value; lastFrame = clock.Elapsed.TotalSeconds; }
    }

    static readonly string[] known = { "prefs", "base-url", "dictionary-url", "relay", "account-id", "account-name", "account-picture", "scene" };

    public Host(string[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            string key = args[i].StartsWith("--") ? args[i].Substring(2) : null;
            if (key == null || i + 1 >= args.Length)
            {
                throw new ArgumentException("expected --option value, got " + args[i]);
            }
            if (!known.Contains(key))
            {
                throw new ArgumentException("unknown option --" + key);
            }
            Options[key] = args[++i];
        }
        World = new World(Options["prefs"]);
        World.Enter();
        World.SettleIO = true;
        World.Settings["relay"] = Options["relay"];
        foreach (string key in new[] { "id", "name", "picture" })
        {
            if (Options.ContainsKey("account-" + key))
            {
                World.Settings["account." + key] = Options["account-" + key];
            }
        }
        Scenes.Register(World, Options["base-url"], Options["dictionary-url"]);
        World.LoadScene(Options["scene"]);
        World.Step(0);
    }

    /// <summary>Steps one frame of dt seconds.</summary>
    public void Frame(float dt)
    {
        World.Enter();
        World.Step(dt);
        lastFrame = clock.Elapsed.TotalSeconds;
    }

    /// <summary>
    /// One frame of the loop: stepped, 1/30 s; in real time, waits for the frame's turn and
    /// steps by the time that really passed.
    /// </summary>
    public void Tick()
    {
        World.Enter();
        if (!realTime)
        {
            Frame(FrameTime);
            return;
        }
        double wait = lastFrame + FrameTime - clock.Elapsed.TotalSeconds;
        if (wait > 0)
        {
            Thread.Sleep(TimeSpan.FromSeconds(wait));
        }
        double now = clock.Elapsed.TotalSeconds;
        World.Step((float)(now - lastFrame));
        lastFrame = now;
    }

    /// <summary>Runs one command line and returns its answer (at least one line).</summary>
    public string Run(string line)
    {
        World.Enter();
        string[] words = (line ?? "").Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return "error: empty command";
        }
        try
        {
            switch (words[0])
            {
                case "show": return Show();
                case "click": return words.Length == 2 ? Click(words[1]) : "error: usage: click PATH";
                case "drag":
                    float dx, dy;
                    if (words.Length != 4 || !Number(words[2], out dx) || !Number(words[3], out dy))
                    {
                        return "error: usage: drag PATH DX DY";
                    }
                    return Drag(words[1], dx, dy);
                case "key":
                    KeyCode key;
                    if (words.Length != 2 || !Enum.TryParse(words[1], true, out key) || !Enum.IsDefined(typeof(KeyCode), key))
                    {
                        return "error: usage: key escape";
                    }
                    World.PressKey(key);
                    return "ok";
                case "link":
                    if (words.Length != 2)
                    {
                        return "error: usage: link URL";
                    }
                    Firebase.DynamicLinks.DynamicLinks.Open(words[1]);
                    return "ok";
                case "wait":
                    float seconds;
                    if (words.Length != 2 || !Number(words[1], out seconds) || seconds < 0)
                    {
                        return "error: usage: wait SECONDS";
                    }
                    Wait(seconds);
                    return "ok";
                case "quit":
                    quit = true;
                    World.End();
                    return "bye";
                default:
                    return "error: unknown command " + words[0];
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return "error: " + e.GetType().Name + ": " + e.Message;
        }
    }

    static bool Number(string s, out float value)
    {
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    void Wait(float seconds)
    {
        if (!realTime)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < frames && !World.QuitRequested; i++)
            {
                Tick();
            }
            return;
        }
        double end = clock.Elapsed.TotalSeconds + seconds;
        while (clock.Elapsed.TotalSeconds < end && !World.QuitRequested)
        {
            Tick();
        }
    }

    string Show()
    {
        var sb = new StringBuilder("scene " + World.SceneName);
        foreach (GameObject root in World.Roots.ToList())
        {
            if (root != null && root.activeSelf)
            {
                ShowObject(sb, root.transform, 0);
            }
        }
        return sb.ToString();
    }

    static void ShowObject(StringBuilder sb, Transform t, int depth)
    {
        sb.Append('\n').Append(' ', depth * 2).Append(t.gameObject.name);
        var text = t.GetComponent<UnityEngine.UI.Text>();
        if (text != null)
        {
            sb.Append(" \"").Append((text.text ?? "").Replace("\n", "\\n")).Append('"');
        }
        var image = t.GetComponent<UnityEngine.UI.Image>();
        if (image != null && image.sprite != null)
        {
            sb.Append(string.IsNullOrEmpty(image.sprite.name) ? " [sprite]" : " [sprite " + image.sprite.name + "]");
        }
        var button = t.GetComponent<UnityEngine.UI.Button>();
        if (button != null)
        {
            sb.Append(button.interactable ? " (button on)" : " (button off)");
        }
        foreach (Transform child in t)
        {
            if (child.gameObject.activeSelf)
            {
                ShowObject(sb, child, depth + 1);
            }
        }
    }

    /// <summary>PATH: a root object's name, then a Transform.Find path; active in hierarchy.</summary>
    GameObject Find(string path)
    {
        int slash = path.IndexOf('/');
        string rootName = slash < 0 ? path : path.Substring(0, slash);
        foreach (GameObject root in World.Roots.ToList())
        {
            if (root == null || root.name != rootName || !root.activeSelf)
            {
                continue;
            }
            Transform t = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
            if (t != null && t.gameObject.activeInHierarchy)
            {
                return t.gameObject;
            }
        }
        return null;
    }

    static Vector3 ScreenPoint(GameObject go)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
        return new Vector3(p.x, p.y, 0);
    }

    string Click(string path)
    {
        GameObject go = Find(path);
        if (go == null)
        {
            return "error: no active object " + path;
        }
        var button = go.GetComponent<UnityEngine.UI.Button>();
        var pointer = go.GetComponent<PointerEvents>();
        if (button != null && button.interactable)
        {
            World.MousePosition = ScreenPoint(go);
            button.onClick.Invoke();
            return "ok";
        }
        if (pointer != null)
        {
            World.MousePosition = ScreenPoint(go);
            pointer.down.Invoke();
            pointer.up.Invoke();
            return "ok";
        }
        return button != null ? "error: " + path + " is not interactable" : "error: " + path + " takes no taps";
    }

    string Drag(string path, float dx, float dy)
    {
        GameObject go = Find(path);
        if (go == null)
        {
            return "error: no active object " + path;
        }
        var pointer = go.GetComponent<PointerEvents>();
        if (pointer == null)
        {
            return "error: " + path + " takes no drags";
        }
        const int steps = 10;
        Vector3 start = ScreenPoint(go);
        World.MousePosition = start;
        pointer.down.Invoke();
        pointer.beginDrag.Invoke();
        for (int i = 1; i <= steps; i++)
        {
            World.MousePosition = new Vector3(start.x + dx * i / steps, start.y + dy * i / steps, 0);
            pointer.drag.Invoke();
            Tick();
        }
        pointer.up.Invoke();
        pointer.endDrag.Invoke();
        return "ok";
    }
}
