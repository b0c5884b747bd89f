/*
 * Each test enters GameScene through TestGame and works its popups, sliders, toggles, map drag and
 * wheel as a player would. It then checks what they change: time scale, frame rate, mixer levels,
 * the canvas reference resolution, PlayerPrefs and the camera. Relaunch keeps the PlayerPrefs
 * folder, so saved settings are checked on a later launch. PlaceBaker puts one ally on the board
 * for the tests that send it home or listen to its steps.
 */
using System.Linq;
using Characters.Common;
using Commons.Sounds;
using Items.Cards;
using Manager;
using UI;
using UI.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestGame;

/// <summary>
/// J15-J20: settings, card guide, map pan and zoom, sending a character home, side panels and the game-scene sound
/// rules, through the game scene's own buttons and input.
/// </summary>
public class SettingsTests
{
    private static Camera Camera => GameManager.Instance.mainCamera;

    /// <summary>
    /// Reads a mixer parameter by name, or NaN when the mixer has none, so a wrong name fails the
    /// comparison instead of throwing.
    /// </summary>
    private static float Mixer(string name) => SoundManager.Instance.AudioMixer.GetFloat(name, out var v) ? v : float.NaN;

    /// <summary>
    /// Unlike Playing, this also returns a sound that has stopped: the latest one whose clip name
    /// ends with the given text.
    /// </summary>
    private static Sound Active(string clip) => SoundManager.Instance.soundPool.activeSounds.LastOrDefault(s => s.clip.name.EndsWith(clip));

    /// <summary>Places the baker from the hand on row 2, column 3 and lets him walk there.</summary>
    private static Ally PlaceBaker()
    {
        Click("CardHandPopup/Content/Card_面包师");
        Click("Row (2)/Cell (3)");
        Step(6f);
        return Find<Cell>("Row (2)/Cell (3)").allyOwner;
    }

    [Fact]
    public void J15_Settings_PauseTakeEffectAreSavedAndLoadedOnTheNextStart()
    {
        EnterGame();
        Step(2f);
        Click("SettingButton");
        Step(0.5f);
        Assert.True(GameManager.IsPaused);
        // Opening settings pauses the game by setting the time scale to 0, yet the popup still
        // finishes fading in within these steps.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(1f, Find<CanvasGroup>("SettingPopup").alpha);

        Click("Toggle_FPS_low");
        Find<Slider>("UIScaleSlider").value = 1.26f;
        Find<Slider>("MusicVolumeSlider").value = 0.5f;
        Click("HealthBarToggle");
        Click("DamageNumberToggle");
        Assert.Equal(30, Application.targetFrameRate);
        // The slider's 1.26 is shown as 1.25, and 1536 x 864 is 1920 x 1080 divided by that 1.25.
        Assert.Equal("1.25 倍", Text("UIScaleText"));
        Assert.Equal(new Vector2(1536f, 864f), Find<CanvasScaler>("UICanvas").referenceResolution);
        // -6.02 dB is 20·log10(0.5), the decibel level for half volume.
        Assert.Equal(-6.02f, Mixer("MusicVolume"), 2);
        Assert.False(SceneManager.HealthBarVisible || SceneManager.DamageNumberVisible);

        Click("SettingCloseButton");
        Step(0.5f);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0f, Find<CanvasGroup>("SettingPopup").alpha);

        // Relaunch resets the engine and statics but keeps PlayerPrefs, so the frame rate and
        // mixer level are restored before any game scene loads; the canvas and controls are
        // checked once GameScene is loaded.
        Relaunch();
        Assert.Equal(30, Application.targetFrameRate);
        Assert.Equal(-6.02f, Mixer("MusicVolume"), 2);
        Load("GameScene");
        Assert.Equal(new Vector2(1536f, 864f), Find<CanvasScaler>("UICanvas").referenceResolution);
        Assert.True(Find<Toggle>("Toggle_FPS_low").isOn);
        Assert.Equal("1.25 倍", Text("UIScaleText"));
        Assert.False(Find<ToggleSwitch>("HealthBarToggle").isOn || Find<ToggleSwitch>("DamageNumberToggle").isOn);
        Assert.Equal(0.5f, Find<Slider>("MusicVolumeSlider").value);
        NoErrors();
    }

    [Fact]
    public void J15_Settings_RestartReloadsTheGameAndHomeGoesHome()
    {
        EnterGame();
        Step(2f);
        var hud = Find("HUD");
        Click("SettingButton");
        Step(0.5f);
        Click("RestartButton");
        Step(1.5f);
        // A destroyed Unity object compares equal to null through the engine's == operator but is
        // not a null reference, so Assert.Null would fail; the old HUD being gone shows the scene
        // was reloaded.
        Assert.True(hud == null);
        Assert.Equal("GameScene", SceneName);
        Assert.False(GameManager.IsPaused);
        Assert.Equal(1f, Time.timeScale);

        Step(2f);
        Click("SettingButton");
        Step(0.5f);
        Click("HomeButton");
        Step(1.5f);
        Assert.Equal("HomeScene", SceneName);
        Assert.Equal(1f, Time.timeScale);
        NoErrors();
    }

    [Fact]
    public void SettingRules_FpsLevelsUiScaleStepsAndVolumeFloor()
    {
        EnterGame();
        Step(2f);
        Click("SettingButton");
        Step(0.5f);
        // Each tuple is a toggle, the level saved under FPSLevel and the frame rate it sets.
        foreach (var (name, level, rate) in new[] { ("Toggle_FPS_max", 2, 144), ("Toggle_FPS_low", 0, 30), ("Toggle_FPS_high", 1, 60) })
        {
            Click(name);
            Assert.Equal(rate, Application.targetFrameRate);
            Assert.Equal(level, PlayerPrefs.GetInt("FPSLevel"));
        }

        // The scale is rounded to steps of 0.05, and moves under 0.025 from the last one are ignored.
        var scale = Find<Slider>("UIScaleSlider");
        // 0.73 rounds to 15 steps of 0.05, which is 0.75; setting 0.75 afterwards lands on the
        // same step, and that step is what is saved.
        scale.value = 0.73f;
        Assert.Equal("0.75 倍", Text("UIScaleText"));
        scale.value = 0.75f;
        Assert.Equal("0.75 倍", Text("UIScaleText"));
        Assert.Equal(0.75f, PlayerPrefs.GetFloat("UIScale"));

        Find<Slider>("SFXVolumeSlider").value = 0f;
        // At zero the SFX level sits at -80 dB, and that floor is saved and restored on the next
        // launch.
        Assert.Equal(-80f, Mixer("SFXVolume"), 3);

        Relaunch();
        Assert.Equal(-80f, Mixer("SFXVolume"), 3);
        NoErrors();
    }

    [Fact]
    public void J16_CardGuide_ListsAlliesAndEnemiesAndShowsTheClickedCard()
    {
        EnterGame();
        Step(2f);
        Click("GuideButton");
        Step(0.5f);
        Assert.Equal(0f, Time.timeScale);
        var content = Find("CardGuidePopup/Panel/Content").transform;
        Card InSlot(int i) => content.GetChild(i).GetComponentInChildren<Card>();
        Assert.Equal(new[] { "献血球", "面包师", "瓜兰巴", "拉布文", "神鹰哥" }, Enumerable.Range(0, 5).Select(i => InSlot(i).data.charName));
        Assert.Null(InSlot(5));
        Assert.Equal("献血球", Text("Panel/CardName"));

        EngineHost.Click(InSlot(2).gameObject);
        Assert.Equal("瓜兰巴", Text("Panel/CardName"));
        Assert.Equal("向射程内的敌人投掷西瓜，西瓜落地会溅射周围的敌人。", Text("Panel/Description"));
        Assert.Equal(new[] { "40", "300", "2" }, new[] { 0, 2, 6 }.Select(i => Text($"Panel/Stat ({i})")));
        Assert.Equal("GLB_A1", Find<Spine.Unity.SkeletonGraphic>("Panel/CharacterModel").skeletonDataAsset.name);
        Assert.True(Active("Voice_GLB_A1_guide").source.isPlaying);

        Click("EnemyToggle");
        Step(0.5f);
        Assert.Equal(new[] { "刘华强", "Cheems", "Buff Doge" }, Enumerable.Range(0, 3).Select(i => InSlot(i).data.charName));
        // The fourth slot passes when it is either gone or inactive after the switch to the enemy
        // list.
        Assert.False(InSlot(3) != null && InSlot(3).gameObject.activeInHierarchy);
        Assert.Equal("刘华强", Text("Panel/CardName"));

        Click("GuideCloseButton");
        Step(0.5f);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0f, Find<CanvasGroup>("CardGuidePopup").alpha);
        NoErrors();
    }

    [Fact]
    public void J17_MapPanAndZoom_DragStopsTheScriptedPanAndTheWheelZooms()
    {
        EnterGame();
        Step(2f);
        var x = Camera.transform.position.x;
        EngineHost.Drag(Vector2.zero, new Vector2(-1f, 0f));
        Step(0.5f);
        Assert.Equal(x, Camera.transform.position.x, 3);

        Click("StartButton");
        Step(0.5f);
        x = Camera.transform.position.x;
        // Half a second after start the pan back is still running; the drag stops it, so two
        // seconds later the camera sits one unit right of where it was, as dragging left moves the
        // view right.
        EngineHost.Drag(Vector2.zero, new Vector2(-1f, 0f));
        Step(2f);
        Assert.Equal(x + 1f, Camera.transform.position.x, 1);

        // Each wheel unit changes the orthographic size by 2, and a negative value zooms out: 6
        // becomes 8 here, y is held at 0 and the scene volume drops to 0.533.
        EngineHost.Scroll(-1f);
        Assert.Equal(8f, Camera.orthographicSize);
        Assert.Equal(0f, Camera.transform.position.y, 3);
        Assert.Equal(0.533f, SoundManager.SceneVolume, 3);
        NoErrors();
    }

    [Fact]
    public void MapRules_CameraStaysInTheMapAndZoomIsLimited()
    {
        StartCombat();
        // Size 6 at 16:9 on a 36 x 20 map: x within +-(18 - 10.67); y stays 0 from size 4 up.
        EngineHost.Drag(Vector2.zero, new Vector2(-30f, 3f));
        Step(0.5f);
        // Dragging 30 units left would move the camera 30 right; it stops at 7.33, and the
        // vertical part of the drag is ignored at this size.
        Assert.Equal(7.33f, Camera.transform.position.x, 2);
        Assert.Equal(0f, Camera.transform.position.y);

        // Five units in would reach size -4; the size stops at its minimum of 2, where scene
        // sounds play at full volume.
        EngineHost.Scroll(5f);
        Assert.Equal(2f, Camera.orthographicSize);
        Assert.Equal(1f, SoundManager.SceneVolume);
        // Zoomed in, y pans too, within +-(10 - 2).
        EngineHost.Drag(Vector2.zero, new Vector2(0f, -12f));
        Step(0.5f);
        Assert.Equal(8f, Camera.transform.position.y, 3);

        // From 2, two units out give 6, and ten more stop at the maximum of 10; scene volume falls
        // by a third for each two units, 0.867 then 0.2.
        EngineHost.Scroll(-2f);
        Assert.Equal(6f, Camera.orthographicSize);
        Assert.Equal(0.867f, SoundManager.SceneVolume, 3);
        EngineHost.Scroll(-10f);
        Assert.Equal(10f, Camera.orthographicSize);
        Assert.Equal(0.2f, SoundManager.SceneVolume, 3);
        NoErrors();
    }

    [Fact]
    public void J18_SendCharacterHome_WalksTheAllyBackAndFreesTheCell()
    {
        StartCombat();
        var ally = PlaceBaker();
        Assert.NotNull(ally);
        var hand = Find("CardHandPopup/Content").GetComponentsInChildren<Card>();

        Click("RemoveCharButton");
        Step(0.4f);
        Assert.Equal("点击格子使角色回家", Text("TipsText"));
        Assert.Equal(1f, Find<CanvasGroup>("Tips").alpha);
        Assert.Equal(1f, Find<CanvasGroup>("CellGuides").alpha);
        Assert.DoesNotContain(hand, c => c.IsEnable);

        Click("Row (2)/Cell (3)");
        var cell = Find<Cell>("Row (2)/Cell (3)");
        // One click on an occupied cell frees it at once and ends the mode; the ally walks off
        // left, past x = -6 within a second, and is inactive and gone from the pool's active
        // allies five seconds later.
        Assert.False(cell.isActive);
        Assert.Null(cell.allyOwner);
        Assert.False(GameManager.IsRemovingCharacter);
        Step(1f);
        Assert.True(ally.transform.position.x < -6f);
        Assert.Equal(0f, Find<CanvasGroup>("Tips").alpha);
        Step(5f);
        Assert.False(ally.gameObject.activeInHierarchy);
        Assert.Empty(Commons.Tools.PoolManager.Instance.ActiveAllies);
        NoErrors();
    }

    [Fact]
    public void RemoveRules_AnEmptyCellKeepsTheModeAndASecondPressEndsIt()
    {
        StartCombat();
        var ally = PlaceBaker();
        Click("RemoveCharButton");
        Click("Row (3)/Cell (3)");
        Assert.True(GameManager.IsRemovingCharacter);
        Click("RemoveCharButton");
        Step(0.4f);
        Assert.False(GameManager.IsRemovingCharacter);
        Assert.Equal(0f, Find<CanvasGroup>("Tips").alpha);
        Assert.Contains(Find("CardHandPopup/Content").GetComponentsInChildren<Card>(), c => c.IsEnable);
        Click("Row (2)/Cell (3)");
        Assert.Same(ally, Find<Cell>("Row (2)/Cell (3)").allyOwner);
        NoErrors();
    }

    [Fact]
    public void J19_SidePanels_FlyInAndOutWithTheirSounds()
    {
        EnterGame();
        var bread = Find<RectTransform>("BreadCounter");
        Assert.Equal(640f, bread.anchoredPosition.y);
        Step(2f);
        Assert.Equal(480f, bread.anchoredPosition.y, 1);

        Click("StartButton");
        // The combat buttons fade in: part way, not at once.
        Until(() => Find<CanvasGroup>("CombatButtons")?.alpha > 0f, 2f);
        Assert.InRange(Find<CanvasGroup>("CombatButtons").alpha, 0.01f, 0.5f);
        Step(2.5f);
        var mission = Find<RectTransform>("MissionPopup");
        Assert.Equal(-1400f, mission.anchoredPosition.x);
        // After two clicks in a row the panel is still on its way in 0.05 s later and only one
        // pop-in sound plays, so the second click neither restarts nor reverses the slide.
        Click("MissionButton");
        Click("MissionButton");
        Step(0.05f);
        Assert.InRange(mission.anchoredPosition.x, -1300f, -350f);
        Assert.Single(SoundManager.Instance.soundPool.activeSounds, s => s.clip.name.EndsWith("SFX_pop_in"));
        Step(0.4f);
        Assert.Equal(new Vector2(-300f, 0f), mission.anchoredPosition);
        Assert.Equal(1f, Find<CanvasGroup>("MissionPopup").alpha);

        Click("MissionCloseButton");
        Step(0.15f);
        Assert.NotNull(Playing(SoundName.SFX_pop_out));
        Step(0.3f);
        Assert.Equal(-1400f, mission.anchoredPosition.x);
        Assert.Equal(0f, Find<CanvasGroup>("MissionPopup").alpha);
        NoErrors();
    }

    [Fact]
    public void J20_GameSceneSound_PauseFollowsTheGameAndSceneSoundsFollowTheZoom()
    {
        StartCombat();
        Click("CardHandPopup/Content/Card_面包师");
        Click("Row (2)/Cell (3)");
        Step(0.5f);
        var steps = Playing(SoundName.SFX_step_run_dirty);
        Assert.NotNull(steps);
        EngineHost.Scroll(-2f);
        // Zooming out from 6 to 10 sets the scene volume to 0.2, and the running step sound
        // follows at once: its source volume is its original volume times 0.2.
        Assert.Equal(steps.originVolume * 0.2f, steps.source.volume, 3);

        Assert.NotNull(Playing(SoundName.Music_pvz_jntm));
        var door = Playing(SoundName.SFX_door_open);
        Click("SettingButton");
        Assert.Null(Playing(SoundName.Music_pvz_jntm));
        Assert.False(steps.source.isPlaying);
        // A pause longer than the rest of a sound keeps it: the door plays on after the settings close.
        Step(2f);
        Click("SettingCloseButton");
        Assert.NotNull(Playing(SoundName.Music_pvz_jntm));
        Assert.True(steps.source.isPlaying);
        Assert.True(door.source.isPlaying);
        NoErrors();
    }
}
