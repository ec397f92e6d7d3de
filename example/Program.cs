// The start: does the host's part of Unity. It builds the scenes (Scenes.cs), loads "Splash", runs the player
// loop on the clock until the menu is up and then at a fixed time step, reading one command a line from stdin.
// Data folder: first argument, else the VOXEL_DATA environment variable, else ./data. Remote config file:
// VOXEL_REMOTE_CONFIG.
using System;
using System.IO;
using System.Linq;
using PicaVoxel;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Main resolves the data folder, starts the game and then reads commands until input ends, a
    /// "quit" command arrives or the game itself asks to quit. Blank lines and lines starting with
    /// '#' are skipped, so a script file piped in can carry its own notes. If the loop ends without
    /// an escaping exception, SendQuit tells the game it is quitting before "quit" is printed.
    /// </summary>
    public static void Main(string[] args)
    {
        // GetFullPath makes a relative folder such as "data" absolute against the working
        // directory, so the printed folder is the one actually used.
        string data = Path.GetFullPath(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("VOXEL_DATA") ?? "data");
        Start(data);
        Console.WriteLine("data folder: " + data);
        string line;
        // QuitRequested is checked before each read, so a quit raised by the game during one
        // command stops the loop without taking another line.
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            try
            {
                // RemoveEmptyEntries lets several spaces separate arguments. Command returns false
                // only for "quit".
                if (!Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries))) break;
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("? " + e.Message);
            }
        }
        EngineHost.SendQuit();
        Console.WriteLine("quit");
    }

    /// <summary>
    /// Reset must come before Register, and the scenes must be registered before "Splash" can be
    /// loaded. The log hook copies exceptions the game's scripts log to the console, so they appear
    /// among the command output.
    /// </summary>
    public static void Start(string dataFolder)
    {
        EngineHost.Reset(dataFolder);
        Scenes.Register();
        Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) Console.WriteLine("EXCEPTION " + message + "\n" + stack); };
        SceneManager.LoadScene("Splash");
        // Firebase answers on other threads, so frames follow the clock until the menu is up: each step advances
        // by the real time since the last one, so the splash's wait is a real one.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        double last = 0;
        // The loop ends when UI.Instance exists or after 20 real seconds. UI.Instance relies on
        // Unity's object truth test, which is false for null or destroyed objects. Sleep(1) keeps
        // each step at least about a millisecond long.
        while (!UI.Instance && clock.Elapsed.TotalSeconds < 20)
        {
            System.Threading.Thread.Sleep(1);
            double now = clock.Elapsed.TotalSeconds;
            EngineHost.Step((float)(now - last));
            last = now;
        }
        // One more second at the fixed step lets the menu settle before the first command runs.
        Wait(1f);
    }

    /// <summary>
    /// Wait runs the engine in steps of FrameTime, so the game sees simulated time, not the real
    /// clock.
    /// </summary>
    public static void Wait(float seconds) => EngineHost.Run(seconds, Scenes.FrameTime);

    static bool Command(string[] a)
    {
        // F parses with the invariant culture, so "1.5" reads the same on any locale. A missing
        // argument throws IndexOutOfRangeException and a bad number throws FormatException, and
        // Main catches both.
        float F(int i) => float.Parse(a[i], System.Globalization.CultureInfo.InvariantCulture);
        switch (a[0])
        {
            case "tap": Tap(new Vector2(F(1), F(2))); break;
            // The default of 30 frames is half a simulated second at FrameTime.
            case "drag": Drag(new Vector2(F(1), F(2)), new Vector2(F(3), F(4)), a.Length > 5 ? int.Parse(a[5]) : 30); break;
            case "pinch": Pinch(new Vector2(F(1), F(2)), F(3), F(4)); break;
            case "voxel": Voxel(int.Parse(a[1]), int.Parse(a[2]), int.Parse(a[3]), a.Length > 4 ? int.Parse(a[4]) : 0); break;
            case "click": Click(a[1]); break;
            case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); break;
            case "wait": Wait(F(1)); break;
            // Focus is lost before pausing and regained after resuming, so the two events come in
            // opposite orders.
            case "pause": EngineHost.SendFocus(false); EngineHost.SendPause(true); Wait(Scenes.FrameTime); break;
            case "resume": EngineHost.SendPause(false); EngineHost.SendFocus(true); Wait(0.5f); break;
            case "look": Look(); break;
            case "quit": return false;
            default: Console.WriteLine("? tap X Y | drag X1 Y1 X2 Y2 [frames] | pinch X Y FROM TO | voxel X Y Z [frames] | click NAME | key NAME | wait SECONDS | pause | resume | look | quit"); break;
        }
        return true;
    }

    /// <summary>
    /// deltaPosition is the move since the previous frame. For a tap at equals from, so the delta
    /// is zero.
    /// </summary>
    static Touch Finger(int id, Vector2 at, Vector2 from) => new Touch { fingerId = id, position = at, deltaPosition = at - from };

    /// <summary>
    /// The finger is down for exactly one frame and is then lifted. The 0.3 s wait gives the game
    /// time to react.
    /// </summary>
    public static void Tap(Vector2 at)
    {
        EngineHost.SetTouches(Finger(0, at, at));
        EngineHost.Step(Scenes.FrameTime);
        EngineHost.SetTouches();
        Wait(0.3f);
    }

    /// <summary>
    /// Drag sends frames + 1 touch frames, with frame i at i/frames of the way. For example, (0,0)
    /// to (100,0) over 4 frames gives x = 0, 25, 50, 75, 100, with delta 0 on the first frame and
    /// 25 after. Math.Max turns frames 0 into one frame at the end point.
    /// </summary>
    public static void Drag(Vector2 from, Vector2 to, int frames)
    {
        Vector2 last = from;
        for (int i = 0; i <= frames; i++)
        {
            Vector2 at = Vector2.Lerp(from, to, (float)i / Math.Max(1, frames));
            EngineHost.SetTouches(Finger(0, at, last));
            EngineHost.Step(Scenes.FrameTime);
            last = at;
        }
        EngineHost.SetTouches();
        Wait(0.3f);
    }

    /// <summary>
    /// Pinch sends 21 frames of two fingers on a horizontal line through centre, d apart. For
    /// example, going from 100 to 200 puts the fingers at centre ±50 first and ±100 last, each
    /// moving outward 2.5 px a frame.
    /// </summary>
    public static void Pinch(Vector2 centre, float fromDistance, float toDistance)
    {
        const int frames = 20;
        float last = fromDistance;
        for (int i = 0; i <= frames; i++)
        {
            float d = Mathf.Lerp(fromDistance, toDistance, (float)i / frames);
            var half = new Vector2(d / 2, 0);
            var lastHalf = new Vector2(last / 2, 0);
            EngineHost.SetTouches(Finger(0, centre - half, centre - lastHalf), Finger(1, centre + half, centre + lastHalf));
            EngineHost.Step(Scenes.FrameTime);
            last = d;
        }
        EngineHost.SetTouches();
        Wait(0.5f);
    }

    // Taps where voxel (x, y, z) is on screen; with frames, holds a slow drag of that many frames there instead.
    public static void Voxel(int x, int y, int z, int frames)
    {
        Vector2 at = VoxelOnScreen(x, y, z);
        if (frames > 0) Drag(at, at, frames);
        else Tap(at);
    }

    /// <summary>
    /// VoxelOnScreen uses the first Volume that FindObjectOfType returns and the camera tagged
    /// MainCamera. The screen point's depth is dropped.
    /// </summary>
    public static Vector2 VoxelOnScreen(int x, int y, int z)
    {
        var volume = UnityEngine.Object.FindObjectOfType<Volume>();
        Vector3 p = Camera.main.WorldToScreenPoint(volume.GetVoxelWorldPosition(x, y, z));
        return new Vector2(p.x, p.y);
    }

    public static void Key(KeyCode key)
    {
        EngineHost.SetKey(key, true);
        EngineHost.Step(Scenes.FrameTime);
        EngineHost.SetKey(key, false);
        Wait(0.3f);
    }

    // Presses the active, interactable button or toggle of that name, or whose label shows that text (the last
    // one found when several are).
    public static void Click(string name)
    {
        // A matching button wins over a toggle. A toggle is matched by its object name only, never
        // by its label.
        var button = UnityEngine.Object.FindObjectsOfType<Button>().LastOrDefault(b => (b.name == name || Label(b) == name) && b.isActiveAndEnabled && b.IsInteractable());
        var toggle = UnityEngine.Object.FindObjectsOfType<Toggle>().LastOrDefault(t => t.name == name && t.isActiveAndEnabled && t.IsInteractable());
        if (button) button.onClick.Invoke();
        else if (toggle) toggle.isOn = !toggle.isOn;
        else { Console.WriteLine("no active button named " + name); return; }
        Wait(0.3f);
    }

    /// <summary>
    /// Label returns the text of the first active Text on the component or under it, or null if
    /// there is none.
    /// </summary>
    static string Label(Component c) => c.GetComponentsInChildren<Text>().FirstOrDefault(t => t.isActiveAndEnabled)?.text;

    public static void Look()
    {
        var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name);
        Console.WriteLine("scenes: " + string.Join(", ", scenes) + (UI.Instance ? "  screen: " + UI.Instance.CurrentOpenedScreen : ""));
        var texts = UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text));
        Console.WriteLine("texts: " + string.Join(" | ", texts.Select(t => t.name + "=" + t.text.Replace("\n", " "))));
        // A button whose name ends in "(Clone)" and has a label is listed by that label, because
        // clones of one prefab share a name. Any other button is listed by its object name.
        // Distinct drops repeated entries.
        var buttons = UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.isActiveAndEnabled && b.IsInteractable()).Select(b => Label(b) is string l && b.name.EndsWith("(Clone)") ? l : b.name)
            .Concat(UnityEngine.Object.FindObjectsOfType<Toggle>().Where(t => t.isActiveAndEnabled).Select(t => t.name + (t.isOn ? "[on]" : "[off]")));
        Console.WriteLine("buttons: " + string.Join(", ", buttons.Distinct()));
        var colors = UnityEngine.Object.FindObjectOfType<VoxelColorController>();
        // The model report prints only while a VoxelColorController exists and has its parameters
        // set, that is, while a model is open.
        if (colors && colors._VoxelParameters)
        {
            var volume = colors.ObjectVolume;
            int grey = 0, painted = 0;
            foreach (var v in volume.Frames[0].Voxels.Where(v => v.Active))
            {
                Color32 c = v.Color;
                // A voxel with equal red, green and blue is counted as grey, or unpainted; any
                // other colour counts as coloured.
                if (c.r == c.g && c.g == c.b) grey++; else painted++;
            }
            var palette = UnityEngine.Object.FindObjectsOfType<ColorButton>().Where(b => b.ButtonAssignedColor.HasValue)
                .Select(b => b.GetComponentInChildren<Text>(true).text + (b.IsColorDone ? ":done" : ""));
            Console.WriteLine($"model {volume.name}: {painted} coloured, {grey} grey; moves {ReplayManager.MoveCount}; palette [{string.Join(" ", palette)}]" +
                $"; finished {ReplayManager.Instance.ImageColored}");
            // Only layer z = 0 is printed, top row first (y from YSize − 1 down), matching the row
            // order of Scenes.ModelArt.
            for (int y = volume.YSize - 1; y >= 0; y--)
                Console.WriteLine("  " + string.Concat(Enumerable.Range(0, volume.XSize).Select(x => Cell(volume.GetVoxelAtArrayPosition(x, y, 0)))));
        }
    }

    /// <summary>
    /// Cell returns " ." for a missing or inactive voxel and " #" for grey. Otherwise it returns
    /// the letter in Scenes.Colors whose colour matches exactly; for example, (220,40,40,255)
    /// prints " r". When nothing matches, FirstOrDefault yields '\0', which prints as '?'.
    /// </summary>
    static string Cell(Voxel? v)
    {
        if (v == null || !v.Value.Active) return " .";
        Color32 c = v.Value.Color;
        if (c.r == c.g && c.g == c.b) return " #";
        char key = Scenes.Colors.FirstOrDefault(k => k.Value.Equals(c)).Key;
        return " " + (key == '\0' ? '?' : key);
    }
}
