using Core.UI;
using Manager.Scenes;
using Spine.Unity;
using UI.Popups;
using UnityEngine;
using UnityEngine.EventSystems;
using B = Build;

/// <summary>
/// HomeScene built in code: camera, event system, the main canvas with the wallpaper, the scaled scene and its
/// characters and the start button, and the HomeScene controller wired to them and to the notice popup prefab.
/// </summary>
public static class HomeSceneBuilder
{
    public static void Build()
    {
        B.Camera();
        B.EventSystem();
        var canvas = B.Canvas("Canvas");
        var wallpaper = B.Image("Wallpaper", canvas.transform, Vector2.zero, B.ScreenSize);

        // Shown by HomeScene.Load: hidden while the notice is up.
        var scene = B.UI("ScaledScene", canvas.transform, Vector2.zero, B.ScreenSize);
        B.Group(scene, false);
        var characters = B.Add<SkeletonGraphic>(B.UI("Characters", scene.transform, new Vector2(0f, -100f), new Vector2(1200f, 800f)),
            ("skeletonDataAsset", Resources.Load<SkeletonDataAsset>("Spine/HomeCharacters")),
            ("startingAnimation", "idle"),
            ("startingLoop", true));

        var start = B.Button("StartButton", canvas.transform, "开始游戏", new Vector2(0f, -400f), new Vector2(600f, 120f));
        B.Group(start.gameObject, false);
        B.Add<EventTrigger>(start.gameObject);

        B.Add<HomeScene>(B.Object("HomeScene"),
            ("mainCanvas", canvas),
            ("gameStatementPopup", NoticePopup()),
            ("startButton", start),
            ("screenWallpaper", wallpaper),
            ("scaledScene", scene.transform),
            ("characters", characters));
    }

    /// <summary>
    /// The first-launch notice prefab: a full-screen fading DynamicUI (shown as it starts) with its text and the
    /// cancel and confirm buttons.
    /// </summary>
    private static GameStatementPopup NoticePopup()
    {
        return EngineHost.CreateAsset(() =>
        {
            var go = B.UI("GameStatementPopup", null, Vector2.zero, B.ScreenSize);
            B.Add<CanvasGroup>(go);
            B.Add<UnityEngine.UI.Image>(go).color = new Color(0f, 0f, 0f, 0.6f);
            var panel = B.Image("Panel", go.transform, Vector2.zero, new Vector2(1100f, 700f)).transform;
            B.Text("Title", panel, "游戏声明", new Vector2(0f, 270f), new Vector2(1000f, 80f));
            B.Text("Notice", panel, "本游戏为粉丝自制的非商业作品，仅供学习与交流。点击确认即表示你已阅读并同意本声明。",
                new Vector2(0f, 40f), new Vector2(1000f, 360f));
            var cancel = B.Button("Cancel", panel, "取消", new Vector2(-250f, -260f), new Vector2(360f, 110f));
            var confirm = B.Button("Confirm", panel, "确认", new Vector2(250f, -260f), new Vector2(360f, 110f));
            return B.Add<GameStatementPopup>(go,
                ("displayMode", DynamicUIType.Fade),
                ("hideMode", DynamicUIType.Fade),
                ("cancelButton", cancel),
                ("confirmButton", confirm));
        });
    }
}
