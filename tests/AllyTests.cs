/*
 * Drives the running game through the statically imported TestGame helpers. Each test starts a
 * combat or enters the game, places allies from hand cards by click, drag, Place or SpawnAlly, and
 * spawns enemies with SpawnFactory. It then advances simulated time with Step or Until and asserts
 * on positions, bread, card states, buffs, animation states and projectiles. Walk, Passes, EnemyAt
 * and Flying are shared helpers for sampling an ally's path, putting an LHQ_E1 enemy on a row and
 * listing live projectiles. State lives in singletons such as PoolManager.Instance,
 * BreadCounterPopup and CellManager, and one test fixes Random.InitState so its rolls repeat.
 * Every test ends with NoErrors.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Characters.Common;
using Characters.Controller;
using Commons.CustomComponent;
using Commons.Tools;
using Items.Cards;
using Items.Projectiles;
using Items.SkillEffects;
using Manager;
using UI;
using UI.Counter;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;
using static TestGame;

/// <summary>
/// J7-J8: placing allies from the hand in combat, and the five allies' abilities.
/// </summary>
public class AllyTests
{
    /// <summary>Steps frame by frame, keeping the ally's positions.</summary>
    private static List<Vector2> Walk(Character ally, float seconds)
    {
        // One position per 1/60 s step, taken after the step; 6 s gives about 360 samples, and
        // float build-up of 1/60 can add one more.
        var path = new List<Vector2>();
        for (var t = 0f; t < seconds; t += 1 / 60f)
        {
            Step(1 / 60f);
            path.Add(ally.position2D);
        }
        return path;
    }

    /// <summary>
    /// The 0.1 tolerance only catches a point reliably while the ally moves less than about 0.2
    /// units per frame; faster, a point between two samples can be missed.
    /// </summary>
    private static bool Passes(List<Vector2> path, Vector2 point) => path.Any(p => Vector2.Distance(p, point) < 0.1f);

    /// <summary>
    /// The y comes from the pointPos of column 0 of that row, so the enemy stands on the row's line
    /// at any x given.
    /// </summary>
    private static Enemy EnemyAt(float x, int row) =>
        SpawnFactory.SpawnEnemyInPosition(new Vector2(x, CellManager.GetCell(row, 0).pointPos.y), "LHQ_E1");

    /// <summary>
    /// Recomputed on each read; GetComponentsInChildren skips inactive objects, so recycled
    /// projectiles drop out.
    /// </summary>
    private static Projectile[] Flying => PoolManager.Instance.GetComponentsInChildren<Projectile>();

    [Fact]
    public void J7_PlaceAnAlly_SelectThenClickACellOrDragOntoOne()
    {
        StartCombat();
        // The combat starts with 200 bread.
        Assert.Equal(200, BreadCounterPopup.Count);
        var jg = HandCard("JG_A1");
        EngineHost.Click(jg.gameObject);
        // 0.4 s lets the tips panel fade fully in.
        Step(0.4f);
        Assert.Equal("点击格子使角色进入", Text("Tips/TipsText"));
        Assert.Equal(1f, Find<CanvasGroup>("Tips").alpha);
        Assert.NotNull(Find("GridGuide"));
        Assert.True(PoolManager.Instance.allyUnits.GetComponent<SortingGroup>().enabled);
        Assert.True(jg.isGlow);
        // While one card is selected, the others take no clicks.
        Assert.False(HandCard("CXK_A1").IsEnable);

        var cell = CellManager.GetCell(1, 3);
        // Clicking the cell's world position places the ally; JG costs 50 bread, so 200 becomes
        // 150.
        EngineHost.ClickAt(cell.transform.position);
        var ally = Assert.IsAssignableFrom<Ally>(cell.allyOwner);
        Assert.Equal("JG_A1", ally.charId);
        Assert.True(cell.isActive);
        Assert.Equal(GameManager.Instance.markCardsParent, cell.shapeCard.transform.parent);
        Assert.Equal(150, BreadCounterPopup.Count);
        Assert.Equal(CardState.Cooling, jg.cardState);
        Assert.False(jg.IsEnable);
        Assert.True(HandCard("CXK_A1").IsEnable);
        // The ally appears at the spawn point, not on its cell, and walks there.
        Assert.Equal(GameManager.AllySpawnPosition, ally.position2D);

        // Once the placement ends, the tips fade out, the grid guide goes and the allies' sorting
        // group is turned off again.
        var path = Walk(ally, 6f);
        Assert.Equal(0f, Find<CanvasGroup>("Tips").alpha);
        Assert.Null(Find("GridGuide"));
        Assert.False(PoolManager.Instance.allyUnits.GetComponent<SortingGroup>().enabled);
        // A point left of cell (1, 0): half the cell width plus 0.4 further left and 0.15 down.
        var firstCell = CellManager.GetCellPosition(1, 0) + new Vector2(-0.4f - CellManager.GetCellWidth(1) / 2, -0.15f);
        Assert.True(Passes(path, GameManager.HouseDoorPosition));
        Assert.True(Passes(path, firstCell));
        // The ally crosses the door's x before the first cell's x, so it goes through the door
        // first.
        Assert.True(path.FindIndex(p => p.x > GameManager.HouseDoorPosition.x) < path.FindIndex(p => p.x > firstCell.x));
        Assert.True(ally.animator.isReached);
        // Assert.Equal compares through the exact Vector2.Equals, not the approximate ==, so the
        // ally must stop exactly on pointPos.
        Assert.Equal(cell.pointPos, ally.position2D);

        // The cooldown over, the card comes back; an occupied cell refuses it.
        Step(2f);
        // By 8 s after placing, the cooldown has ended.
        Assert.Equal(CardState.Ready, jg.cardState);
        Assert.True(jg.IsEnable);
        EngineHost.Click(jg.gameObject);
        // A second click on the occupied cell keeps the same ally, and the card stays selected
        // until it is clicked again.
        EngineHost.ClickAt(cell.transform.position);
        Assert.Same(ally, cell.allyOwner);
        Assert.Single(PoolManager.Instance.ActiveAllies);
        Assert.True(jg.isGlow);
        EngineHost.Click(jg.gameObject);
        Assert.False(jg.isGlow);

        // Dragging a card onto a free cell places it too.
        var bread = BreadCounterPopup.Count;
        var glb = HandCard("GLB_A1");
        // The drag starts from the card's screen point turned into world space.
        var from = Camera.main.ScreenToWorldPoint(EngineHost.ScreenPointOf(glb.gameObject));
        var target = CellManager.GetCell(3, 2);
        EngineHost.Drag(from, target.transform.position);
        Assert.Equal("GLB_A1", target.allyOwner.charId);
        Assert.True(target.shapeCard.gameObject.activeSelf);
        // GLB costs 150; bread is read just before, as JG may have baked some during the walk.
        Assert.Equal(bread - 150, BreadCounterPopup.Count);
        Assert.Equal(CardState.Cooling, glb.cardState);

        // Short of bread, the dearer cards grey out and take no clicks.
        var syg = HandCard("SYG_A1");
        // The GLB drag left less bread than SYG's price.
        Assert.True(BreadCounterPopup.Count < syg.cardPrice);
        Assert.False(syg.IsEnable);
        EngineHost.Click(syg.gameObject);
        Assert.False(syg.isGlow);

        // An item's details open, their Equip button, hidden at scale 0, takes no click meant for a cell.
        BreadCounterPopup.Instance.AddBread(50);
        Click("InventoryButton");
        Click("Equip_IronSword");
        // The click that lands on the Equip button's area must still reach the cell: Place returns
        // the new ally.
        Assert.NotNull(Place("JG_A1", 5, 0));
        NoErrors();
    }

    [Fact]
    public void J8_CxkBuffsAlliesInAdjacentCells_RefreshedNotStacked()
    {
        StartCombat();
        // 1000 bread pays for all three allies.
        BreadCounterPopup.Instance.AddBread(1000);
        var cxk = Place("CXK_A1", 2, 3);
        // Same row, next column: an adjacent cell.
        var near = Place("JG_A1", 2, 4);
        // Two rows away: not adjacent.
        var far = Place("GLB_A1", 4, 3);
        // Base stats, read before any pulse.
        float attack = near.stats.AttackOrigin, speed = near.stats.AttSpeed, farAttack = far.stats.AttackOrigin;
        Step(5f);
        Assert.True(near.buff.ContainsBuff("CXK_1A_BUFF"));
        // Both stats rise by 20%, checked to 3 decimals.
        Assert.Equal(attack * 1.2f, near.stats.AttackOrigin, 3);
        Assert.Equal(speed * 1.2f, near.stats.AttSpeed, 3);
        Assert.False(far.buff.ContainsBuff("CXK_1A_BUFF"));
        Assert.Equal(farAttack, far.stats.AttackOrigin);
        // CXK does not buff itself.
        Assert.False(cxk.buff.ContainsBuff("CXK_1A_BUFF"));

        // Past the 6 s the first pulse gave, later pulses have refreshed the buff without stacking it.
        Step(6.5f);
        Assert.True(near.buff.ContainsBuff("CXK_1A_BUFF"));
        // Still × 1.2 and not × 1.44: refreshed, not stacked.
        Assert.Equal(attack * 1.2f, near.stats.AttackOrigin, 3);

        // With CXK gone, the last pulse runs out.
        cxk.KillSelf();
        // Seven seconds is longer than the 6 s a pulse lasts.
        Step(7f);
        Assert.False(near.buff.ContainsBuff("CXK_1A_BUFF"));
        Assert.Equal(attack, near.stats.AttackOrigin, 3);
        NoErrors();
    }

    [Fact]
    public void J8_BakerDyingSquattingAtItsCell_PlaysTheSquatDeath()
    {
        StartCombat();
        var jg = Place("JG_A1", 1, 3);
        // Squatting means Prepare after reaching its cell.
        Until(() => jg.animator.AnimState == AnimState.Prepare && jg.animator.isReached, 10f);
        jg.KillSelf();
        // Reads the private animation name by reflection; if the field is renamed, GetField
        // returns null and the next line throws.
        var name = typeof(AnimationController).GetField("_curAnimName", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Equal("baker/squat/death", name.GetValue(jg.animator));
        NoErrors();
    }

    [Fact]
    public void J8_CxkIdleAtItsCell_BuffsAgainOnceUnblocked()
    {
        StartCombat();
        BreadCounterPopup.Instance.AddBread(1000);
        var cxk = Place("CXK_A1", 2, 3, 6f);
        // CXK must already stand at its cell when Place returns.
        Assert.True(cxk.animator.isReached);
        // An enemy in front on the frame it arrives sends it to Idle at its cell.
        var enemy = EnemyAt(cxk.position2D.x + 1.5f, 2);
        Step(0.3f);
        // Forced to Idle to hold it there while the enemy stands in front.
        cxk.animator.SetAnimState(AnimState.Idle);
        Step(1f);
        Assert.Equal(AnimState.Idle, cxk.animator.AnimState);
        enemy.DestroyCharacter();
        Step(1f);
        // Within 1 s of the enemy being pooled, CXK is back in Action.
        Assert.Equal(AnimState.Action, cxk.animator.AnimState);
        // An ally placed later in an adjacent cell gets the buff, so pulses have resumed.
        var near = Place("JG_A1", 2, 2);
        Until(() => near.buff.ContainsBuff("CXK_1A_BUFF"), 10f);
        NoErrors();
    }

    [Fact]
    public void J8_JgBakesBreadThatFliesToTheCounter()
    {
        StartCombat();
        var jg = Place("JG_A1", 1, 3);
        var bread = BreadCounterPopup.Count;
        // Action is the baking state.
        Until(() => jg.animator.AnimState == AnimState.Action, 15f);
        Step(0.2f);
        // Single also checks that exactly one flying bread icon exists.
        var icon = Object.FindObjectsOfType<Image>().Single(i => i.name.StartsWith("MovementAsset_"));
        // The bread is only counted once the icon arrives and deactivates.
        Assert.Equal(bread, BreadCounterPopup.Count);
        Until(() => !icon.gameObject.activeSelf, 3f);
        // Each baked bread adds 25.
        Assert.Equal(bread + 25, BreadCounterPopup.Count);
        NoErrors();
    }

    [Fact]
    public void J8_GlbLobsMelonsAtEnemiesInRange_AMelonWhoseTargetDiedHitsNothing()
    {
        StartCombat();
        var glb = Place("GLB_A1", 4, 2);
        // Two LHQs on row 4, half a unit apart: a target and a splash victim.
        var enemy = EnemyAt(9f, 4);
        var neighbour = EnemyAt(9.5f, 4);
        Step(4f);
        Assert.NotEqual(AnimState.Action, glb.animator.AnimState);
        // In the first 4 s GLB is not in Action and nothing flies.
        Assert.Empty(Flying);

        Until(() => Flying.Length > 0, 6f);
        // The first melon is still in flight: no damage yet.
        Assert.Equal(0f, enemy.stats.LostHealth);
        Until(() => enemy.stats.LostHealth > 0f, 3f);
        // The splash 0.5 away takes GLB's attack halved by the falloff, then cut by defence.
        var splash = glb.stats.AttackOrigin * 0.5f * 100f / (100f + neighbour.stats.Defense);
        // Worked case: attack 40 and defence 25 give 40 × 0.5 × 100 / 125 = 16, accepted between
        // 15.2 and 16.8.
        Assert.InRange(neighbour.stats.LostHealth, splash * 0.95f, splash * 1.05f);

        // The next melon's target dies in flight (and GLB with it, so no other melon follows):
        // it lands on nothing, sparing the neighbour.
        Until(() => Flying.Length > 0, 3f);
        // The target dies while the next melon is in the air.
        enemy.KillSelf();
        glb.KillSelf();
        var lost = neighbour.stats.LostHealth;
        Until(() => Flying.Length == 0, 3f);
        // The neighbour's lost health must not change once the melon is gone.
        Assert.Equal(lost, neighbour.stats.LostHealth);
        // No explosion particle is spawned for a melon that hits nothing.
        Assert.Null(Find("ParticleSystems/Skill_MelonExplosion"));
        NoErrors();
    }

    [Fact]
    public void Melons_AnOwnerPolicyFirstLeavesTheHitOnTheTarget_TheSplashHitsEachEnemyOnceWithItsFalloff()
    {
        StartCombat(6);
        // A melon that first guards its thrower, then hits with the damage it was thrown with.
        var melon = Resources.Load<ProjectileSO>("SO/Projectiles/GLB_Melon").effects[0];
        // Resources.Load hands back the shared asset, so these edits apply to every GLB melon
        // thrown later in the run.
        var hit = melon.policyDatas[0];
        hit.referenceStats = ReferenceStatType.Damage;
        // The guard buffs only its thrower, with no area effect.
        var guard = new ProjectileEffect.PolicyData { policyType = PolicyType.Buff, modifierTarget = PolicyTarget.Owner,
            modifierStatsName = "防御力", value = 0.5f, operation = Operation.FixedValue, duration = 5f, isAreaEffect = false };
        // Guard first: a policy aimed at the owner must not pull the damage onto GLB.
        melon.policyDatas = new[] { guard, hit };
        var glb = Place("GLB_A1", 4, 2);
        var defence = glb.stats.Defense;
        var far = EnemyAt(9.8f, 4);
        var near = EnemyAt(9.5f, 4);
        // The target at 9; the others are 0.5 and 0.8 away.
        var enemy = EnemyAt(9f, 4);
        Until(() => enemy.stats.LostHealth > 0f, 12f);

        void Took(Enemy e, float share)
        {
            // Worked case: attack 40, share 0.5 and defence 25 give 40 × 0.5 × 100 / 125 = 16,
            // accepted within ±5%.
            var damage = glb.stats.AttackOrigin * share * 100f / (100f + e.stats.Defense);
            Assert.InRange(e.stats.LostHealth, damage * 0.95f, damage * 1.05f);
        }
        Took(enemy, 1f);
        // Both splashed enemies are at least half the radius away: the falloff halves the damage.
        Took(near, 0.5f);
        Took(far, 0.5f);
        // GLB takes none of the hit, yet its defence rose from the guard.
        Assert.Equal(0f, glb.stats.LostHealth);
        Assert.True(glb.stats.Defense > defence);
        NoErrors();
    }

    [Fact]
    public void J8_LbwThrowsCardVolleys_JokersGiveBeansAndLuck_NoBeansKillsHim()
    {
        StartCombat();
        var lbw = Place("LBW_A1", 0, 2);
        // The sprite number shows the beans as a count followed by the 万 sign.
        var beans = lbw.GetComponentInChildren<SpriteNumber>();
        // Seed 4 fixes the jokers' rolls.
        Random.InitState(4);
        Enemy enemy = null;
        // The first entry holds the starting 20 beans and crit rate.
        var seen = new List<(int beans, float crit)> { (20, lbw.stats.CritRate) };
        Assert.Equal("20万", beans.Number);
        // At most 60 s of frames, stopping once LBW dies.
        for (var frame = 0; frame < 60 * 60 && !lbw.isDeath; frame++)
        {
            // A fresh enemy whenever the last is gone, so LBW always has a target.
            if (enemy == null || enemy.isDeath) enemy = EnemyAt(2.5f, 0);
            Step(1 / 60f);
            // "0" comes without the 万 sign; "25万" parses to 25.
            var count = beans.Number == "0" ? 0 : int.Parse(beans.Number.TrimEnd('万'));
            // Logs only changes in the count, each with the crit rate at that moment.
            if (count != seen[^1].beans) seen.Add((count, lbw.stats.CritRate));
        }
        // Pairs each entry with the one before: (20, 0.1) then (25, 0.3) gives a change of +5 and
        // a luck of +0.2.
        var steps = seen.Skip(1).Select((s, i) => (change: s.beans - seen[i].beans, luck: s.crit - seen[i].crit)).ToList();
        // Every change is exactly 5 beans, up or down.
        Assert.All(steps, s => Assert.Equal(5, System.Math.Abs(s.change)));
        Assert.All(steps.Where(s => s.change < 0), s => Assert.Equal(0f, s.luck));
        // Some gains leave the crit rate alone; others raise it by 0.2.
        Assert.Contains(steps, s => s.change > 0 && s.luck == 0f);
        Assert.Contains(steps, s => s.change > 0 && System.Math.Abs(s.luck - 0.2f) < 1e-4f);
        Assert.True(lbw.isDeath);
        // LBW dies with the count at 0.
        Assert.Equal(0, seen[^1].beans);
        NoErrors();
    }

    [Fact]
    public void J8_SygEagleGrabsAnEnemyCarriesItBackAndDropsIt()
    {
        StartCombat();
        var syg = Place("SYG_A1", 5, 2);
        var enemy = EnemyAt(2f, 5);
        // Restrained means the eagle has grabbed it.
        Until(() => enemy.animator.AnimState == AnimState.Restrained, 12f);
        var grabbed = enemy.position2D;
        Assert.Equal(0f, enemy.stats.LostHealth);
        var path = new List<Vector2>();
        // Samples up to 300 frames (5 s) while it is carried.
        while (enemy.animator.AnimState == AnimState.Restrained && path.Count < 300)
        {
            Step(1 / 60f);
            path.Add(enemy.position2D);
        }
        // Carried more than 3 units right and more than 1 up.
        Assert.True(path.Max(p => p.x) > grabbed.x + 3f);
        Assert.True(path.Max(p => p.y) > grabbed.y + 1f);
        // Dropped back on its row's line, to 3 decimals.
        Assert.Equal(enemy.currentCell.pointPos.y, enemy.position2D.y, 3);
        Assert.True(enemy.stats.LostHealth > 0f);
        // The eagle returns to Idle within 5 s.
        Until(() => syg.animator.AnimState == AnimState.Idle, 5f);
        NoErrors();
    }

    [Fact]
    public void J8_LbwWithNoEnemyLeft_StopsThrowingAndIdles()
    {
        EnterGame();
        Step(4f);
        // Spawned straight from a card found by name, without the hand or bread.
        var lbw = SpawnFactory.SpawnAlly(Find<Card>("Card_拉布文"), CellManager.GetCell(0, 2));
        var enemy = EnemyAt(2.5f, 0);
        Until(() => lbw.animator.AnimState == AnimState.Action, 10f);
        // The only enemy on the field is pooled.
        enemy.DestroyCharacter();
        // Within 1 s of losing its only enemy, LBW goes to Idle.
        Step(1f);
        Assert.Equal(AnimState.Idle, lbw.animator.AnimState);
        NoErrors();
    }

    [Fact]
    public void J8_SygDyingInFlight_DropsWhatItCarriesAndStaysDead()
    {
        StartCombat();
        BreadCounterPopup.Instance.AddBread(1000);
        var carrier = Place("SYG_A1", 5, 2);
        var carried = EnemyAt(2f, 5);
        // A second SYG spawned directly on row 3, beside the one placed from the hand.
        var returner = SpawnFactory.SpawnAlly(HandCard("SYG_A1"), CellManager.GetCell(3, 2));
        var dropped = EnemyAt(2f, 3);
        // Killed while carrying: the enemy falls back to its row and walks again.
        Until(() => carried.animator.AnimState == AnimState.Restrained, 12f);
        carrier.KillSelf();
        Step(2f);
        // The dropped enemy walks again, its shadow unlocked and back on its row's line.
        Assert.Equal(AnimState.Move, carried.animator.AnimState);
        Assert.False(carried.shadow.LockedY);
        Assert.Equal(carried.currentCell.pointPos.y, carried.position2D.y, 3);
        // Killed near the end of its flight back from a drop: the landing does not wake it, it fades and leaves.
        Until(() => dropped.animator.AnimState == AnimState.Restrained, 12f);
        // GoBack is the flight home after a drop.
        Until(() => returner.animator.AnimState == AnimState.GoBack, 3f);
        // Near the end of that flight, its skeleton is within 0.5 of its position.
        Until(() => Vector2.Distance(returner.SkeletonTransform.position, returner.position2D) < 0.5f, 3f);
        returner.KillSelf();
        Step(4f);
        // Four seconds later it is inactive.
        Assert.False(returner.gameObject.activeSelf);
        NoErrors();
    }
}
