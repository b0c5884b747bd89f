using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Characters.Common;
using Commons.Sounds;
using Core.UI;
using Items.Cards;
using TMPro;
using UI;
using UI.Popups;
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

    /// <summary>
    /// From a fresh game scene, waits out the opening pan, starts combat and waits for the pan back: Random is seeded
    /// after the first wait, before the second; the seed picks the buff card combat starts with (2: BuffCard_AllyAttack,
    /// 3: BuffCard_EnemySlow).
    /// </summary>
    public static void StartCombat(int seed = 1, float wait = 0f, float seeded = 2f, float after = 2.5f)
    {
        EnterGame();
        Step(wait);
        UnityEngine.Random.InitState(seed);
        Step(seeded);
        Click("StartButton");
        Step(after);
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

    /// <summary>Steps until the condition holds, failing after the given seconds; frame by frame unless told.</summary>
    public static void Until(Func<bool> condition, float seconds, float step = 1 / 60f)
    {
        for (var t = 0f; t < seconds && !condition(); t += step) Step(step);
        Assert.True(condition(), "timed out");
    }

    public static string Text(string path) => Find<TMP_Text>(path).text;

    public static bool Shows(string name) => Find<DynamicUI>(name).isShowing;

    public static Card HandCard(string id) => CardHandPopup.Instance.SelectedCard.First(c => c.cardId == id);

    /// <summary>Selects the hand card, clicks the cell's world point, then lets the ally walk there for the given seconds.</summary>
    public static Ally Place(string id, int row, int col, float walk = 0f)
    {
        EngineHost.Click(HandCard(id).gameObject);
        var cell = CellManager.GetCell(row, col);
        EngineHost.ClickAt(cell.transform.position);
        Step(walk);
        return cell.allyOwner;
    }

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
