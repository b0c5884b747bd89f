/*
 * Each test starts a fresh game with the TestGame helpers, drives the home screen with clicks and
 * fixed frame steps, and checks objects, pooled sounds, PlayerPrefs and the active scene name. J1
 * covers the first-launch notice over three launches, J2 the start button's pulse and the zoom
 * into GameScene, and J3 the zoom back out on returning.
 */
using System.Linq;
using Commons.Sounds;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestGame;

/// <summary>
/// J1-J3: the home screen, its notice, the start into GameScene and the way back.
/// </summary>
public class HomeTests
{
    [Fact]
    public void J1_FirstLaunchNotice_ConfirmSavesAndRunsIntro_CancelQuits()
    {
        Start(statementShowed: false);
        Step(0.5f);
        Assert.NotNull(Find("GameStatementPopup(Clone)/Panel/Confirm"));
        // Until the notice is confirmed the room music stays off; confirming saves the flag and
        // starts the intro that fades ScaledScene in.
        Assert.Null(Playing(SoundName.Music_jiege_room));
        Click("Confirm");
        Step(1f);
        Assert.Equal(1, PlayerPrefs.GetInt("StatementShowed"));
        Assert.Null(Find("GameStatementPopup(Clone)"));
        Assert.Equal(1f, Find<CanvasGroup>("ScaledScene").alpha);
        Assert.NotNull(Playing(SoundName.Music_jiege_room));
        NoErrors();

        // Start gives each launch a new PlayerPrefs folder, so the notice shows again here; the
        // third launch sets the flag and skips it.
        Start(statementShowed: false);
        Click("Cancel");
        Assert.True(EngineHost.QuitRequested);

        Start();
        Assert.Null(Find("GameStatementPopup(Clone)"));
        Assert.NotNull(Playing(SoundName.Music_jiege_room));
        NoErrors();
    }

    [Fact]
    public void J2_HomeIntroAndStart_PulsesThenZoomsIntoGameScene()
    {
        Start();
        Step(1.2f);
        Assert.NotNull(Playing(SoundName.Music_jiege_room));
        Assert.NotNull(Playing(SoundName.Voice_RoomJiGeAWeiDialogue_0));
        var start = Find("StartButton");
        var text = start.GetComponentInChildren<TMP_Text>();
        // Mid-pulse the label's alpha sits strictly between its ends; held down it reaches 1, and
        // 0.4 s after release it is back near 0.7.
        Assert.InRange(text.alpha, 0.05f, 0.95f);

        EngineHost.Press(start);
        Step(0.5f);
        Assert.Equal(1f, text.alpha);
        EngineHost.Release(start);
        Step(0.4f);
        Assert.InRange(text.alpha, 0.6f, 0.8f);

        Assert.NotNull(Playing(SoundName.SFX_ui_click_2));
        // A second press during the zoom starts nothing again.
        EngineHost.Click(start);
        Assert.Single(SoundManager.Instance.soundPool.activeSounds, s => s.clip.name.EndsWith(nameof(SoundName.SFX_ui_enter_portal)));
        // The zoom has already scaled the scene past 1.5 by the second click; the fade on
        // [SceneManager] then runs while HomeScene is still active, and GameScene loads about a
        // second later.
        Assert.True(Find<RectTransform>("ScaledScene").localScale.x > 1.5f);
        Step(1.35f);
        Assert.InRange(Find<CanvasGroup>("[SceneManager]").alpha, 0.2f, 0.8f);
        Assert.Equal("HomeScene", SceneName);
        Step(1f);
        Assert.Equal("GameScene", SceneName);
        NoErrors();
    }

    [Fact]
    public void J3_ReturnHome_ZoomsOutThenShowsWallpaperAndStart()
    {
        EnterGame();
        Manager.GameManager.ReturnToHome();
        Step(0.6f);
        Assert.Equal("HomeScene", SceneName);
        var group = Find<CanvasGroup>("StartButton");
        Assert.True(Find<RectTransform>("ScaledScene").localScale.x > 5f);
        Assert.Equal(0f, group.alpha);
        Step(2f);
        Assert.Equal(1f, Find<RectTransform>("ScaledScene").localScale.x, 3);
        Assert.Equal(1f, group.alpha);
        Assert.Equal(1f, Find<Image>("Wallpaper").color.a);
        NoErrors();
    }
}
