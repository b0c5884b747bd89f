using System;
using System.Reflection;
using Characters.Allies;
using Characters.Common;
using Characters.Controller;
using Characters.Enemies;
using Commons.CustomComponent;
using Commons.Particles;
using Commons.Sounds;
using HighlightPlus;
using Items.Projectiles;
using Spine.Unity;
using UnityEngine;
using B = Build;

/// <summary>
/// The character prefabs (Prefabs/Characters/&lt;charId&gt;), the effect particles (Prefabs/Effects/&lt;EffectName&gt;) and
/// the projectile the ProjectileMoveAnimator pools (Prefabs/Projectiles/ProjectileBase). Registered before any data
/// that references them is loaded.
/// </summary>
public static class CharacterPrefabs
{
    public const string ProjectilePath = "Prefabs/Projectiles/ProjectileBase";

    /// <summary>Character height in world units (a grid cell is about 1.5 x 1.1).</summary>
    private const float Height = 1.4f;

    public static void Register()
    {
        // Effects first: characters reference them.
        foreach (EffectName name in Enum.GetValues(typeof(EffectName)))
        {
            EngineHost.RegisterPrefab("Prefabs/Effects/" + name, () => Effect(name));
        }
        EngineHost.RegisterPrefab(ProjectilePath, Projectile);

        Character<CXK_A1>("CXK_A1");
        Character<JG_A1>("JG_A1", c => c.breadSpawnLocalPos = new Vector2(0f, 1.2f));
        Character<GLB_A1>("GLB_A1", c => B.Add<GLB_A1>(c.gameObject,
            ("melonProjectile", Resources.Load<ProjectileSO>("SO/Projectiles/GLB_Melon")),
            ("characterFallSound", Sound("SFX_character_fall")),
            ("melonFallGroundSound", Sound("SFX_melon_fall_ground")),
            ("melonShootSound", Sound("SFX_melon_shoot"))));
        Character<LBW_A1>("LBW_A1", c =>
        {
            // The bean count above his head: digit sprites named after their digit.
            var beans = B.Add<SpriteNumber>(B.Object("BeanNumber", c.transform, c.gameObject.layer),
                ("maxDigits", 3), ("size", 0.25f), ("numberSprites", Digits("")));
            beans.transform.localPosition = new Vector3(0f, Height + 0.55f);
            B.Add<LBW_A1>(c.gameObject,
                ("projectile", Resources.Load<ProjectileSO>("SO/Projectiles/LBW_Cards")),
                ("beanNumberText", beans),
                ("luckyBuff", new BuffModifier { statsName = StatsType.CritRate, value = 0.2f, operation = ModifierOperation.Add }));
        });
        Character<SYG_A1>("SYG_A1", c => B.Add<SYG_A1>(c.gameObject,
            ("shapeshiftSound", Sound("SFX_mario_grow")),
            ("eagleFlySound", Sound("SFX_eagle_fly"))));
        Character<LHQ_E1>("LHQ_E1", c => B.Add<LHQ_E1>(c.gameObject,
            ("swordSwingSound", Sound("SFX_sword_swing")),
            ("swordHitEffectName", EffectName.Skill_SwordHItBlood),
            ("swordHitEffectOffset", new Vector2(-0.9f, 0.7f))));
        Character<Cheems_E1>("Cheems_E1", c => B.Set(c, "transformCharacterName", "BuffDoge_E1"));
        Character<BuffDoge_E1>("BuffDoge_E1", c => B.Add<BuffDoge_E1>(c.gameObject,
            ("shapeshiftSound", Sound("SFX_doge_shapeshift")),
            ("attackSound", Sound("SFX_doge_attack"))));
    }

    /// <summary>
    /// A character: the root (its side's layer, the Character component and the body circle the raycasts hit), the
    /// Spine skeleton, the shadow, the head and chest followers, the health bar and the clickable collider.
    /// </summary>
    private static void Character<T>(string id, Action<T> extra = null) where T : Character
    {
        EngineHost.RegisterPrefab("Prefabs/Characters/" + id, () =>
        {
            var isAlly = typeof(Ally).IsAssignableFrom(typeof(T));
            var layer = LayerMask.NameToLayer(isAlly ? "Ally" : "Enemy");
            var root = B.Object(id, null, layer);
            var body = B.Add<CircleCollider2D>(root);
            body.radius = 0.45f;
            body.isTrigger = true;

            var skeleton = B.Object("Skeleton", root.transform, layer);
            B.Add<SkeletonAnimation>(skeleton, ("skeletonDataAsset", Resources.Load<SkeletonDataAsset>("Spine/" + id)));
            var mesh = B.Add<MeshRenderer>(skeleton);
            mesh.localBounds = new Bounds(new Vector3(0f, Height / 2f), new Vector3(0.9f, Height));
            B.Add<HighlightEffect>(skeleton);

            var shadow = Renderer("Shadow", root.transform, Vector2.zero, Blank("Shadow", 100, 30, 0.5f), new Color(0f, 0f, 0f, 0.4f));
            shadow.transform.localScale = new Vector3(0.8f, 1f, 1f);
            B.Add<CharShadowFitter>(shadow.gameObject, ("skeletonRenderer", mesh));

            B.Object("HeadFollower", root.transform).transform.localPosition = new Vector3(0f, Height);
            B.Object("ChestFollower", root.transform).transform.localPosition = new Vector3(0f, Height * 0.55f);

            var bar = HealthBar(root.transform, layer, isAlly);
            var click = B.Object("Interaction", root.transform, LayerMask.NameToLayer("Clickable"));
            click.transform.localPosition = bar.transform.localPosition;
            var box = B.Add<BoxCollider2D>(click);
            box.size = new Vector2(1f, bar.transform.localPosition.y);
            box.offset = new Vector2(0f, -0.5f * box.size.y);
            box.isTrigger = true;
            B.Add<CharacterInteraction>(click, ("healthBar", bar));

            var character = B.Add<T>(root);
            extra?.Invoke(character);
            return root;
        });
    }

    /// <summary>
    /// The bar above the head: background, Fill (scaled by health), LevelFrame with two digits and the
    /// EquipSlotGroup of three slots (hidden by zero scale), coloured and placed by its OnValidate as the editor does.
    /// </summary>
    private static CharacterHealthBar HealthBar(Transform parent, int layer, bool isAlly)
    {
        var go = B.Object("HealthBar", parent, layer);
        go.transform.localPosition = new Vector3(0f, Height + 0.25f);
        Renderer("Background", go.transform, new Vector2(-0.5f, 0f), Blank("HealthBarBack", 100, 12, 0f), Color.black);
        var fill = Renderer("Fill", go.transform, new Vector2(-0.5f, 0f), Blank("HealthBarFill", 100, 12, 0f), Color.white);
        var frame = Renderer("LevelFrame", go.transform, new Vector2(-0.68f, 0f), Blank("LevelFrame", 30, 30, 0.5f), Color.white);
        var digits = new SpriteRenderer[2];
        for (var i = 0; i < 2; i++)
        {
            digits[i] = Renderer("Digit (" + i + ")", frame.transform, Vector2.zero, null, Color.white);
            digits[i].transform.localScale = new Vector3(0.12f, 0.12f, 1f);
        }
        var slots = B.Object("EquipSlotGroup", go.transform, layer);
        slots.transform.localPosition = new Vector3(0f, 0.22f);
        var icons = new SpriteRenderer[3];
        for (var i = 0; i < 3; i++)
        {
            var slot = B.Object("Slot (" + i + ")", slots.transform, layer);
            slot.transform.localPosition = new Vector3(-0.3f + 0.3f * i, 0f);
            slot.transform.localScale = Vector3.zero;
            icons[i] = Renderer("Icon", slot.transform, Vector2.zero, null, Color.white);
            icons[i].transform.localScale = new Vector3(0.25f, 0.25f, 1f);
        }
        var bar = B.Add<CharacterHealthBar>(go,
            ("healthBarOwner", isAlly ? CharacterType.Ally : CharacterType.Enemy),
            ("equipRenderers", icons),
            ("digitRenderers", digits),
            ("fillTrans", fill.transform),
            ("levelNumbers", Digits("Level_")));
        typeof(CharacterHealthBar).GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(bar, null);
        return bar;
    }

    /// <summary>
    /// An effect: a ParticleSystem that plays once on enable and, through Particle (which sets the Callback stop
    /// action), goes back to its pool when it stops.
    /// </summary>
    private static GameObject Effect(EffectName name)
    {
        var go = B.Object(name.ToString());
        var main = B.Add<ParticleSystem>(go).main;
        main.loop = false;
        main.duration = name == EffectName.UI_CellClick ? 0.5f : 1f;
        main.stopAction = ParticleSystemStopAction.Callback;
        B.Add<Particle>(go);
        return go;
    }

    /// <summary>The flying projectile: its sprite and its ground shadow, both moved by ProjectileEffect.</summary>
    private static GameObject Projectile()
    {
        var go = B.Object("ProjectileBase");
        var sprite = Renderer("Sprite", go.transform, Vector2.zero, null, Color.white);
        var shadow = Renderer("Shadow", go.transform, Vector2.zero, Blank("ProjectileShadow", 40, 12, 0.5f), new Color(0f, 0f, 0f, 0.4f));
        B.Add<Projectile>(go, ("spriteRenderer", sprite), ("shadow", shadow.transform));
        return go;
    }

    private static SpriteRenderer Renderer(string name, Transform parent, Vector2 position, Sprite sprite, Color color)
    {
        var go = B.Object(name, parent, parent.gameObject.layer);
        go.transform.localPosition = position;
        var renderer = B.Add<SpriteRenderer>(go);
        renderer.sprite = sprite;
        renderer.color = color;
        return renderer;
    }

    /// <summary>A blank sprite of w x h pixels at 100 ppu, pivoted at (pivotX, 0.5).</summary>
    private static Sprite Blank(string name, int w, int h, float pivotX)
    {
        var sprite = Sprite.Create(new Texture2D(w, h), new Rect(0f, 0f, w, h), new Vector2(pivotX, 0.5f));
        sprite.name = name;
        return sprite;
    }

    /// <summary>The digit sprites 0-9, Sprites/Numbers/&lt;prefix&gt;&lt;digit&gt;.</summary>
    private static Sprite[] Digits(string prefix)
    {
        var sprites = new Sprite[10];
        for (var i = 0; i < 10; i++) sprites[i] = Resources.Load<Sprite>("Sprites/Numbers/" + prefix + i);
        return sprites;
    }

    private static SoundGroup Sound(string clip)
    {
        return new SoundGroup
        {
            soundType = SoundType.Scene_SFX,
            audios = new[] { new Audio { clip = Resources.Load<AudioClip>("Audio/" + clip) } }
        };
    }
}
