using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Characters.Common;
using Commons.Tools;
using TMPro;
using UI.Components;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The Unity player's part: registers the scenes and prefabs, loads HomeScene and runs frames in real time until
/// Application.Quit or the end of standard input, running one command a line between frames.
/// </summary>
public static class Program
{
    private const float FrameTime = 1f / 60f;

    public static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        var prefs = Environment.GetEnvironmentVariable("PLAYER_PREFS_DIR");
        if (string.IsNullOrEmpty(prefs))
        {
            prefs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LaneDefence");
        }
        Directory.CreateDirectory(prefs);
        EngineHost.PersistentDataPath = prefs;
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene("HomeScene");

        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        // Frames first, commands after: the first frame loads HomeScene, the next starts its objects.
        var clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (!EngineHost.QuitRequested)
        {
            // Like Unity's maximum delta time, a long pause counts as a third of a second.
            var frameStart = clock.Elapsed.TotalSeconds;
            EngineHost.Step((float)Math.Min(frameStart - last, 1.0 / 3));
            last = frameStart;
            if (frameStart >= waitUntil && Time.frameCount > 1)
            {
                if (commands.TryTake(out var command)) waitUntil = Run(command, clock.Elapsed.TotalSeconds);
                else if (commands.IsCompleted) break;
            }
            var rest = FrameTime - (clock.Elapsed.TotalSeconds - frameStart);
            if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
        }
    }

    /// <summary>Runs one command; returns the time until which frames run before the next one.</summary>
    private static double Run(string line, double now)
    {
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts[0].StartsWith("#")) return now;
        var rest = parts.Length > 1 ? parts[1].Trim() : "";
        var numbers = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(n => float.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : float.NaN).ToArray();
        bool Numbers(int count) => numbers.Length == count && !numbers.Any(float.IsNaN);
        try
        {
            switch (parts[0])
            {
                case "click":
                    var target = Find(rest);
                    if (target == null) Console.WriteLine($"unknown object {rest}");
                    else EngineHost.Click(target);
                    break;
                case "tap" when Numbers(2):
                    EngineHost.ClickAt(new Vector2(numbers[0], numbers[1]));
                    break;
                case "drag" when Numbers(4):
                    EngineHost.Drag(new Vector2(numbers[0], numbers[1]), new Vector2(numbers[2], numbers[3]));
                    break;
                case "drag" when numbers.Length >= 3 && !numbers[^2..].Any(float.IsNaN):
                    var name = string.Join(' ', rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)[..^2]);
                    var from = Find(name);
                    if (from == null) Console.WriteLine($"unknown object {name}");
                    else EngineHost.Drag(ToWorld(EngineHost.ScreenPointOf(from)), new Vector2(numbers[^2], numbers[^1]));
                    break;
                case "scroll" when Numbers(1):
                    EngineHost.Scroll(numbers[0]);
                    break;
                case "wait" when Numbers(1):
                    return now + numbers[0];
                case "look":
                    Look();
                    break;
                case "quit":
                    Application.Quit();
                    break;
                case "tap":
                case "drag":
                case "scroll":
                case "wait":
                    Console.WriteLine($"bad arguments: {line}");
                    break;
                default:
                    Console.WriteLine($"unknown command {parts[0]}");
                    break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"error in '{line}': {e}");
        }
        return now;
    }

    /// <summary>The first active object whose name (and, for a path A/B, whose parents' names) match; a shown one first.</summary>
    private static GameObject Find(string path)
    {
        var names = path.Split('/');
        var matches = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t =>
        {
            var i = names.Length - 1;
            for (var node = t; i >= 0 && node != null && node.name == names[i]; node = node.parent) i--;
            return i < 0 && path.Length > 0;
        }).ToList();
        return (matches.FirstOrDefault(Shown) ?? matches.FirstOrDefault())?.gameObject;
    }

    /// <summary>Prints the active scene's name, the visible texts and the buttons that take clicks.</summary>
    private static void Look()
    {
        Console.WriteLine($"scene {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}");
        foreach (var text in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
        {
            if (text.isActiveAndEnabled && text.alpha > 0f && !string.IsNullOrWhiteSpace(text.text) && Shown(text.transform))
            {
                Console.WriteLine($"text {text.text.Replace('\n', ' ')}");
            }
        }
        foreach (var button in UnityEngine.Object.FindObjectsOfType<Button>())
        {
            if (Clickable(button) && (button.targetGraphic == null || button.targetGraphic.color.a > 0f))
            {
                Console.WriteLine($"button {button.name}");
            }
        }
        LookToggles();
        LookSliders();
        LookItems();
        LookCamera();
        LookCharacters();
        LookSounds();
        Console.Out.Flush();
    }

    /// <summary>Whether a control is shown and takes clicks.</summary>
    private static bool Clickable(Behaviour control) =>
        control.isActiveAndEnabled && Shown(control.transform) && Groups(control.transform, false)
        && (control is not Selectable selectable || selectable.interactable);

    private static void LookToggles()
    {
        var toggles = UnityEngine.Object.FindObjectsOfType<Toggle>().Select(t => (t as Behaviour, t.isOn))
            .Concat(UnityEngine.Object.FindObjectsOfType<ToggleSwitch>().Select(t => (t as Behaviour, t.isOn)));
        foreach (var (toggle, on) in toggles.Where(t => Clickable(t.Item1)))
            Console.WriteLine($"toggle {toggle.name} {(on ? "on" : "off")}");
    }

    /// <summary>Each slider's value and the world points of its two ends (sliders are on screen canvases).</summary>
    private static void LookSliders()
    {
        foreach (var slider in UnityEngine.Object.FindObjectsOfType<Slider>().Where(Clickable))
        {
            var rt = (RectTransform)slider.transform;
            Vector2 End(float x) => ToWorld(rt.TransformPoint(new Vector2(x, rt.rect.center.y)));
            Vector2 a = End(rt.rect.xMin), b = End(rt.rect.xMax);
            Console.WriteLine(FormattableString.Invariant(
                $"slider {slider.name} {slider.value:0.##} from {a.x:0.##} {a.y:0.##} to {b.x:0.##} {b.y:0.##}"));
        }
    }

    /// <summary>The other shown UI objects that take a pointer click (the inventory's items).</summary>
    private static void LookItems()
    {
        foreach (var item in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(b => b is IPointerClickHandler
                     && b.GetComponent<Selectable>() == null && b.GetComponent<ToggleSwitch>() == null && b.transform is RectTransform && Clickable(b)))
            Console.WriteLine($"item {item.name}");
    }

    private static void LookCamera()
    {
        var cam = Camera.main;
        if (cam == null) return;
        var p = cam.transform.position;
        Console.WriteLine(FormattableString.Invariant($"camera {p.x:0.##} {p.y:0.##} size {cam.orthographicSize:0.##}"));
    }

    /// <summary>The characters on the field: card name, position, health as the detail popup counts it, animation state.</summary>
    private static void LookCharacters()
    {
        var pool = PoolManager.Instance;
        if (pool == null) return;
        foreach (var c in pool.ActiveAllies.Cast<Character>().Concat(pool.ActiveEnemies))
        {
            var p = c.transform.position;
            float max = c.stats.MaxHealth, health = max - c.stats.LostHealth;
            Console.WriteLine(FormattableString.Invariant(
                $"{(c is Ally ? "ally" : "enemy")} {c.charName} at {p.x:0.##} {p.y:0.##} health {(int)health}/{(int)max} {c.animator.AnimState.ToString().ToLowerInvariant()}"));
        }
    }

    private static void LookSounds()
    {
        foreach (var source in UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying))
            Console.WriteLine(FormattableString.Invariant($"sound {source.clip.name} volume {source.volume:0.##}"));
    }

    /// <summary>A screen point as a world point through Camera.main.</summary>
    private static Vector2 ToWorld(Vector3 screen) => Camera.main != null ? Camera.main.ScreenToWorldPoint(screen) : screen;

    /// <summary>Whether an object can be seen: not scaled to nothing, under CanvasGroups that show.</summary>
    private static bool Shown(Transform node)
    {
        return node.lossyScale.x != 0f && node.lossyScale.y != 0f && Groups(node, true);
    }

    /// <summary>Whether the CanvasGroups above show (alpha above zero) or let through clicks (interactable).</summary>
    private static bool Groups(Transform node, bool visible)
    {
        for (; node != null; node = node.parent)
        {
            var group = node.GetComponent<CanvasGroup>();
            if (group == null || !group.enabled) continue;
            if (visible ? group.alpha <= 0f : !group.interactable) return false;
            if (group.ignoreParentGroups) return true;
        }
        return true;
    }
}
