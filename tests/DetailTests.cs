/*
 * Drives a running game through clicks and timed steps to check the character detail popup, the
 * inventory and equipment, and buff cards, then the level-cost, equip-limit and stat-modifier
 * rules behind them. Each test starts combat through the shared TestGame helpers, places allies,
 * and reads back UI text, component state and stats after each action. PlaceAndShow, InInventory
 * and Equip build on one another: Equip finds an item with InInventory and presses the equip
 * button, and the tests that call it first open a character's detail popup with PlaceAndShow.
 * Every test ends with NoErrors.
 */
using System.Linq;
using Characters.Common;
using Commons.Tools;
using Items.BuffCards;
using Manager;
using Spine.Unity;
using UI.Components;
using UI.Counter;
using UI.Popups;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestGame;

/// <summary>
/// J12-J14: character details and levels, inventory and equipment, buff cards; then the rules they rest on.
/// </summary>
public class DetailTests
{
    /// <summary>
    /// Places the JG_A1 ally and clicks its chest so the detail popup opens for it; the half-second
    /// step lets the popup settle before callers read it.
    /// </summary>
    private static Ally PlaceAndShow()
    {
        var jg = Place("JG_A1", 2, 3, 6f);
        EngineHost.ClickAt(jg.ChestPosition);
        Step(0.5f);
        return jg;
    }

    /// <summary>
    /// Counts only items in the InInventory state that sit directly under an InventorySlot, so
    /// items in that state held anywhere else are left out; a null name matches every item.
    /// </summary>
    private static Equipment[] InInventory(string name = null) => Object.FindObjectsOfType<Equipment>()
        .Where(e => e.state == EquipmentState.InInventory && e.transform.parent.GetComponent<InventorySlot>() != null
                    && (name == null || e.name == name)).ToArray();

    /// <summary>Clicks the first such item in the inventory, then the equip button.</summary>
    private static Equipment Equip(string name)
    {
        // First throws when no item of that name is left, so a missing item fails the test instead
        // of giving null.
        var item = InInventory(name).First();
        EngineHost.Click(item.gameObject);
        // J13 shows this button stays hidden until a character is chosen, so the callers here
        // press it with a character's detail popup already open.
        Click("EquipButton");
        Step(0.5f);
        return item;
    }

    [Fact]
    public void J12_CharacterDetails_ShowLevelUpResetCloseAndHideOnDeath()
    {
        StartCombat(3, 3f, 0f, 3f);
        var jg = PlaceAndShow();
        Assert.Same(jg, CharDetailPopup.ShowingCharacter);
        Assert.True(jg.GetComponentInChildren<HighlightPlus.HighlightEffect>().highlighted);
        Assert.Equal("面包师", Text("CharacterName"));
        Assert.Same(jg.animator.skeletonDataAsset, Find<SkeletonGraphic>("CharacterModel").skeletonDataAsset);
        Assert.Equal(("1", "10", "300/300", "10"), (Text("Level"), Text("AttackValue"), Text("HealthBarText"), Text("LevelCost")));

        Click("LevelUpButton");
        // Combat start leaves 100 exp here, so the level-1 cost of 10 leaves 90; level 2 then
        // costs 20.
        Assert.Equal(90, ExpCounterPopup.Count);
        Assert.Equal(("2", "21", "652/652", "20"), (Text("Level"), Text("AttackValue"), Text("HealthBarText"), Text("LevelCost")));
        Click("ResetButton");
        // Reset refunds 70% of the 10 spent: 90 + 7 = 97.
        Assert.Equal(97, ExpCounterPopup.Count);
        Assert.Equal(("1", "10"), (Text("Level"), Text("AttackValue")));

        Click("CharDetailCloseButton");
        Step(0.5f);
        Assert.False(Shows("CharDetailPopup"));
        Assert.Null(CharDetailPopup.ShowingCharacter);
        Assert.False(jg.GetComponentInChildren<HighlightPlus.HighlightEffect>().highlighted);

        EngineHost.ClickAt(jg.ChestPosition);
        Step(0.5f);
        Assert.True(Shows("CharDetailPopup"));
        // Killing the shown character closes its popup and clears ShowingCharacter, as the close
        // button does.
        jg.KillSelf();
        Step(0.5f);
        Assert.False(Shows("CharDetailPopup"));
        Assert.Null(CharDetailPopup.ShowingCharacter);
        NoErrors();
    }

    [Fact]
    public void J13_InventoryAndEquipment_PagesDetailEquipAndReturnOnDeath()
    {
        StartCombat(3, 3f, 0f, 3f);
        var jg = Place("JG_A1", 2, 3, 6f);
        var cxk = Place("CXK_A1", 5, 6, 6f);
        // A second set, added as combat start adds the first, fills a second page and shows it.
        foreach (var equip in SpawnFactory.SpawnAllEquip()) GameManager.Instance.inventoryPopup.AddEquip(equip);
        Click("InventoryButton");
        Step(0.5f);
        // Page (0) is the first page and the clone is the page made for the overflow; alpha 1
        // marks the page on show.
        var pages = new[] { Find<CanvasGroup>("Content/Page (0)"), Find<CanvasGroup>("Content/InventoryPage(Clone)") };
        Assert.Equal((0f, 1f), (pages[0].alpha, pages[1].alpha));
        // On the second page the NextPageButton is hidden and the LastPageButton shown; on the
        // first page it is the reverse.
        Assert.Equal((0f, 1f), (Find<CanvasGroup>("NextPageButton").alpha, Find<CanvasGroup>("LastPageButton").alpha));
        Click("LastPageButton");
        Assert.Equal((1f, 0f), (pages[0].alpha, pages[1].alpha));
        Assert.Equal((1f, 0f), (Find<CanvasGroup>("NextPageButton").alpha, Find<CanvasGroup>("LastPageButton").alpha));
        Click("NextPageButton");
        Assert.Equal((0f, 1f), (pages[0].alpha, pages[1].alpha));
        // Goes back to the first page so Slot (1) there can be clicked.
        Click("LastPageButton");

        Click("Page (0)/Slot (1)/Equip_IronSword");
        Step(0.5f);
        Assert.True(Find<InventorySlot>("Page (0)/Slot (1)").IsHighlightSlot);
        Assert.True(Shows("EquipDetailPopup"));
        Assert.Equal("Equip_IronSword", Find<Image>("EquipIcon").sprite.name);
        Assert.Equal(("铁剑", "攻击力 +20%\n", "一把普通的铁剑。"), (Text("EquipName"), Text("StatsDescription"), Text("EquipDescription")));
        // Scale zero keeps the equip button hidden until a character is chosen.
        Assert.Equal(Vector3.zero, Find("EquipButton").transform.localScale);

        // The detail popup now covers the character: it is clicked where it takes clicks.
        EngineHost.Click(jg.GetComponentInChildren<CharacterInteraction>().gameObject);
        Step(0.5f);
        Assert.Equal(Vector3.one, Find("EquipButton").transform.localScale);
        Click("EquipButton");
        Step(0.5f);
        var sword = Assert.Single(jg.equipManager.EquipList);
        Assert.Equal("EquipSlot (0)", sword.transform.parent.parent.name);
        // The iron sword adds 20% of the base attack: 10 x 1.2 = 12.
        Assert.Equal("12", Text("AttackValue"));
        Assert.Equal("Equip_IronSword", jg.healthBar.transform.Find("EquipSlotGroup/Slot (0)/Icon").GetComponent<SpriteRenderer>().sprite.name);
        Assert.False(Shows("EquipDetailPopup"));
        // Six items from combat start and six added make 12; equipping one leaves 11.
        Assert.Equal(11, InInventory().Length);
        // The items after the sword move up one slot, so the telescope now fills Slot (1).
        Assert.Equal("Equip_Telescope", Find("Page (0)/Slot (1)").transform.GetChild(0).name);

        jg.KillSelf();
        // Four seconds lets the death send the sword back to the inventory, where it joins the
        // second sword, making two.
        Step(4f);
        Assert.Empty(jg.equipManager.EquipList);
        Assert.Equal(12, InInventory().Length);
        Assert.Equal(2, InInventory("Equip_IronSword").Length);
        Click("Equip_CritGloves");
        Step(0.5f);
        // Each stat line ends with a newline, the last one included.
        Assert.Equal("暴击率 +15%\n暴击倍率 +50%\n", Text("StatsDescription"));

        // Two items onto another ally empty the second page, which is parked; the next drop takes it back and the arrows follow.
        foreach (var equip in new[] { InInventory("Equip_IronSword")[0], InInventory("Equip_Telescope")[0] })
        {
            Assert.True(cxk.equipManager.AddEquip(equip));
            // Each item goes straight to the other ally's equip manager, with the event raised by
            // hand in place of the equip button.
            GlobalEvents.NotifyOnEquipAddedToCharacter(equip);
        }
        Step(0.5f);
        GameManager.Instance.inventoryPopup.AddEquip(SpawnFactory.SpawnEquipByRandom());
        // The new item lands on the second page, so the arrows again show it as current: next
        // hidden, last shown.
        Assert.Equal((0f, 1f), (Find<CanvasGroup>("NextPageButton").alpha, Find<CanvasGroup>("LastPageButton").alpha));
        NoErrors();
    }

    [Fact]
    public void J14_BuffCards_BoardCountDetailAndModifiersOnPresentAndLaterAllies()
    {
        StartCombat(2, 3f, 0f, 3f);
        // Combat start puts one card on the board, the ally-attack card.
        var board = Find<BuffCard>("BuffCardPopup/Content/BuffCard(Clone)");
        Assert.Equal("BuffCard_AllyAttack", board.data.buffCardId);
        Click("BuffCardButton");
        Step(0.5f);
        Assert.Equal("拥有1张", Text("BuffCard(Clone)/Count"));
        Click("BuffCard(Clone)");
        Step(0.5f);
        Assert.True(Shows("BuffCardDetailPopup"));
        Assert.Equal(("同仇敌忾", "我方所有角色攻击力提升10%。"), (Text("EffectName"), Text("EffectDescription")));
        Click("BuffCardCloseButton");
        Step(0.5f);
        Assert.False(Shows("BuffCardDetailPopup"));

        var jg = Place("JG_A1", 2, 3, 6f);
        // One card adds 10% of the base attack: 10 x 1.1 = 11.
        Assert.Equal(11f, jg.stats.AttackOrigin, 3);
        // Adding the same card again raises its count instead of making a second board card.
        GameManager.Instance.buffCardPopup.AddBuffCard(board);
        Assert.Single(Object.FindObjectsOfType<BuffCard>(), b => b.transform.parent.name == "Content");
        Assert.Equal("拥有2张", Text("BuffCard(Clone)/Count"));
        // Two copies give 10 x (1 + 0.1 + 0.1) = 12, applied to the ally already placed.
        Assert.Equal(12f, jg.stats.AttackOrigin, 3);
        var glb = Place("GLB_A1", 4, 6, 6f);
        // An ally placed after the cards arrive gets their modifiers as well.
        Assert.Equal(48f, glb.stats.AttackOrigin, 3);
        NoErrors();
    }

    [Fact]
    public void LevelUp_CostsPriceFifthTimesLevel_StopsAt18_ResetRefunds70PercentOnceAndUnequips()
    {
        StartCombat(3, 3f, 0f, 3f);
        var jg = PlaceAndShow();
        var levelUp = Find<Button>("LevelUpButton");
        // Not enough exp for the first level (50 / 5 x 1): the button is off and spends nothing.
        ExpCounterPopup.Instance.AddExp(-95);
        Assert.False(levelUp.interactable);
        Click("LevelUpButton");
        Assert.Equal((1, 5), (jg.stats.Level, ExpCounterPopup.Count));

        ExpCounterPopup.Instance.AddExp(3000);
        Assert.True(levelUp.interactable);
        // Twenty clicks go past the cap, so the level stops at 18 and the extra clicks spend
        // nothing.
        for (var i = 0; i < 20; i++) Click("LevelUpButton");
        // Levels 1 to 17 cost 10 x level: 1530 in all.
        Assert.Equal((18, 3005 - 1530), (jg.stats.Level, ExpCounterPopup.Count));
        Assert.False(levelUp.interactable);

        Click("InventoryButton");
        // The inventory must be open for Equip to find and click the sword.
        Equip("Equip_IronSword");
        Click("ResetButton");
        // Reset refunds 70% of the 1530 spent, which is 1071, and takes the sword off.
        Assert.Equal((1, 3005 - 1530 + 1071), (jg.stats.Level, ExpCounterPopup.Count));
        Assert.Equal("10", Text("AttackValue"));
        Assert.Empty(jg.equipManager.EquipList);
        // A second reset at level 1 refunds nothing.
        Click("ResetButton");
        Assert.Equal(3005 - 1530 + 1071, ExpCounterPopup.Count);
        Step(1f);
        // After a second the sword is back, and the inventory again holds the six items from
        // combat start.
        Assert.Equal(6, InInventory().Length);
        NoErrors();
    }

    [Fact]
    public void Equip_AtMostThree_UniqueItemsOnce_StatsFollow()
    {
        StartCombat(3, 3f, 0f, 3f);
        // Adds six more items, so several kinds exist twice and 12 items are held in all.
        foreach (var equip in SpawnFactory.SpawnAllEquip()) GameManager.Instance.inventoryPopup.AddEquip(equip);
        var jg = PlaceAndShow();
        Click("InventoryButton");
        Step(0.5f);

        Equip("Equip_ThornArmor");
        var second = Equip("Equip_ThornArmor");
        // A unique item is refused a second time: it stays in the inventory and its detail stays open.
        Assert.Equal(EquipmentState.InInventory, second.state);
        Assert.True(Shows("EquipDetailPopup"));
        Equip("Equip_IronSword");
        Equip("Equip_IronSword");
        // The thorn armour and two swords fill all three places.
        Assert.Equal(3, jg.equipManager.EquipList.Count);
        // A fourth item is refused and stays in the inventory.
        Assert.Equal(EquipmentState.InInventory, Equip("Equip_WindBoots").state);
        // 12 items less the three equipped leaves 9.
        Assert.Equal(9, InInventory().Length);

        // Two swords add 20% of the base attack each; the armour adds flat defence and health.
        Assert.Equal(("14", "40", "400"), (Text("AttackValue"), Text("DefenseValue"), Text("HealthMaxValue")));
        Assert.Equal("400/400", Text("HealthBarText"));
        NoErrors();
    }

    [Fact]
    public void Stats_ModifiersApplyByPriorityThenOperation_FlooredAtZero()
    {
        StartCombat(3, 3f, 0f, 3f);
        var stats = Place("JG_A1", 2, 3, 6f).stats;
        var buffAdd = new BuffModifier { statsName = StatsType.Attack, value = 5f, operation = ModifierOperation.Add };
        var current = new EquipmentModifier { statsName = StatsType.Attack, value = 0.5f, operation = ModifierOperation.CurrentMultIncrease };
        // With no operation given, this modifier adds a share of the base value, as the 23 below
        // shows.
        var baseMult = new EquipmentModifier { statsName = StatsType.Attack, value = 0.2f };
        // Equipment (priority 1) before buffs (3), whatever the order they come in: 10 x 1.5 + 5.
        stats.MergeModifiers(buffAdd);
        stats.MergeModifiers(current);
        Assert.Equal(20f, stats.AttackOrigin, 3);
        // Within a priority: add, then a share of the base, then a share of the current value: (10 + 2) x 1.5 + 5.
        stats.MergeModifiers(baseMult);
        Assert.Equal(23f, stats.AttackOrigin, 3);
        var cut = new BuffModifier { statsName = StatsType.Attack, value = -50f, operation = ModifierOperation.Add };
        stats.MergeModifiers(cut);
        // (10 + 2) x 1.5 + 5 - 50 = -27, which is floored to 0.
        Assert.Equal(0f, stats.AttackOrigin);
        var fixedValue = new BuffModifier { statsName = StatsType.Attack, value = 7f, operation = ModifierOperation.Override };
        stats.MergeModifiers(fixedValue);
        // Override sets the value outright, whatever the other modifiers give.
        Assert.Equal(7f, stats.AttackOrigin);
        // Splitting off every merged modifier brings attack back to the base of 10.
        stats.SplitModifiers(new StatsModifier[] { buffAdd, current, baseMult, cut, fixedValue });
        Assert.Equal(10f, stats.AttackOrigin);
        NoErrors();
    }
}
