using Characters.Common;
using Commons.CustomComponent;
using Items.BuffCards;
using Items.Cards;
using UI.Components;
using UnityEngine;
using UnityEngine.UI;
using B = Build;

/// <summary>
/// The UI prefabs GameScene holds and the game spawns or pools (Prefabs/UI/...): the card with its parts, its slot,
/// hand placeholder and no-mask marker, equipment, the buff card board, the inventory page and its slots, the flying
/// item icon, the damage number and the asset-change text.
/// </summary>
public static class GamePrefabs
{
    public const string Card = "Prefabs/UI/Card";
    public const string CardSlot = "Prefabs/UI/CardSlot";
    public const string CardPlaceholder = "Prefabs/UI/CardPlaceholder";
    public const string NoMaskCard = "Prefabs/UI/NoMaskCard";
    public const string Equipment = "Prefabs/UI/Equipment";
    public const string BuffCard = "Prefabs/UI/BuffCard";
    public const string InventoryPage = "Prefabs/UI/InventoryPage";
    public const string MovementAsset = "Prefabs/UI/MovementAsset";
    public const string DamageNumber = "Prefabs/UI/DamageNumber";
    public const string AssetChangeText = "Prefabs/UI/AssetChangeText";

    public static readonly Vector2 CardSize = new Vector2(160f, 100f);

    public static void Register()
    {
        EngineHost.RegisterPrefab(Card, CardPrefab);
        EngineHost.RegisterPrefab(CardSlot, () => Slot("CardSlot", null, Vector2.zero));
        EngineHost.RegisterPrefab(CardPlaceholder, () => B.UI("CardPlaceholder", null, Vector2.zero, CardSize));
        EngineHost.RegisterPrefab(NoMaskCard, NoMaskCardPrefab);
        EngineHost.RegisterPrefab(Equipment, () =>
        {
            var go = B.UI("Equipment", null, Vector2.zero, new Vector2(100f, 100f));
            B.Add<Image>(go);
            return B.Add<Equipment>(go).gameObject;
        });
        EngineHost.RegisterPrefab(BuffCard, BuffCardPrefab);
        EngineHost.RegisterPrefab(InventoryPage, () => Page("InventoryPage", null).gameObject);
        EngineHost.RegisterPrefab(MovementAsset, () => Plain(B.Image("MovementAsset", null, Vector2.zero, new Vector2(100f, 100f))).gameObject);
        EngineHost.RegisterPrefab(DamageNumber, () => B.Add<DamageText>(B.Object("DamageNumber")).gameObject);
        EngineHost.RegisterPrefab(AssetChangeText, () =>
        {
            var text = Plain(B.Text("AssetChangeText", null, "+ 0", Vector2.zero, new Vector2(200f, 60f)));
            return B.Add<AssetChangeText>(text.gameObject).gameObject;
        });
    }

    /// <summary>An empty place a card sits in (deck and guide grids).</summary>
    public static GameObject Slot(string name, Transform parent, Vector2 position)
    {
        return B.UI(name, parent, position, CardSize);
    }

    /// <summary>An inventory page: a CanvasGroup with 10 slots in two rows of five.</summary>
    public static CanvasGroup Page(string name, Transform parent)
    {
        var page = B.UI(name, parent, Vector2.zero, new Vector2(600f, 240f));
        for (var i = 0; i < 10; i++)
        {
            var slot = B.Image($"Slot ({i})", page.transform, new Vector2(-240f + 120f * (i % 5), 60f - 120f * (i / 5)),
                new Vector2(110f, 110f), new Color(0f, 0f, 0f, 0.2f));
            B.Add<InventorySlot>(slot.gameObject);
        }
        return B.Add<CanvasGroup>(page);
    }

    /// <summary>A graphic that the pointer passes through (markers and flying icons and texts).</summary>
    public static T Plain<T>(T graphic) where T : Graphic
    {
        graphic.raycastTarget = false;
        return graphic;
    }

    /// <summary>
    /// A card: the button on the root, the glow behind (hidden), the sheared card image, its price and the cooldown
    /// mask (hidden).
    /// </summary>
    private static GameObject CardPrefab()
    {
        var go = B.UI("Card", null, Vector2.zero, CardSize);
        B.Add<Button>(go);
        var glow = B.Image("Glow", go.transform, Vector2.zero, CardSize + new Vector2(16f, 16f), new Color(1f, 0.9f, 0.3f));
        glow.gameObject.SetActive(false);
        var image = B.Add<ShapeImage>(B.UI("CardImage", go.transform, Vector2.zero, CardSize));
        var price = B.Text("Price", go.transform, "0", new Vector2(40f, -30f), new Vector2(80f, 40f));
        var mask = B.Image("Mask", go.transform, Vector2.zero, CardSize, new Color(0f, 0f, 0f, 0.7f));
        mask.gameObject.SetActive(false);
        return B.Add<Card>(go, ("cardImage", image), ("priceText", Plain(price)), ("cardGlow", glow), ("cardMaskImage", mask)).gameObject;
    }

    /// <summary>The marker card placed on a cell: the card image without its mask, and its price.</summary>
    private static GameObject NoMaskCardPrefab()
    {
        var image = Plain(B.Add<ShapeImage>(B.UI("NoMaskCard", null, Vector2.zero, CardSize)));
        Plain(B.Text("Price", image.transform, "0", new Vector2(40f, -30f), new Vector2(80f, 40f)));
        return image.gameObject;
    }

    /// <summary>A buff card board: its image (clicking it selects the card), the selection glow and the count.</summary>
    private static GameObject BuffCardPrefab()
    {
        var go = B.UI("BuffCard", null, Vector2.zero, new Vector2(180f, 240f));
        var glow = B.Image("Glow", go.transform, Vector2.zero, new Vector2(196f, 256f), new Color(1f, 0.9f, 0.3f));
        var image = B.Image("Image", go.transform, Vector2.zero, new Vector2(180f, 240f));
        var count = B.Text("Count", go.transform, "拥有1张", new Vector2(0f, -140f), new Vector2(180f, 40f));
        var board = B.Add<BuffCard>(go, ("effectCardCount", Plain(count)), ("image", image), ("glow", B.Group(glow.gameObject, false)));
        B.Add<Button>(go).onClick.AddPersistentListener(board, nameof(Items.BuffCards.BuffCard.OnClick));
        return go;
    }
}
