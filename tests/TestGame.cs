using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Commons.Sounds;
using UnityEngine;
using Xunit;
using UnitySceneManager = UnityEngine.SceneManagement.SceneManager;

/// <summary>
/// Drives the game as the Player does: a fresh engine, PlayerPrefs folder and game statics per test, the Player's
/// scenes, frames of a fixed length, and finding and clicking active objects.
/// </summary>
public static class TestGame
{
    private const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>Starts the game afresh at a scene; statementShowed skips the first-launch notice.</summary>
    public static void Start(string scene = "HomeScene", bool statementShowed = true)
    {
        EngineHost.Reset();
        EngineHost.PersistentDataPath = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "jige-tests", Guid.NewGuid().ToString("N"))).FullName;
        ResetStatics();
        if (statementShowed) PlayerPrefs.SetInt("StatementShowed", 1);
        Scenes.Register();
        Load(scene);
    }

    /// <summary>Loads a scene and runs the frames that wake and start its objects.</summary>
    public static void Load(string scene)
    {
        UnitySceneManager.LoadScene(scene);
        Step(2 / 60f);
    }

    /// <summary>From a fresh home screen, presses start and waits for GameScene (zoom, fade, load).</summary>
    public static void EnterGame()
    {
        Start();
        Step(1f);
        Click("StartButton");
        Step(3f);
        Assert.Equal("GameScene", SceneName);
    }

    /// <summary>From a fresh game scene, waits for the opening pan, starts combat and waits for the pan back.</summary>
    public static void StartCombat()
    {
        EnterGame();
        UnityEngine.Random.InitState(1);
        Step(2f);
        Click("StartButton");
        Step(2.5f);
        Assert.True(Manager.GameManager.IsStartGame);
    }

    /// <summary>Quits and starts the game again at a scene on the same PlayerPrefs, as a later launch would.</summary>
    public static void Relaunch(string scene = "HomeScene")
    {
        EngineHost.Reset();
        ResetStatics();
        Scenes.Register();
        Load(scene);
    }

    public static void Step(float seconds) => EngineHost.Run(seconds);

    public static string SceneName => UnitySceneManager.GetActiveScene().name;

    /// <summary>The first active object with that name, or path of names (Parent/Child).</summary>
    public static GameObject Find(string path)
    {
        var names = path.Split('/');
        return UnityEngine.Object.FindObjectsOfType<Transform>().FirstOrDefault(t =>
        {
            var node = t;
            for (var i = names.Length - 1; i >= 0; i--, node = node.parent)
            {
                if (node == null || node.name != names[i]) return false;
            }
            return true;
        })?.gameObject;
    }

    public static T Find<T>(string path) where T : Component => Find(path)?.GetComponent<T>();

    public static void Click(string path)
    {
        var go = Find(path);
        Assert.True(go != null, $"no active {path}");
        EngineHost.Click(go);
    }

    /// <summary>The active sound playing the named clip, or null.</summary>
    public static Sound Playing(SoundName name) =>
        SoundManager.Instance.soundPool.activeSounds.LastOrDefault(s => s.source.isPlaying && s.clip.name.EndsWith(name.ToString()));

    public static void NoErrors() => Assert.True(EngineHost.Exceptions.Count == 0, string.Join("\n", EngineHost.Exceptions));

    /// <summary>The game's statics that outlive scene loads (Unity's domain reload would clear them between runs).</summary>
    private static void ResetStatics()
    {
        Field("Manager.Scenes.HomeScene", "_isFirstLoad").SetValue(null, true);
        Manager.GameManager.IsStartGame = Manager.GameManager.IsPaused = Manager.GameManager.IsRemovingCharacter = false;
        SoundManager.SceneVolume = 1f;
        // The saved settings' statics back to their defaults, and the frame rate unset.
        typeof(Manager.SceneManager).TypeInitializer.Invoke(null, null);
        Application.targetFrameRate = -1;
        foreach (var name in new[] { "SFXClipCounter", "SFXSoundGroupCounter", "EnvActiveClips" }) Clear("Commons.Sounds.SoundManager", name);
        Clear("Commons.CustomComponent.AssetChangeText", "AvailableInstances");
        foreach (var e in typeof(Commons.Tools.GlobalEvents).GetFields(Static).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
        {
            e.SetValue(null, null);
        }
    }

    private static FieldInfo Field(string type, string name) => typeof(SoundManager).Assembly.GetType(type).GetField(name, Static);

    private static void Clear(string type, string name)
    {
        var collection = Field(type, name).GetValue(null);
        collection.GetType().GetMethod("Clear").Invoke(collection, null);
    }
}
