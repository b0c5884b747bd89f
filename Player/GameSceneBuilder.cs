/*
 * Builds GameScene in code with Build's helpers, then connects components by setting their
 * serialized fields by name and hooking buttons with persistent listeners. Build() runs top to
 * bottom: the two first roots, the camera and event system, four canvases, the map and its cell
 * grid, the managers and pools, the HUD, the popups, and finally the GameScene and GameManager
 * components, which take references to objects made earlier. Prefabs are read with Resources.Load
 * at the paths GamePrefabs and CharacterPrefabs register. Panel<T> is the shared step for every
 * HUD bar and popup. Later Build.Add calls on the same object reuse the component Panel<T> added
 * and only set more fields.
 */
using System;
using System.Globalization;
using System.Reflection;
using Characters.Common;
using Commons;
using Commons.CustomComponent;
using Commons.Particles;
using Commons.Sounds;
using Commons.Tools;
using Core.UI;
using Items;
using Items.BuffCards;
using Items.Cards;
using Items.Projectiles;
using Manager;
using Manager.Scenes;
using Spine.Unity;
using TMPro;
using UI;
using UI.Components;
using UI.Counter;
using UI.Menu;
using UI.Popups;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using B = Build;

/// <summary>
/// GameScene built in code: the main camera, the map and its 6 x 12 grid of cells, the managers, the canvases with
/// the HUD (deck, hand, counters, buttons, tips) and the popups, and the GameScene controller with its two buttons
/// and the panels it shows after the camera pan and at combat start.
/// </summary>
public static class GameSceneBuilder
{
    /// <summary>World units to scene-canvas units (the world canvases are scaled by 0.01).</summary>
    private const float WorldCanvasScale = 0.01f;

    /// <summary>
    /// PanelColor is the background of most popups and HUD bars; DimColor is the full-screen
    /// backdrop of the guide and the settings.
    /// </summary>
    private static readonly Color PanelColor = new Color(0.1f, 0.1f, 0.12f, 0.9f);
    private static readonly Color DimColor = new Color(0f, 0f, 0f, 0.6f);
    /// <summary>
    /// Labels for the seven stat rows in CharDetail and Guide; their count sizes both value arrays.
    /// CharDetail pairs each index with a field-name list in the same order, so reordering one list
    /// without the other mismatches labels and values.
    /// </summary>
    private static readonly string[] StatNames = { "攻击力", "防御力", "生命值", "攻击速度", "攻击范围", "暴击率", "暴击倍率" };

    /// <summary>
    /// Every object made with a null parent becomes a root of the open scene, in creation order.
    /// </summary>
    public static void Build()
    {
        // First roots: GameManager wakes first (MapDragger's Awake reads it); GameScene starts first, so the saved
        // settings are loaded before the settings popup shows them.
        var manager = B.Object("GameManager");
        var gameScene = B.Object("GameScene");

        // Orthographic size 6 shows 12 world units of height. The new position keeps B.Camera's z
        // of -10 and shifts the view left to x -6.21.
        var camera = B.Camera(6f);
        camera.transform.position = new Vector3(-6.21f, 0f, -10f);
        // Lets the EventSystem send pointer events to 2D colliders such as the cells, the
        // characters' Interaction boxes and the map.
        B.Add<Physics2DRaycaster>(camera.gameObject);
        B.EventSystem();

        // TopUICanvas has sorting order 10, so it draws over UICanvas at 0; both scale from the
        // 1920 x 1080 reference.
        var uiCanvas = ScreenCanvas("UICanvas", 0);
        var topUICanvas = ScreenCanvas("TopUICanvas", 10);
        // The two world canvases are built the same way; only their names differ.
        var sceneCanvas = WorldCanvas("SceneCanvas");
        var topSceneCanvas = WorldCanvas("TopSceneCanvas");
        // A zero-size holder; GameManager receives it as markCardsParent.
        var markCards = B.UI("MarkCards", sceneCanvas.transform, Vector2.zero, Vector2.zero);
        // Starts hidden: Group(false) sets alpha 0 and turns off interaction and raycast blocking.
        // CellManager receives it as cellCanvas.
        var cellGuides = B.Group(B.UI("CellGuides", sceneCanvas.transform, Vector2.zero, Vector2.zero), false);

        // The map: MapDragger keeps the camera inside its box (the view fits at size 10); drawn behind everything.
        var map = B.Object("Map");
        // With the map at the origin the box spans x -18 to 18 and y -10 to 10; an orthographic
        // size of 10 gives a view 20 units tall, the box's full height.
        B.Add<BoxCollider2D>(map).size = new Vector2(36f, 20f);
        B.Add<SpriteRenderer>(map).sortingOrder = -100;
        B.Add<MapDragger>(map);

        // The table returned by Grid is handed to CellManager as cellTable.
        var cellTable = Grid();
        // An empty object, inactive from the start, passed to CellManager as gridGuide.
        var gridGuide = B.Object("GridGuide");
        gridGuide.SetActive(false);
        B.Add<CellManager>(B.Object("CellManager"), ("cellCanvas", cellGuides), ("gridGuide", gridGuide), ("cellTable", cellTable));

        // PoolManager needs all four canvases as pool parents, so it comes after them.
        Pools(uiCanvas, sceneCanvas, topUICanvas, topSceneCanvas);
        B.Add<EnemySpawnManager>(B.Object("EnemySpawnManager"));
        B.Add<EffectsManager>(B.Object("EffectsManager"), ("effectsDataSO", Resources.Load<EffectsData>("SO/EffectsData")));
        // Resources.Load<Projectile> returns the Projectile component on the prefab root at
        // ProjectilePath.
        B.Add<ProjectileMoveAnimator>(B.Object("ProjectileMoveAnimator"),
            ("projectileBase", Resources.Load<Projectile>(CharacterPrefabs.ProjectilePath)));
        B.Add<GlobalBuffManager>(B.Object("GlobalBuffManager"));

        // The HUD: what the GameScene shows after the pan and at combat start; game over fades it out.
        var hud = B.Add<CanvasGroup>(B.UI("HUD", uiCanvas.transform, Vector2.zero, B.ScreenSize));
        // Deck and hand are built first because GameScene's animator list refers to them.
        var deck = Deck(hud.transform);
        var hand = Hand(hud.transform);
        // Counters sit at x -560, -320 and -80, each 220 wide at y 480. The out variables text and
        // point are reused: each Counter call overwrites them, so each is consumed right after the
        // call that filled it.
        var bread = Counter<BreadCounterPopup>("BreadCounter", hud.transform, -560f, out var breadIcon, out var text, out var point);
        // This Add finds the BreadCounterPopup that Counter already added and only sets fields;
        // breadIcon.sprite is the sprite loaded from Sprites/UI/BreadCounter.
        B.Add<BreadCounterPopup>(bread.gameObject, ("floatTextSpawnPoint", point), ("breadIcon", breadIcon.sprite), ("value", text),
            ("defaultBreadCount", 200), ("periodicityBreadTime", 20));
        var exp = Counter<ExpCounterPopup>("ExpCounter", hud.transform, -320f, out _, out text, out point);
        B.Add<ExpCounterPopup>(exp.gameObject, ("floatTextSpawnPoint", point), ("value", text), ("defaultExpCount", 100));
        // The coin counter gets no extra fields; its text is preset from the static CoinCount,
        // formatted with grouping, for example 12345 shows as "12,345".
        var coin = Counter<CoinCounterPopup>("CoinCounter", hud.transform, -80f, out _, out text, out _);
        text.text = CoinCounterPopup.CoinCount.ToString("N0", CultureInfo.InvariantCulture);

        // Button bars and the start/back buttons show and hide through GameScene's UIAnimators, which need a DynamicUI:
        // MissionPopup is the game's DynamicUI that does nothing but start hidden.
        var menuButtons = Panel<MissionPopup>("MenuButtons", hud.transform, new Vector2(780f, 480f), new Vector2(300f, 90f), null, sounds: false);
        var settingButton = B.Button("SettingButton", menuButtons.transform, "设置", new Vector2(75f, 0f), new Vector2(130f, 80f));
        var guideButton = B.Button("GuideButton", menuButtons.transform, "图鉴", new Vector2(-75f, 0f), new Vector2(130f, 80f));
        // The five buttons below sit 120 apart, from y 180 down to -300.
        var combatButtons = Panel<MissionPopup>("CombatButtons", hud.transform, new Vector2(860f, 0f), new Vector2(160f, 560f), null, sounds: false);
        var inventoryButton = B.Button("InventoryButton", combatButtons.transform, "背包", new Vector2(0f, 180f), new Vector2(140f, 100f));
        var buffCardButton = B.Button("BuffCardButton", combatButtons.transform, "增益卡", new Vector2(0f, 60f), new Vector2(140f, 100f));
        var missionButton = B.Button("MissionButton", combatButtons.transform, "任务", new Vector2(0f, -60f), new Vector2(140f, 100f));
        var rankingButton = B.Button("RankingButton", combatButtons.transform, "排行榜", new Vector2(0f, -180f), new Vector2(140f, 100f));
        var removeCharButton = B.Button("RemoveCharButton", combatButtons.transform, "回家", new Vector2(0f, -300f), new Vector2(140f, 100f));
        // Start and back buttons are their own MissionPopup panels, so GameScene can show and hide
        // them like the bars.
        var startButton = ButtonPanel("StartButton", hud.transform, "开始战斗", new Vector2(0f, -420f), new Vector2(320f, 110f));
        var backButton = ButtonPanel("BackButton", hud.transform, "返回", new Vector2(-820f, -470f), new Vector2(200f, 90f));
        // Hidden at start; GameManager receives it as tips.
        var tips = B.Group(B.UI("Tips", hud.transform, new Vector2(0f, 330f), new Vector2(900f, 80f)), false);
        // Plain keeps the tip text from catching clicks.
        GamePrefabs.Plain(B.Text("TipsText", tips.transform, "", Vector2.zero, new Vector2(900f, 80f)));

        // The popups, above the HUD.
        var inventory = Inventory(uiCanvas.transform);
        var equipDetail = EquipDetail(uiCanvas.transform);
        var buffCards = BuffCards(uiCanvas.transform);
        // Panel adds the component with its show and hide fields; the next Add reuses it and fills
        // the two text fields.
        var buffCardDetail = Panel<BuffCardDetailPopup>("BuffCardDetailPopup", uiCanvas.transform, new Vector2(-100f, 0f), new Vector2(420f, 300f), PanelColor);
        B.Add<BuffCardDetailPopup>(buffCardDetail.gameObject,
            ("effectName", B.Text("EffectName", buffCardDetail.transform, "", new Vector2(0f, 100f), new Vector2(380f, 60f))),
            ("effectDescription", B.Text("EffectDescription", buffCardDetail.transform, "", new Vector2(0f, -30f), new Vector2(380f, 180f))));
        // Returns nothing: no other object built here refers to the character details popup.
        CharDetail(uiCanvas.transform);
        // Mission and ranking share one layout, differing only by type, name and title.
        var mission = SidePopup<MissionPopup>("MissionPopup", uiCanvas.transform, "任务");
        var ranking = SidePopup<RankingPopup>("RankingPopup", uiCanvas.transform, "排行榜");
        var guide = Guide(uiCanvas.transform);
        var setting = Setting(uiCanvas.transform);

        // Each HUD button calls PopupShow on its popup, named by method so the link is stored as a
        // persistent listener.
        settingButton.onClick.AddPersistentListener(setting, nameof(DynamicUI.PopupShow));
        guideButton.onClick.AddPersistentListener(guide, nameof(DynamicUI.PopupShow));
        inventoryButton.onClick.AddPersistentListener(inventory, nameof(DynamicUI.PopupShow));
        buffCardButton.onClick.AddPersistentListener(buffCards, nameof(DynamicUI.PopupShow));
        missionButton.onClick.AddPersistentListener(mission, nameof(DynamicUI.PopupShow));
        rankingButton.onClick.AddPersistentListener(ranking, nameof(DynamicUI.PopupShow));

        // The flying icons use the MovementAsset prefab and head for the inventory button or the
        // bread icon.
        B.Add<ItemsMoveAnimator>(B.Object("ItemsMoveAnimator"),
            ("movementAssetPrefab", Resources.Load<Image>(GamePrefabs.MovementAsset)),
            ("inventoryButton", inventoryButton.transform),
            ("breadIconButton", breadIcon.transform));
        // Wasted needs the camera to move and the HUD to fade, both made above.
        Wasted(topUICanvas.transform, camera, hud);

        // The start and back buttons' MissionPopup components come from ButtonPanel.
        B.Add<GameScene>(gameScene,
            ("combatStartButton", startButton),
            ("combatBackButton", backButton),
            ("cameraMoveEndUIAnimators", Animators((0f, true, deck), (0.1f, true, hand), (0.1f, true, bread), (0.1f, true, exp),
                (0.1f, true, coin), (0.1f, true, menuButtons), (0.1f, true, startButton.GetComponent<MissionPopup>()),
                (0f, true, backButton.GetComponent<MissionPopup>()))),
            ("combatStartUIAnimators", Animators((0f, false, deck), (0f, false, startButton.GetComponent<MissionPopup>()),
                (0f, false, backButton.GetComponent<MissionPopup>()), (0.3f, true, combatButtons))));

        // Build.Add returns the existing component when there is one, so the GameManager this
        // listener targets is the same component the next call fills; the listener must be added
        // after the object exists but needs no fields yet.
        removeCharButton.onClick.AddPersistentListener(B.Add<GameManager>(manager), nameof(GameManager.SwitchRemoveCharacter));
        // All scene references GameManager needs; the prefabs are loaded as their root components.
        B.Add<GameManager>(manager,
            ("materialsDataSO", Resources.Load<MaterialsData>("SO/MaterialsData")),
            ("curveDataSO", Resources.Load<AnimationCurveData>("SO/AnimationCurveData")),
            ("allyDataSO", Resources.Load<AllyDataList>("SO/AllyDataSO")),
            ("enemyDataSO", Resources.Load<EnemyDataList>("SO/EnemyDataSO")),
            ("tips", tips),
            ("uiCanvas", uiCanvas),
            ("sceneCanvas", sceneCanvas),
            ("topUICanvas", topUICanvas),
            ("mainCamera", camera),
            ("markCardsParent", markCards.transform),
            ("equipDetailPopup", equipDetail),
            ("buffCardDetailPopup", buffCardDetail),
            ("inventoryPopup", inventory),
            ("buffCardPopup", buffCards),
            ("baseCardNoMask", Resources.Load<ShapeImage>(GamePrefabs.NoMaskCard)),
            ("equipmentBasePrefab", Resources.Load<Equipment>(GamePrefabs.Equipment)),
            ("buffCardBasePrefab", Resources.Load<BuffCard>(GamePrefabs.BuffCard)),
            ("damageNumber", Resources.Load<DamageText>(GamePrefabs.DamageNumber)),
            ("assetChangeText", Resources.Load<AssetChangeText>(GamePrefabs.AssetChangeText)));
    }

    #region World

    /// <summary>
    /// The cell table: rows 0 (top, y 2.1) to 5 (bottom, y -3.4), 1.1 apart as Cell.pointPos has them; lower rows
    /// are wider and start further left, as the board is seen in perspective. Each cell is on layer Cell with its
    /// collider and a hidden light marker.
    /// </summary>
    private static GameObject Grid()
    {
        // Cell positions are set in world space; the table and rows stay at the origin.
        var table = B.Object("CellTable");
        var cellLayer = LayerMask.NameToLayer("Cell");
        // Six rows of twelve cells, 72 in all.
        for (var r = 0; r < 6; r++)
        {
            var row = B.Object($"Row ({r})", table.transform);
            // Each row widens by 0.05 and starts 0.25 further left: row 0 has width 1.5 from x
            // -9.4, so its last cell is at -9.4 + 1.5 x 11 = 7.1; row 5 has width 1.75 from
            // -10.65, last cell at 8.6.
            float width = 1.5f + 0.05f * r, left = -9.4f - 0.25f * r;
            for (var c = 0; c < 12; c++)
            {
                var cell = B.Object($"Cell ({c})", row.transform, cellLayer);
                // Row 0 is at y 2.1 and each row 1.1 lower, so row 5 is at -3.4.
                cell.transform.position = new Vector3(left + width * c, 2.1f - 1.1f * r, 0f);
                // Half extents: w is half the row's spacing and h half of 1.1, so neighbouring
                // cells touch without overlapping in both directions.
                float w = width / 2f, h = 0.55f;
                // The four corners of that rectangle, counter-clockwise from the bottom left.
                B.Add<PolygonCollider2D>(cell).points = new[] { new Vector2(-w, -h), new Vector2(w, -h), new Vector2(w, h), new Vector2(-w, h) };
                // No sprite is set; the marker starts fully transparent and inactive, on the Cell
                // layer like its cell.
                var marker = B.Add<SpriteRenderer>(B.Object("LightMarker", cell.transform, cellLayer));
                marker.color = new Color(1f, 1f, 1f, 0f);
                marker.gameObject.SetActive(false);
                // Each cell stores its row and column indices, from 0 to 5 and 0 to 11.
                B.Add<Cell>(cell, ("lightMarker", marker), ("row", r), ("col", c));
            }
        }
        return table;
    }

    /// <summary>PoolManager with its parents: the canvases, and world parents for particles, objects, units, sounds.</summary>
    private static void Pools(Canvas uiCanvas, Canvas sceneCanvas, Canvas topUICanvas, Canvas topSceneCanvas)
    {
        var go = B.Object("PoolManager");
        // Each pool parent is a child of PoolManager; only the sorted ones carry a SortingGroup.
        Transform Parent(string name, bool sorted = false)
        {
            var parent = B.Object(name, go.transform);
            // Enabled only while placement hides the units (PoolManager.HideParent).
            if (sorted) B.Add<SortingGroup>(parent).enabled = false;
            return parent.transform;
        }
        // Pooled equipment and buff cards wait under the UI canvas, unseen, until they are placed.
        var equipments = B.Group(B.UI("Equipments", uiCanvas.transform, Vector2.zero, Vector2.zero), false);
        // Projectiles, ally units and enemy units get the disabled SortingGroup; particles, plain
        // objects and sounds do not.
        B.Add<PoolManager>(go,
            ("uiCanvas", uiCanvas.transform),
            ("sceneCanvas", sceneCanvas.transform),
            ("topUICanvas", topUICanvas.transform),
            ("topSceneCanvas", topSceneCanvas.transform),
            ("particleSystems", Parent("ParticleSystems")),
            ("gameObjects", Parent("GameObjects")),
            ("projectiles", Parent("Projectiles", true)),
            ("allyUnits", Parent("AllyUnits", true)),
            ("enemyUnits", Parent("EnemyUnits", true)),
            ("equipments", equipments.transform),
            ("sound", Parent("Sounds")));
    }

    /// <summary>Game over: the post-processing volume and the hidden "wasted" screen whose button returns home.</summary>
    private static void Wasted(Transform topUICanvas, Camera camera, CanvasGroup hud)
    {
        var go = B.Object("Wasted");
        // The profile is made in memory, and each override is added with all its parameters marked
        // as overridden, at their default values.
        var volume = B.Add<Volume>(go);
        var profile = ScriptableObject.CreateInstance<VolumeProfile>();
        profile.Add<ChromaticAberration>(true);
        profile.Add<ColorAdjustments>(true);
        profile.Add<WhiteBalance>(true);
        profile.Add<Vignette>(true);
        profile.Add<Bloom>(true);
        profile.Add<DepthOfField>(true);
        // sharedProfile holds the profile asset itself rather than a per-volume instance.
        volume.sharedProfile = profile;

        // The screen starts transparent and inactive.
        var panel = B.UI("WastedPanel", topUICanvas, Vector2.zero, B.ScreenSize);
        var group = B.Add<CanvasGroup>(panel);
        group.alpha = 0f;
        panel.SetActive(false);
        // A null label skips the Text child; the button covers the whole screen and its Image is
        // tinted 30 percent black.
        var button = B.Button("WastedButton", panel.transform, null, Vector2.zero, B.ScreenSize);
        button.targetGraphic.color = new Color(0f, 0f, 0f, 0.3f);
        B.Text("Title", panel.transform, "WASTED", new Vector2(0f, 60f), new Vector2(900f, 160f));
        B.Text("Hint", panel.transform, "点击返回主页", new Vector2(0f, -80f), new Vector2(900f, 60f));
        // The HUD is the group hidden at game over; the wasted panel's group is the one shown.
        B.Add<Wasted>(go,
            ("screenDimButton", button),
            ("moveCamera", camera),
            ("volume", volume),
            ("showCanvasGroup", new[] { group }),
            ("hideCanvasGroup", new[] { hud }));
    }

    #endregion

    #region HUD

    /// <summary>The deck the hand is chosen from: five card slots; CardDeckPopup fills them with the ally cards.</summary>
    private static CardDeckPopup Deck(Transform parent)
    {
        // Hidden at y 800, the 200-tall deck spans 700 to 900, above the screen's top edge at 540.
        var deck = Panel<CardDeckPopup>("CardDeckPopup", parent, new Vector2(0f, 200f), new Vector2(1100f, 200f), PanelColor,
            DynamicUIType.Fly, new Vector2(0f, 800f), false);
        var content = B.UI("Content", deck.transform, Vector2.zero, new Vector2(1000f, 120f));
        // Five slots 200 apart, from x -400 to 400.
        for (var i = 0; i < 5; i++) GamePrefabs.Slot($"Slot ({i})", content.transform, new Vector2(-400f + 200f * i, 0f));
        // Reuses the component Panel added and adds its content and prefabs.
        return B.Add<CardDeckPopup>(deck.gameObject,
            ("content", content),
            ("slotPrefab", Resources.Load<Transform>(GamePrefabs.CardSlot)),
            ("baseCardPrefab", Resources.Load<Card>(GamePrefabs.Card)));
    }

    /// <summary>The hand: a column on the left; cards stack downwards from the top of its content.</summary>
    private static CardHandPopup Hand(Transform parent)
    {
        // Shown at x -860 the 200-wide column spans -960 to -760, the left edge; hidden at -1160
        // it lies off screen.
        var hand = Panel<CardHandPopup>("CardHandPopup", parent, new Vector2(-860f, 0f), new Vector2(200f, 1080f), null,
            DynamicUIType.Fly, new Vector2(-1160f, 0f), false);
        // Zero height: the VerticalLayoutGroup places the cards from this point down.
        var content = B.UI("Content", hand.transform, new Vector2(0f, 420f), new Vector2(GamePrefabs.CardSize.x, 0f));
        B.Add<VerticalLayoutGroup>(content);
        return B.Add<CardHandPopup>(hand.gameObject,
            ("content", content),
            ("cardPlaceholder", Resources.Load<RectTransform>(GamePrefabs.CardPlaceholder)));
    }

    /// <summary>A counter at the top: its icon, value and the point where gains float up.</summary>
    private static T Counter<T>(string name, Transform parent, float x, out Image icon, out TextMeshProUGUI value, out Transform point)
        where T : DynamicUI
    {
        // Hidden at y 640, the 80-tall counter spans 600 to 680, off the top. Counters keep the
        // pop sounds.
        var counter = Panel<T>(name, parent, new Vector2(x, 480f), new Vector2(220f, 80f), PanelColor,
            DynamicUIType.Fly, new Vector2(x, 640f));
        icon = B.Image("Icon", counter.transform, new Vector2(-70f, 0f), new Vector2(64f, 64f));
        // The icon sprite is looked up by the counter's name.
        icon.sprite = Resources.Load<Sprite>("Sprites/UI/" + name);
        value = B.Text("Value", counter.transform, "0", new Vector2(30f, 0f), new Vector2(140f, 60f));
        // A zero-size point 70 below the counter's centre.
        point = B.UI("FloatTextPoint", counter.transform, new Vector2(0f, -70f), Vector2.zero).transform;
        return counter;
    }

    /// <summary>A button that is its own panel (GameScene hides its CanvasGroup and its UIAnimators show it).</summary>
    private static Button ButtonPanel(string name, Transform parent, string label, Vector2 position, Vector2 size)
    {
        var button = B.Button(name, parent, label, position, size);
        // Passing the button's object makes Panel reuse it and its CanvasGroup; with no colour the
        // button's own Image stays the only graphic. Fade mode, so the hidden position equals the
        // shown one.
        Panel<MissionPopup>(name, parent, position, size, null, sounds: false, panel: button.gameObject);
        return button;
    }

    #endregion

    #region Popups

    /// <summary>Inventory: the first page of slots, the page arrows and the close button.</summary>
    private static InventoryPopup Inventory(Transform parent)
    {
        // Hidden at x 1400 the 680-wide popup spans 1060 to 1740, past the right edge at 960.
        var popup = Panel<InventoryPopup>("InventoryPopup", parent, new Vector2(480f, 0f), new Vector2(680f, 520f), PanelColor,
            DynamicUIType.Fly, new Vector2(1400f, 0f));
        B.Text("Title", popup.transform, "背包", new Vector2(0f, 220f), new Vector2(400f, 60f));
        var content = B.UI("Content", popup.transform, new Vector2(0f, 20f), new Vector2(600f, 240f));
        var next = B.Button("NextPageButton", popup.transform, ">", new Vector2(260f, -200f), new Vector2(80f, 60f));
        var last = B.Button("LastPageButton", popup.transform, "<", new Vector2(-260f, -200f), new Vector2(80f, 60f));
        // Both arrows start transparent; the popup gets their CanvasGroups to show or hide them.
        next.GetComponent<CanvasGroup>().alpha = last.GetComponent<CanvasGroup>().alpha = 0f;
        // The first page is built in place; further pages come from the InventoryPage prefab.
        var inventory = B.Add<InventoryPopup>(popup.gameObject,
            ("defaultPageCanvasGroup", GamePrefabs.Page("Page (0)", content.transform)),
            ("pagePrefab", Resources.Load<CanvasGroup>(GamePrefabs.InventoryPage)),
            ("content", content),
            ("buttonNext", next.GetComponent<CanvasGroup>()),
            ("buttonLast", last.GetComponent<CanvasGroup>()));
        next.onClick.AddPersistentListener(inventory, nameof(InventoryPopup.OnButtonNext));
        last.onClick.AddPersistentListener(inventory, nameof(InventoryPopup.OnButtonLast));
        CloseButton("InventoryCloseButton", inventory, new Vector2(300f, 220f));
        return inventory;
    }

    private static EquipDetailPopup EquipDetail(Transform parent)
    {
        // Fade mode, so it shows and hides in place at x -100.
        var popup = Panel<EquipDetailPopup>("EquipDetailPopup", parent, new Vector2(-100f, 0f), new Vector2(420f, 520f), PanelColor);
        var t = popup.transform;
        return B.Add<EquipDetailPopup>(popup.gameObject,
            ("equipIcon", B.Image("EquipIcon", t, new Vector2(0f, 160f), new Vector2(100f, 100f))),
            ("equipName", B.Text("EquipName", t, "", new Vector2(0f, 70f), new Vector2(380f, 50f))),
            ("statsDescription", B.Text("StatsDescription", t, "", new Vector2(0f, -10f), new Vector2(380f, 100f))),
            ("equipDescription", B.Text("EquipDescription", t, "", new Vector2(0f, -110f), new Vector2(380f, 90f))),
            ("equipButton", B.Button("EquipButton", t, "装备", new Vector2(0f, -210f), new Vector2(200f, 70f))));
    }

    private static BuffCardPopup BuffCards(Transform parent)
    {
        // Placed and hidden like the inventory; its content starts empty and boards come from the
        // BuffCard prefab.
        var popup = Panel<BuffCardPopup>("BuffCardPopup", parent, new Vector2(480f, 0f), new Vector2(680f, 520f), PanelColor,
            DynamicUIType.Fly, new Vector2(1400f, 0f));
        B.Text("Title", popup.transform, "增益卡", new Vector2(0f, 220f), new Vector2(400f, 60f));
        var buffCards = B.Add<BuffCardPopup>(popup.gameObject,
            ("buffCardBoard", Resources.Load<BuffCard>(GamePrefabs.BuffCard)),
            ("content", B.UI("Content", popup.transform, new Vector2(0f, -10f), new Vector2(600f, 300f))));
        CloseButton("BuffCardCloseButton", buffCards, new Vector2(300f, 220f));
        return buffCards;
    }

    /// <summary>Character details: name, level, health bar, stats, model, buttons and three equipment slots.</summary>
    private static void CharDetail(Transform parent)
    {
        var popup = Panel<CharDetailPopup>("CharDetailPopup", parent, new Vector2(-420f, 0f), new Vector2(720f, 800f), PanelColor);
        var t = popup.transform;
        // Every plain text here is 200 x 44 on the popup.
        TextMeshProUGUI Text(string name, float x, float y, string text = "") => B.Text(name, t, text, new Vector2(x, y), new Vector2(200f, 44f));
        var values = new TextMeshProUGUI[StatNames.Length];
        for (var i = 0; i < StatNames.Length; i++)
        {
            // Rows go down 52 apart from y 200, so the seventh is at -112; labels at x 40, values
            // at 240.
            Text($"Label ({i})", 40f, 200f - 52f * i, StatNames[i]);
            values[i] = Text(new[] { "Attack", "Defense", "HealthMax", "AttackSpeed", "AttackRange", "CritRate", "CritMult" }[i] + "Value", 240f, 200f - 52f * i);
        }
        var slots = new EquipSlot[3];
        for (var i = 0; i < 3; i++)
        {
            // Three slots at x -220, -70 and 80, 150 apart, at y -290.
            var slot = B.Image($"EquipSlot ({i})", t, new Vector2(-220f + 150f * i, -290f), new Vector2(120f, 120f), new Color(0f, 0f, 0f, 0.3f));
            // The highlight starts hidden.
            var highlight = B.Group(B.Image("Highlight", slot.transform, Vector2.zero, new Vector2(130f, 130f), new Color(1f, 1f, 1f, 0.3f)).gameObject, false);
            var content = B.Add<CanvasGroup>(B.UI("Content", slot.transform, Vector2.zero, new Vector2(120f, 120f)));
            slots[i] = B.Add<EquipSlot>(slot.gameObject, ("highlightCanvasGroup", highlight), ("content", content));
        }
        // An inactive holder, passed as unnecessaryEquipsContainer.
        var unused = B.UI("UnusedEquips", t, Vector2.zero, Vector2.zero);
        unused.SetActive(false);
        // The green bar is a same-size child of this grey back, and the health text sits at the
        // same point above them.
        var healthBack = B.Image("HealthBarBack", t, new Vector2(-180f, 260f), new Vector2(300f, 30f), Color.gray);
        B.Add<CharDetailPopup>(popup.gameObject,
            ("characterNameText", B.Text("CharacterName", t, "", new Vector2(0f, 350f), new Vector2(500f, 60f))),
            ("levelText", Text("Level", -180f, 300f)),
            ("healthBarText", Text("HealthBarText", -180f, 260f)),
            ("healthBar", B.Image("HealthBar", healthBack.transform, Vector2.zero, new Vector2(300f, 30f), Color.green).rectTransform),
            ("attackValue", values[0]), ("defenseValue", values[1]), ("healthMaxValue", values[2]), ("attackSpeedValue", values[3]),
            ("attackRangeValue", values[4]), ("critRateValue", values[5]), ("critMultValue", values[6]),
            ("levelCostValue", Text("LevelCost", 0f, -200f)),
            ("characterSkeleton", B.Add<SkeletonGraphic>(B.UI("CharacterModel", t, new Vector2(-180f, 20f), new Vector2(300f, 340f)))),
            ("levelUpButton", B.Button("LevelUpButton", t, "升级", new Vector2(-120f, -150f), new Vector2(180f, 70f))),
            ("resetButton", B.Button("ResetButton", t, "重置", new Vector2(120f, -150f), new Vector2(180f, 70f))),
            ("closeButton", B.Button("CharDetailCloseButton", t, "X", new Vector2(320f, 360f), new Vector2(60f, 60f))),
            ("equipSlots", slots),
            ("unnecessaryEquipsContainer", unused));
    }

    /// <summary>The card guide: ally / enemy toggles, ten card slots, the chosen card's stats, text and model.</summary>
    private static CardGuidePopup Guide(Transform parent)
    {
        // A full-screen dim backdrop in fade mode holds the 1400 x 860 panel that all the contents
        // go into.
        var popup = Panel<CardGuidePopup>("CardGuidePopup", parent, Vector2.zero, B.ScreenSize, DimColor);
        var t = B.Image("Panel", popup.transform, Vector2.zero, new Vector2(1400f, 860f), PanelColor).transform;
        var group = B.Add<ToggleGroup>(B.UI("FactionToggles", t, new Vector2(-350f, 370f), new Vector2(500f, 80f)));
        // Every faction toggle belongs to the same group, 200 x 70 at y 0 of it.
        Toggle Faction(string name, string label, float x, bool on) => ToggleIn(group, name, label, new Vector2(x, 0f), new Vector2(200f, 70f), on);
        var content = B.UI("Content", t, new Vector2(-350f, 60f), new Vector2(1000f, 260f));
        // Two rows of five: x from -360 to 360 in steps of 180, y 70 and -70.
        for (var i = 0; i < 10; i++) GamePrefabs.Slot($"Slot ({i})", content.transform, new Vector2(-360f + 180f * (i % 5), 70f - 140f * (i / 5)));
        var values = new TextMeshProUGUI[StatNames.Length];
        for (var i = 0; i < StatNames.Length; i++)
        {
            // Stat rows go down 44 apart from y 160; labels at x 360, values at 560.
            B.Text($"Label ({i})", t, StatNames[i], new Vector2(360f, 160f - 44f * i), new Vector2(200f, 40f));
            values[i] = B.Text($"Stat ({i})", t, "", new Vector2(560f, 160f - 44f * i), new Vector2(200f, 40f));
        }
        var guide = B.Add<CardGuidePopup>(popup.gameObject,
            ("slotPrefab", Resources.Load<Transform>(GamePrefabs.CardSlot)),
            ("baseCardPrefab", Resources.Load<Card>(GamePrefabs.Card)),
            ("content", content),
            ("factionAllyToggle", Faction("AllyToggle", "友方", -110f, true)),
            ("factionEnemyToggle", Faction("EnemyToggle", "敌方", 110f, false)),
            ("statsTexts", values),
            ("descriptionText", B.Text("Description", t, "", new Vector2(-350f, -300f), new Vector2(1000f, 160f))),
            ("cardNameText", B.Text("CardName", t, "", new Vector2(460f, 360f), new Vector2(400f, 60f))),
            ("characterSkeleton", B.Add<SkeletonGraphic>(B.UI("CharacterModel", t, new Vector2(460f, 220f), new Vector2(300f, 200f)))));
        // The close button goes on the inner panel, near its top-right corner at (700, 430), not
        // on the full-screen root.
        CloseButton("GuideCloseButton", guide, new Vector2(660f, 390f), t);
        return guide;
    }

    /// <summary>Settings: FPS toggles (low, high, max in that order), switches, sliders and the three buttons.</summary>
    private static SettingPopup Setting(Transform parent)
    {
        // No background on the root; the ScreenDim child dims the screen instead.
        var popup = Panel<SettingPopup>("SettingPopup", parent, Vector2.zero, B.ScreenSize, null);
        B.Image("ScreenDim", popup.transform, Vector2.zero, B.ScreenSize, DimColor);
        var t = B.Image("Panel", popup.transform, Vector2.zero, new Vector2(900f, 860f), PanelColor).transform;
        B.Text("Title", t, "设置", new Vector2(0f, 380f), new Vector2(400f, 60f));
        TextMeshProUGUI Label(string text, float y) => B.Text("Label", t, text, new Vector2(-300f, y), new Vector2(220f, 50f));
        Label("帧率", 290f);
        var fps = B.Add<ToggleGroup>(B.UI("FpsToggles", t, new Vector2(120f, 290f), new Vector2(540f, 70f)));
        // Index 1 starts on, so the middle toggle, Toggle_FPS_high, is the initial choice.
        var fpsNames = new[] { ("Toggle_FPS_low", "30"), ("Toggle_FPS_high", "60"), ("Toggle_FPS_max", "144") };
        for (var i = 0; i < 3; i++)
        {
            // Toggles 180 apart at x -180, 0 and 180.
            ToggleIn(fps, fpsNames[i].Item1, fpsNames[i].Item2, new Vector2(-180f + 180f * i, 0f), new Vector2(160f, 64f), i == 1);
        }
        Label("界面缩放", 190f);
        // The scale runs from 0.5 to 1.5 starting at 1, matching the preset text beside it.
        var uiScale = SliderAt("UIScaleSlider", t, 190f, 0.5f, 1.5f, 1f);
        var uiScaleText = B.Text("UIScaleText", t, "1.00 倍", new Vector2(340f, 190f), new Vector2(160f, 50f));
        Label("显示血条", 90f);
        var healthBar = Switch("HealthBarToggle", t, new Vector2(60f, 90f));
        Label("显示伤害数字", -10f);
        var damageNumber = Switch("DamageNumberToggle", t, new Vector2(60f, -10f));
        Label("音乐音量", -110f);
        var music = SliderAt("MusicVolumeSlider", t, -110f, 0f, 1f, 1f);
        Label("音效音量", -210f);
        var sfx = SliderAt("SFXVolumeSlider", t, -210f, 0f, 1f, 1f);
        return B.Add<SettingPopup>(popup.gameObject,
            ("fpsToggleGroup", fps),
            ("displayDamageNumberToggle", damageNumber),
            ("displayHealthBarToggle", healthBar),
            ("uiScaleSlider", uiScale),
            ("uiScaleText", uiScaleText),
            ("restartButton", B.Button("RestartButton", t, "重新开始", new Vector2(-280f, -340f), new Vector2(220f, 80f))),
            ("homeButton", B.Button("HomeButton", t, "返回主页", new Vector2(0f, -340f), new Vector2(220f, 80f))),
            ("closeButton", B.Button("SettingCloseButton", t, "继续游戏", new Vector2(280f, -340f), new Vector2(220f, 80f))),
            ("musicVolumeSlider", music),
            ("sfxVolumeSlider", sfx));
    }

    /// <summary>Mission and ranking: a panel with a title and a close button.</summary>
    private static T SidePopup<T>(string name, Transform parent, string title) where T : DynamicUI
    {
        var popup = Panel<T>(name, parent, new Vector2(-300f, 0f), new Vector2(700f, 560f), PanelColor,
            DynamicUIType.Fly, new Vector2(-1400f, 0f));
        B.Text("Title", popup.transform, title, new Vector2(0f, 230f), new Vector2(400f, 60f));
        // The close button's name swaps "Popup" for "CloseButton", so MissionPopup gets
        // MissionCloseButton.
        CloseButton(name.Replace("Popup", "CloseButton"), popup, new Vector2(310f, 240f));
        return popup;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// A DynamicUI panel (on panel, else on a new UI object with a background of the given colour): its CanvasGroup,
    /// where it shows and, flying, where it hides; popups also play the pop sounds.
    /// </summary>
    private static T Panel<T>(string name, Transform parent, Vector2 position, Vector2 size, Color? color,
        DynamicUIType mode = DynamicUIType.Fade, Vector2? hidden = null, bool sounds = true, GameObject panel = null) where T : DynamicUI
    {
        // With panel given, position and size are used only for the show and hide fields.
        var go = panel ?? B.UI(name, parent, position, size);
        // Returns the CanvasGroup an object already has, as for ButtonPanel's button.
        B.Add<CanvasGroup>(go);
        if (color != null) B.Add<Image>(go).color = color.Value;
        // Both modes share one value, and without a hidden position the panel hides where it
        // shows. Callers' later Add<T> calls reuse this component.
        return B.Add<T>(go,
            ("displayMode", mode),
            ("hideMode", mode),
            ("posDisplay", position),
            ("posHidden", hidden ?? position),
            ("showStartSound", sounds ? Sfx(SoundName.SFX_pop_in) : new SoundGroup()),
            ("hideSound", sounds ? Sfx(SoundName.SFX_pop_out) : new SoundGroup()));
    }

    private static SoundGroup Sfx(SoundName name)
    {
        // SFXData is loaded on every call; a name without a mapping yields an empty SoundGroup.
        return Resources.Load<SoundData>("SO/Sounds/SFXData").soundsMappings.Find(m => m.name == name)?.sounds ?? new SoundGroup();
    }

    /// <summary>A close button at the top right of a popup, wired to its PopupHide.</summary>
    private static void CloseButton(string name, DynamicUI popup, Vector2 position, Transform parent = null)
    {
        // The "X" button is 60 x 60 and calls the popup's PopupHide; parent overrides where it
        // sits, as in the guide.
        B.Button(name, parent ?? popup.transform, "X", position, new Vector2(60f, 60f))
            .onClick.AddPersistentListener(popup, nameof(DynamicUI.PopupHide));
    }

    private static Toggle ToggleIn(ToggleGroup group, string name, string label, Vector2 position, Vector2 size, bool on)
    {
        var go = B.UI(name, group.transform, position, size);
        // The group and on state are written to the serialized fields themselves, as loaded scene
        // data would hold them; Build.Set finds them on Toggle's base types.
        var toggle = B.Add<Toggle>(go, ("m_Group", group), ("m_IsOn", on));
        toggle.targetGraphic = B.Add<Image>(go);
        B.Text("Label", go.transform, label, Vector2.zero, size);
        return toggle;
    }

    private static Slider SliderAt(string name, Transform parent, float y, float min, float max, float value)
    {
        var go = B.UI(name, parent, new Vector2(100f, y), new Vector2(360f, 40f));
        // Range and value are set the same way, so the value is stored as given.
        var slider = B.Add<Slider>(go, ("m_MinValue", min), ("m_MaxValue", max), ("m_Value", value));
        slider.targetGraphic = B.Add<Image>(go);
        return slider;
    }

    private static ToggleSwitch Switch(string name, Transform parent, Vector2 position)
    {
        var go = B.UI(name, parent, position, new Vector2(120f, 56f));
        B.Add<Image>(go);
        // The Image is the switch's background.
        return B.Add<ToggleSwitch>(go);
    }

    private static Canvas ScreenCanvas(string name, int sortingOrder)
    {
        var canvas = B.Canvas(name, sortingOrder);
        var scaler = canvas.GetComponent<CanvasScaler>();
        // The canvases scale from a 1920 x 1080 reference, the same size Build gives the canvas
        // and HUD rects.
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = B.ScreenSize;
        return canvas;
    }

    /// <summary>A world-space canvas at the origin, 100 canvas units a world unit; nothing on it takes the pointer.</summary>
    private static Canvas WorldCanvas(string name)
    {
        // 3600 x 1400 canvas units scaled by 0.01 make 36 x 14 world units, as wide as the map
        // box.
        var go = B.UI(name, null, Vector2.zero, new Vector2(3600f, 1400f));
        go.transform.localScale = Vector3.one * WorldCanvasScale;
        var canvas = B.Add<Canvas>(go);
        canvas.renderMode = RenderMode.WorldSpace;
        return canvas;
    }

    /// <summary>GameScene's UIAnimator entries: (delay after the previous one, show or hide, panel).</summary>
    private static Array Animators(params (float delay, bool show, DynamicUI ui)[] steps)
    {
        // Both nested types are non-public, so they are found by reflection; their fields are read
        // as public instance fields.
        const BindingFlags hidden = BindingFlags.NonPublic;
        var type = typeof(GameScene).GetNestedType("UIAnimator", hidden);
        var action = typeof(GameScene).GetNestedType("UIAction", hidden);
        // The array is typed with the nested type so it can be assigned to GameScene's field of
        // that array type.
        var array = Array.CreateInstance(type, steps.Length);
        for (var i = 0; i < steps.Length; i++)
        {
            var item = Activator.CreateInstance(type);
            type.GetField("delay").SetValue(item, steps[i].delay);
            // Enum.Parse turns the flag into the UIAction member named Show or Hide.
            type.GetField("action").SetValue(item, Enum.Parse(action, steps[i].show ? "Show" : "Hide"));
            type.GetField("dynamicUI").SetValue(item, steps[i].ui);
            array.SetValue(item, i);
        }
        return array;
    }

    #endregion
}
