// The start: builds the scene (SceneBuilder.Build), loads it and plays it frame by frame from text commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// What the engine's player does: loads the scene, runs frames at 60 a second and feeds the pointer and keys.
/// Tests: Host.Start(prefsPath) for a fresh scene, Host.Run("commands") (returns what the commands printed),
/// Host.Game, Host.Find(name), Host.Click(name), Host.Screen().
/// </summary>
public static class Host
{
    static Vector3 pointer = new Vector3(540, 960);

    /// <summary>The built scene's Game.</summary>
    public static Game Game => Game.active;

    /// <summary>True once a quit command ran or the game called Application.Quit.</summary>
    public static bool Quit { get; private set; }

    public static void Main(string[] args)
    {
        if (args.Contains("--fresh") && File.Exists(PlayerPrefs.path)) File.Delete(PlayerPrefs.path);
        Start();
        var files = args.Where(a => a != "--fresh").ToList();
        var lines = files.Count > 0 ? files.SelectMany(File.ReadLines) : ReadStdin();
        foreach (var line in lines)
        {
            Execute(line);
            if (Quit) break;
        }
    }

    static IEnumerable<string> ReadStdin()
    {
        for (string line; (line = Console.ReadLine()) != null;) yield return line;
    }

    /// <summary>Loads a fresh scene (progress from the prefs file at prefsPath, if given) and runs its first frame.</summary>
    public static void Start(string prefsPath = null, int seed = 1)
    {
        if (prefsPath != null) PlayerPrefs.path = prefsPath;
        UnityEngine.Random.InitState(seed);
        DG.Tweening.DOTween.KillAll();
        Time.timeScale = 1;
        Application.quitRequested = Quit = false;
        pointer = new Vector3(540, 960);
        Input.SetMouse(pointer, false);
        Engine.LoadScene(SceneBuilder.Build);
        Engine.Step();
    }

    /// <summary>Runs commands, one a line; returns what they printed (Debug output goes to the console only).</summary>
    public static string Run(string commands)
    {
        var sb = new StringBuilder();
        foreach (var line in commands.Split('\n'))
        {
            sb.Append(Execute(line));
            if (Quit) break;
        }
        return sb.ToString();
    }

    /// <summary>One command: press, drag, release, tap, key, click, wait, screen, quit (# starts a comment).</summary>
    public static string Execute(string line)
    {
        string output;
        try
        {
            output = Command(line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
        {
            output = "bad command: " + line.Trim() + "\n";
        }
        if (Application.quitRequested && !Quit)
        {
            Quit = true;
            output += "Application.Quit\n";
        }
        Console.Out.Write(output);
        return output;
    }

    static string Command(string[] a)
    {
        string output = "";
        if (a.Length == 0) return output;
        float F(int i, float d = 0) => a.Length > i ? float.Parse(a[i], CultureInfo.InvariantCulture) : d;
        switch (a[0])
        {
            case "press":
                Pointer(new Vector3(F(1), F(2)), true);
                break;
            case "release":
                Pointer(pointer, false);
                break;
            case "tap":
                Pointer(new Vector3(F(1), F(2)), true);
                Pointer(pointer, false);
                break;
            case "drag":
                var from = pointer;
                int n = Math.Max(1, Mathf.RoundToInt(F(3, 0.1f) * 60));
                for (int i = 1; i <= n && !Quit; i++) Pointer(Vector3.Lerp(from, new Vector3(F(1), F(2)), (float)i / n), true);
                break;
            case "key":
                Input.PressKey(Enum.Parse<KeyCode>(a[1], true));
                Step(1);
                break;
            case "click":
                if (!Click(a[1], (int)F(2, 1))) output = "no active " + a[1] + "\n";
                Step(1);
                break;
            case "wait":
                Step(Mathf.RoundToInt(F(1, 1) * 60));
                break;
            case "screen":
                output = Screen();
                break;
            case "quit":
                Quit = true;
                break;
            default:
                throw new FormatException();
        }
        return output;
    }

    static void Pointer(Vector3 position, bool down)
    {
        pointer = position;
        Input.SetMouse(position, down);
        Step(1);
    }

    /// <summary>Runs frames (stops early once the game quits).</summary>
    public static void Step(int frames)
    {
        for (int i = 0; i < frames && !Application.quitRequested; i++) Engine.Step();
    }

    static IEnumerable<GameObject> All(Transform t)
    {
        yield return t.gameObject;
        for (int i = 0; i < t.childCount; i++)
            foreach (var g in All(t.GetChild(i))) yield return g;
    }

    static IEnumerable<GameObject> Everything => Engine.roots.ToList().SelectMany(r => All(r.transform));

    static string Plain(string name) => name.Replace("(Clone)", "");

    /// <summary>The n-th (from 1) active object of that name ("X(Clone)" answers to X), or null.</summary>
    public static GameObject Find(string name, int n = 1) =>
        Everything.Where(g => g.activeInHierarchy && (g.name == name || Plain(g.name) == name)).Skip(n - 1).FirstOrDefault();

    /// <summary>Clicks as the event system would: pointer-down triggers, then the button, toggle or purchase button.</summary>
    public static bool Click(string name, int n = 1)
    {
        var go = Find(name, n);
        return go != null && PointerInput.Click(go);
    }

    /// <summary>
    /// The active UI under the Hud, one a line (text, button with "(off)" when not interactable, toggle, slider,
    /// fill), then per root object the names of its visible renderers.
    /// </summary>
    public static string Screen()
    {
        var sb = new StringBuilder();
        string N(float v) => v.ToString("0.00", CultureInfo.InvariantCulture);
        if (SceneBuilder.Hud != null)
        {
            foreach (var g in All(SceneBuilder.Hud.transform).Where(g => g.activeInHierarchy))
            {
                string name = Plain(g.name);
                if (g.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI t && t.enabled && t.text != "")
                    sb.Append("text ").Append(name).Append(": ").AppendLine(t.text);
                if (g.GetComponent<Button>() is Button b && b.enabled)
                    sb.Append("button ").Append(name).AppendLine(b.interactable ? "" : " (off)");
                if (g.GetComponent<Toggle>() is Toggle o && o.enabled)
                    sb.Append("toggle ").Append(name).Append(o.isOn ? ": on" : ": off").AppendLine(o.interactable ? "" : " (off)");
                if (g.GetComponent<Slider>() is Slider s && s.enabled)
                    sb.Append("slider ").Append(name).Append(": ").AppendLine(N(s.value));
                var i = g.GetComponent<Image>();
                if (i != null && i.enabled && SceneBuilder.Fills.Contains(name))
                    sb.Append("fill ").Append(name).Append(": ").AppendLine(N(i.fillAmount));
                else if (i != null && i.enabled && g.GetComponent<Selectable>() == null)
                    sb.Append("image ").Append(name).Append(": ").AppendLine(i.sprite != null ? i.sprite.name : "");
            }
        }
        foreach (var root in Engine.roots.ToList().Where(r => r.activeInHierarchy))
        {
            var names = All(root.transform).Where(g => g.activeInHierarchy && g.GetComponents<Renderer>().Any(Visible))
                .Select(g => Plain(g.name)).ToList();
            if (names.Count > 0)
                sb.Append("world ").Append(Plain(root.name)).Append(": ").AppendLine(string.Join(", ",
                    names.GroupBy(x => x).Select(x => x.Count() > 1 ? x.Key + " x" + x.Count() : x.Key)));
        }
        return sb.ToString();
    }

    static bool Visible(Renderer r)
    {
        if (!r.enabled || (r is ParticleSystemRenderer && !r.GetComponent<ParticleSystem>().IsAlive(false))) return false;
        // In front of the main camera and within its view (the bounds' centre, widened by their extents).
        var cam = Camera.main;
        if (cam == null) return true;
        var b = r.bounds;
        var l = Quaternion.Inverse(cam.transform.rotation) * (b.center - cam.transform.position);
        float t = Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad / 2) * l.z, e = b.extents.magnitude;
        return l.z + e > 0.3f && Mathf.Abs(l.x) <= t * cam.aspect + e && Mathf.Abs(l.y) <= t + e;
    }
}
