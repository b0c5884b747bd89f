/*
 * Tests of enemy waves, game over, damage and crit rules, deaths and drops, targeting, pooling,
 * buffs, mixed animations and voice chances, all driven through the statically imported TestGame
 * helpers. Most tests start with StartCombat or EnterGame, bring characters in through
 * SpawnFactory or hand-card clicks, advance simulated time with Step or Until, then read stats,
 * animation states, counters, damage numbers, sounds and the pool. AllyInFirstEnemyRow ties a
 * placed ally to the row of the first wave enemy, and Health gives remaining hit points. Several
 * tests fix Random.InitState so rolls repeat, a few read private fields by reflection, and every
 * test ends with NoErrors.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Characters.Common;
using Characters.Controller;
using Commons.Sounds;
using Commons.Tools;
using Items.BuffCards;
using Items.Cards;
using Items.SkillEffects;
using Manager;
using UI;
using UI.Counter;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;
using static TestGame;
using DamageNumber = DamageNumbersPro.DamageNumber;

/// <summary>
/// J9-J11: enemy waves, combat results and game over, then the rules they rest on (defence, crits, death and
/// drops, targeting on the defence line).
/// </summary>
public class CombatTests
{
    /// <summary>
    /// Live list from the pool manager, so Count and indexing show the state at the moment of each
    /// read.
    /// </summary>
    private static List<Enemy> Enemies => PoolManager.Instance.ActiveEnemies;

    /// <summary>Waits for the first wave enemy, then plays a hand card onto a cell of its row.</summary>
    private static (Enemy enemy, Ally ally, Cell cell) AllyInFirstEnemyRow(string card, int col)
    {
        // The first wave enemy fixes which row the card is played on.
        Until(() => Enemies.Count > 0, 10f, 0.1f);
        var enemy = Enemies[0];
        // Selects the card by its GameObject path under the hand, waits 0.2 s, then clicks the
        // cell of the same name pattern in the enemy's row.
        Click("CardHandPopup/Content/" + card);
        Step(0.2f);
        Click($"Row ({enemy.currentCell.row})/Cell ({col})");
        var cell = CellManager.GetCell(enemy.currentCell.row, col);
        // allyOwner is read from the cell after the click, so it is null if the placement did not
        // take.
        return (enemy, cell.allyOwner, cell);
    }

    /// <summary>
    /// Remaining hit points: a max of 150 with 30 lost gives 120.
    /// </summary>
    private static float Health(Character c) => c.stats.MaxHealth - c.stats.LostHealth;

    [Fact]
    public void J9_EnemyWaves_LhqWalksInItsRowAndSwordsTheAllyThere()
    {
        StartCombat(1, 4f, 0f, 0f);
        var (lhq, baker, _) = AllyInFirstEnemyRow("Card_面包师", 8);
        Assert.Equal("LHQ_E1", lhq.charId);
        Assert.Equal(1, lhq.stats.Level);
        var startX = lhq.transform.position.x;
        // The LHQ enters from beyond x 12, to the right of the grid, and walks left.
        Assert.True(startX > 12f);

        Until(() => baker.stats.LostHealth > 0f, 30f, 0.1f);
        Assert.Equal(AnimState.Action, lhq.animator.AnimState);
        // The LHQ stopped at or right of the baker and has walked at least 5 units from its start
        // before hitting.
        Assert.InRange(lhq.transform.position.x, baker.transform.position.x, startX - 5f);
        Assert.NotNull(Find("ParticleSystems/Skill_SwordHItBlood"));
        // The swing sound must still be among the pool's active sounds when the first damage
        // lands.
        Assert.Contains(SoundManager.Instance.soundPool.activeSounds, s => s.clip.name.EndsWith("SFX_sword_swing"));

        // The baker dies in the next swing, before its hit: the LHQ swings at no one and walks on.
        Step(0.8f);
        // Killed 0.8 s into the next swing, so that swing has no target when its hit would land.
        baker.KillSelf();
        var x = lhq.transform.position.x;
        Step(1.5f);
        Assert.Equal(AnimState.Move, lhq.animator.AnimState);
        // A smaller x after 1.5 s shows it walked on leftwards.
        Assert.True(lhq.transform.position.x < x);
        NoErrors();
    }

    [Fact]
    public void J10_CombatResults_MelonsKillTheLhqWhichShowsNumbersDiesFadesAndDropsExp()
    {
        StartCombat(1, 4f, 0f, 0f);
        // GLB at column 6 of the enemy's row, close enough to lob melons at it.
        var (lhq, _, _) = AllyInFirstEnemyRow("Card_瓜兰巴", 6);
        var fill = lhq.healthBar.transform.Find("Fill");
        var exp = ExpCounterPopup.Count;

        Until(() => lhq.stats.LostHealth > 0f, 20f, 0.1f);
        // The fill bar's x scale is the remaining fraction: 120 left of 150 gives 0.8, checked to
        // 3 decimals.
        Assert.Equal(Health(lhq) / lhq.stats.MaxHealth, fill.localScale.x, 3);
        // Single also checks that exactly one damage number exists after the first hit.
        var number = Object.FindObjectsOfType<DamageNumber>().Single();
        // Text after the last '>' skips any leading rich-text tag, leaving the rounded damage.
        Assert.Equal(Mathf.RoundToInt(lhq.stats.LostHealth).ToString(), number.text.Split('>').Last());

        Until(() => lhq.isDeath, 20f, 0.1f);
        Assert.Equal(AnimState.Death, lhq.animator.AnimState);
        // A dead enemy stays active while its death animation plays, then fades out.
        Assert.True(lhq.gameObject.activeSelf);
        // A level 1 LHQ drops between 10 and 14 exp.
        Assert.InRange(ExpCounterPopup.Count - exp, 10, 14);
        // The counter shows the total in N0 form, with the current culture's group separators.
        Assert.Equal(ExpCounterPopup.Count.ToString("N0"), Text("ExpCounter/Value"));
        Until(() => !lhq.gameObject.activeSelf, 4f, 0.1f);
        Assert.DoesNotContain(lhq, Enemies);
        NoErrors();
    }

    [Fact]
    public void J11_GameOver_WastedSlowsGreysPlaysMusicThenItsButtonReturnsHome()
    {
        StartCombat(1, 4f, 0f, 0f);
        // With no ally placed, the test only waits up to 90 s for the game over's slowdown, which
        // sets the time scale to exactly 0.25.
        Until(() => Time.timeScale < 1f, 90f, 0.1f);
        Assert.Equal(0.25f, Time.timeScale);

        // Three seconds into game over the HUD is hidden, the death music plays and saturation
        // stands at -20.
        Step(3f);
        Assert.Equal(0f, Find<CanvasGroup>("HUD").alpha);
        Assert.NotNull(Playing(SoundName.Music_gta_death));
        var profile = Object.FindObjectOfType<Volume>().profile;
        profile.TryGet<ColorAdjustments>(out var colour);
        Assert.Equal(-20f, colour.saturation.value);

        // After 2.5 s more time stops entirely and the colour is fully drained to -100.
        Step(2.5f);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(-100f, colour.saturation.value);
        Assert.Equal(1f, Find<CanvasGroup>("WastedPanel").alpha);
        Step(2.2f);
        Click("WastedButton");
        // The button leads back to HomeScene and restores the time scale to 1.
        Step(3f);
        Assert.Equal("HomeScene", SceneName);
        Assert.Equal(1f, Time.timeScale);
        NoErrors();
    }

    [Fact]
    public void Waves_EveryFiftySeconds_TheSecondBringsCheemsAndTheThirdBuffDogeAtItsLevel()
    {
        StartCombat(1, 4f, 0f, 0f);
        var seen = new List<(float time, string id, int level, int row)>();
        var alive = new HashSet<Enemy>();
        // t holds the time before each 0.5 s step, so an enemy logged at t = 49.5 appeared between
        // 49.5 and 50 s.
        for (var t = 0f; t < 135f; t += 0.5f)
        {
            Step(0.5f);
            // alive.Add returns false for an enemy already logged, so each enemy is logged once;
            // removing killed ones lets a pooled object that comes back count again.
            foreach (var e in Enemies.Where(e => !e.isDeath && alive.Add(e)))
            {
                seen.Add((t, e.charId, e.stats.Level, e.currentCell.row));
            }
            // The line holds: enemies die before they reach the house.
            foreach (var e in Enemies.Where(e => !e.isDeath && e.transform.position.x < 5f).ToList())
            {
                // ToList snapshots the matches before any KillSelf runs, so the loop does not walk
                // a list that changes under it.
                e.KillSelf();
                alive.Remove(e);
            }
        }
        // First wave, before 50 s: only level 1 LHQs.
        Assert.All(seen.Where(s => s.time < 50f), s => Assert.Equal(("LHQ_E1", 1), (s.id, s.level)));
        var second = seen.Where(s => s.time > 50f && s.time < 100f).ToList();
        // Second wave: Cheems join the LHQs, both at level 2; third wave adds BuffDoge and level
        // 3.
        Assert.Equal(new[] { "Cheems_E1", "LHQ_E1" }, second.Select(s => s.id).Distinct().OrderBy(id => id));
        Assert.All(second, s => Assert.Equal(2, s.level));
        var third = seen.Where(s => s.time > 100f).ToList();
        Assert.Equal(new[] { "BuffDoge_E1", "Cheems_E1", "LHQ_E1" }, third.Select(s => s.id).Distinct().OrderBy(id => id));
        Assert.All(third, s => Assert.Equal(3, s.level));
        // Spawns must spread over more than two rows.
        Assert.True(seen.Select(s => s.row).Distinct().Count() > 2);
        NoErrors();
    }

    [Fact]
    public void EnemyAttacks_CheemsBitesAndTurnsIntoBuffDoge_WhichLaunchesTheAllyAndFreesItsCell()
    {
        StartCombat(1, 4f, 0f, 0f);
        // The baker goes to column 9 of the first enemy's row, where the Cheems is sent next.
        var (_, baker, cell) = AllyInFirstEnemyRow("Card_面包师", 9);
        // Seeding before the spawn fixes the Cheems' turn roll.
        Random.InitState(Seed);
        var cheems = SpawnFactory.SpawnEnemyInRow(cell.row, "Cheems_E1");
        // Level 2, which the BuffDoge must keep after the turn.
        cheems.stats.SetLevel(2, false);
        Until(() => baker.stats.LostHealth > 0f, 30f, 0.1f);
        Assert.Equal(AnimState.Action, cheems.animator.AnimState);

        // The turn is checked as a hit lands, before its damage: the hit after health falls to 10% turns it.
        cheems.combat.ReceiveDamage(new AttackInfo { Attacker = baker, Damage = Health(cheems) * 0.95f, IsRealDamage = true });
        // With max 100, 95 real damage leaves 5, under 10%, yet the Cheems stays: the turn is
        // checked only as the next hit lands.
        Step(0.1f);
        Assert.True(cheems.gameObject.activeSelf);
        var x = cheems.transform.position.x;
        // This 1-damage hit finds health at or below 10% and turns it.
        cheems.combat.ReceiveDamage(new AttackInfo { Attacker = baker, Damage = 1f, IsRealDamage = true });
        Step(0.1f);
        Assert.False(cheems.gameObject.activeSelf);
        var doge = Enemies.Single(e => e.charId == "BuffDoge_E1");
        Assert.Equal(2, doge.stats.Level);
        // The BuffDoge appears where the Cheems stood, to one decimal.
        Assert.Equal(x, doge.transform.position.x, 1);

        Until(() => baker.isDeath, 20f, 0.1f);
        // The baker's death frees its cell.
        Assert.Null(cell.allyOwner);
        Assert.DoesNotContain(baker, PoolManager.Instance.ActiveAllies.Where(a => !a.isDeath));
        NoErrors();
    }

    [Fact]
    public void ReceiveDamage_DefenceCutsDamageToAtLeastOne_RealDamageIgnoresIt_NumbersWhenEnabled()
    {
        // EnterGame only: no combat waves, just this one LHQ.
        EnterGame();
        var lhq = SpawnFactory.SpawnEnemyInRow(2, "LHQ_E1");
        Step(0.1f);
        var defence = lhq.stats.Defense;
        Assert.True(defence > 0f);

        void Hit(float damage, bool real, float lost, bool crit = false)
        {
            var before = lhq.stats.LostHealth;
            // Without an Attacker, only damage, real flag and crit are set.
            lhq.combat.ReceiveDamage(new AttackInfo { Damage = damage, IsRealDamage = real, IsCrit = crit });
            Assert.Equal(lost, lhq.stats.LostHealth - before, 3);
        }
        // Worked case: with defence 25, 100 damage becomes 100 × 100 / 125 = 80.
        Hit(100f, false, 100f * 100f / (100f + defence), true);
        // 0.5 damage would fall below 1 after defence, so it is raised to 1.
        Hit(0.5f, false, 1f);
        // Real damage skips defence: 30 in, 30 lost.
        Hit(30f, true, 30f);
        var numbers = Object.FindObjectsOfType<DamageNumber>();
        Assert.Equal(3, numbers.Length);
        // The crit number begins with a sprite tag and ends with the rounded damage, 80 in the
        // example above.
        Assert.Contains(numbers, n => n.text.StartsWith("<sprite") && n.text.EndsWith(Mathf.RoundToInt(10000f / (100f + defence)).ToString()));
        Assert.Contains(numbers, n => n.text == "30");

        // 1.5 s lets the earlier numbers go before the flag is turned off.
        Step(1.5f);
        SceneManager.DamageNumberVisible = false;
        Hit(30f, true, 30f);
        Assert.Empty(Object.FindObjectsOfType<DamageNumber>());
        // DamageNumberVisible is static, so it is restored for later tests.
        SceneManager.DamageNumberVisible = true;
        NoErrors();
    }

    [Fact]
    public void Crits_ChanceGrowsWithEachMissUntilOneLands_NoneAtZeroRate()
    {
        EnterGame();
        // Seed 3 makes the crit rolls repeat from run to run.
        Random.InitState(3);
        var lhq = SpawnFactory.SpawnEnemyInRow(0, "LHQ_E1");
        var doge = SpawnFactory.SpawnEnemyInRow(1, "BuffDoge_E1");
        Step(0.1f);
        var stats = lhq.stats;
        // Misses raise the chance by the crit rate each, so a crit lands within 1 / rate attacks.
        var misses = 0;
        var crits = 0;
        for (var i = 0; i < 400; i++)
        {
            // Each read of AttackData rolls a new attack.
            var attack = stats.AttackData;
            var factor = attack.IsCrit ? stats.CritMult : 1f;
            // Damage is within ±5% of attack, multiplied by CritMult on a crit.
            Assert.InRange(attack.Damage, stats.AttackOrigin * factor * 0.95f, stats.AttackOrigin * factor * 1.05f);
            misses = attack.IsCrit ? 0 : misses + 1;
            // With a rate of 0.1 the chance after k misses is (k + 1) × 0.1, so at most 9 misses
            // in a row.
            Assert.True(misses < 1f / stats.CritRate);
            if (attack.IsCrit) crits++;
        }
        // With a rate of 0.1, 400 attacks must give between 60 and 200 crits.
        Assert.InRange(crits, 400 * stats.CritRate * 1.5f, 400 / 2f);
        Assert.Equal(0f, doge.stats.CritRate);
        // Fifty rolls at a zero rate must give no crit at all.
        Assert.DoesNotContain(Enumerable.Range(0, 50), _ => doge.stats.AttackData.IsCrit);
        NoErrors();
    }

    [Fact]
    public void Death_HappensOnce_NaturalDeathsDropExpByLevelAndSometimesEquipment_DestroyedOnesNothing()
    {
        EnterGame();
        // Seed 5 fixes which deaths drop exp and equipment.
        Random.InitState(5);
        var inventory = GameManager.Instance.inventoryPopup;
        var equips = inventory.GetComponentsInChildren<Equipment>(true).Length;
        var gains = new List<int>();
        // Collects each value the exp event reports.
        GlobalEvents.OnExpCountChanged += gains.Add;
        var deaths = 0;
        for (var i = 0; i < 60; i++)
        {
            var enemy = SpawnFactory.SpawnEnemyInRow(i % 6, "LHQ_E1");
            // Level 3, which must drop 30 to 34 exp per death.
            enemy.stats.SetLevel(3, false);
            enemy.eventManager.OnDeath += _ => deaths++;
            Step(0.05f);
            enemy.KillSelf();
            // The second KillSelf must not raise OnDeath again: deaths stays at i + 1.
            enemy.KillSelf();
            Assert.Equal(i + 1, deaths);
            Assert.Equal(AnimState.Death, enemy.animator.AnimState);
        }
        Step(3f);
        Assert.Empty(Enemies);
        // Between 40 and 59 of the 60 deaths drop exp, so not every one does.
        Assert.InRange(gains.Count, 40, 59);
        Assert.All(gains, g => Assert.InRange(g, 30, 34));
        // Equipment drops add between 1 and 10 items to the inventory.
        Assert.InRange(inventory.GetComponentsInChildren<Equipment>(true).Length - equips, 1, 10);

        gains.Clear();
        // Deaths by DestroyCharacter must drop no exp.
        for (var i = 0; i < 10; i++) SpawnFactory.SpawnEnemyInRow(0, "LHQ_E1").DestroyCharacter();
        Step(1f);
        Assert.Empty(gains);
        NoErrors();
    }

    [Fact]
    public void Targeting_AnAllyAttacksOnlyEnemiesPastItsRowsDefenceLine()
    {
        EnterGame();
        Step(4f);
        var cell = CellManager.GetCell(2, 3);
        var glb = SpawnFactory.SpawnAlly(Find<Card>("Card_瓜兰巴"), cell);
        // Eight seconds more for GLB to settle at its cell.
        Step(8f);
        var line = GameManager.GetDefenseLinePositionX(2);
        // Row 2's line is at 11.2; rows run 0 to 5, so row 6 throws.
        Assert.Equal(11.2f, line);
        Assert.Throws<System.ArgumentOutOfRangeException>(() => GameManager.GetDefenseLinePositionX(6));

        var lhq = SpawnFactory.SpawnEnemyInPosition(new Vector2(line + 0.5f, cell.transform.position.y), "LHQ_E1");
        // Stopped, so the enemy stays 0.5 past the line.
        lhq.animator.MoveStop();
        Step(0.3f);
        // The enemy is tracked at a finite distance, yet being past the line keeps it out of the
        // target choice.
        Assert.True(float.IsFinite(glb.combat.targetDistanceCellUnit));
        Assert.Null(glb.combat.GetNearestTargetInAttackRange());
        // Moved 0.5 inside the line, the same enemy becomes the target.
        lhq.transform.position = new Vector3(line - 0.5f, lhq.transform.position.y);
        Step(0.3f);
        Assert.Same(lhq, glb.combat.GetNearestTargetInAttackRange());
        NoErrors();
    }

    [Fact]
    public void Crits_AMelonRollsItsThrowersCrits_EvenOnAnEnemyThatNeverCrits()
    {
        StartCombat(2);
        var glb = Place("GLB_A1", 4, 2);
        var doge = SpawnFactory.SpawnEnemyInPosition(new Vector2(9f, CellManager.GetCell(4, 0).pointPos.y), "BuffDoge_E1");
        var hits = new List<float>();
        doge.eventManager.OnReceiveDamage += (_, damage) => hits.Add(damage);
        // Ten hits of ±5% each, with at least one crit and one plain hit, put max / min near
        // CritMult: a multiplier of 2 passes between 1.8 and 2.2.
        Until(() => hits.Count == 10, 30f, 0.1f);
        // GLB's crit rate lands a crit within 10 melons, at GLB's crit multiplier.
        Assert.InRange(hits.Max() / hits.Min(), glb.stats.CritMult * 0.9f, glb.stats.CritMult * 1.1f);
        NoErrors();
    }

    [Fact]
    public void DestroyCharacter_RecyclesOnceAfterItsDelay_ASpawnMeanwhileIsAnotherOne()
    {
        EnterGame();
        var first = SpawnFactory.SpawnEnemyInRow(0, "LHQ_E1");
        Step(0.1f);
        // The delay keeps the object active for 1 s, while isDeath turns true at once.
        first.DestroyCharacter(1f);
        Assert.True(first.isDeath);
        // A spawn during the delay must take another object, not the dying one.
        var second = SpawnFactory.SpawnEnemyInRow(1, "LHQ_E1");
        Step(1.5f);
        Assert.False(first.gameObject.activeSelf);
        Assert.True(second.gameObject.activeSelf);
        Assert.Contains(second, Enemies);
        // After the first is recycled, a further spawn is yet another object, not the still active
        // second.
        Assert.NotSame(second, SpawnFactory.SpawnEnemyInRow(2, "LHQ_E1"));
        NoErrors();
    }

    [Fact]
    public void Combo_AnAttackEndEffectWithPrimaryDamage_HitsOnceAndRaisesNoAttackEndAgain()
    {
        StartCombat(2);
        var glb = Place("GLB_A1", 4, 2);
        var ends = 0;
        // Counted before the combo's own handler, and stopped there, so a re-raised attack end cannot recurse for ever.
        glb.eventManager.OnAttackEnd += (_, _) => Assert.InRange(++ends, 1, 3);
        // Chance 1, so every attack end fires the combo.
        var combo = Resources.Load<BuffCardSO>("SO/BuffCards/BuffCard_AllyCombo").effects[0].Clone();
        combo.projectileProbability = 1f;
        // A primary hit at 0.5 times the attack's damage; with secondary damage off it is checked
        // for raising no further attack end.
        combo.policyDatas = new[] { new ProjectileEffect.PolicyData { policyType = PolicyType.Damage, value = 0.5f,
            operation = Operation.Multiply, policyTarget = PolicyTarget.Owner, referenceStats = ReferenceStatType.Damage,
            isSecondaryDamage = false, isAreaEffect = false } };
        glb.buff.AddSkillEffect(combo, true);
        var lhq = SpawnFactory.SpawnEnemyInPosition(new Vector2(9f, CellManager.GetCell(4, 0).pointPos.y), "LHQ_E1");
        var hits = 0;
        lhq.eventManager.OnReceiveDamage += (_, _) => hits++;
        Until(() => ends > 0, 12f);
        // One attack end and two hits: the melon's own hit plus the combo's.
        Assert.Equal((1, 2), (ends, hits));
        NoErrors();
    }

    [Fact]
    public void Levels_DefenceGrowsAlongItsOwnCurve()
    {
        EnterGame();
        var lhq = SpawnFactory.SpawnEnemyInRow(0, "LHQ_E1");
        Step(0.1f);
        float defence = lhq.stats.Defense, attack = lhq.stats.AttackOrigin;
        lhq.stats.SetLevel(5, false);
        var curves = GameManager.Instance.curveDataSO;
        // Worked case: with a curve value of 0.12 at level 5, a defence of 25 becomes 25 × 1.12 =
        // 28; attack uses its own curve.
        Assert.Equal(defence * (1 + curves.Evaluate(Commons.CurveName.Step18Growth3, 5)), lhq.stats.Defense, 3);
        Assert.Equal(attack * (1 + curves.Evaluate(Commons.CurveName.Step18Growth20, 5)), lhq.stats.AttackOrigin, 3);
        NoErrors();
    }

    [Fact]
    public void MixedAnimations_EveryRepeatPlaysBeforeTheClear_ALoneLoopingOneLoops()
    {
        EnterGame();
        var lhq = SpawnFactory.SpawnEnemyInRow(0, "LHQ_E1");
        Step(0.1f);
        var state = lhq.animator.skeletonAnimation.AnimationState;
        // Three plays of 0.3 s, then the track clears.
        var hit = lhq.animator.PlayMixedAnimation("default/mixed_hit", 3);
        Step(0.75f);
        // At 0.75 s the mixed hit still plays on track 1; at 1.25 s the track is empty.
        Assert.Same(hit.Animation, state.GetCurrent(1)?.Animation);
        Step(0.5f);
        Assert.Null(state.GetCurrent(1));

        var loops = 0;
        // A single looping animation raises Complete once per loop, so 1 s of 0.3 s plays gives at
        // least 3.
        lhq.animator.SetMixedAnimations(new[] { "default/mixed_hit" }, true).Complete += _ => loops++;
        Step(1f);
        Assert.True(loops >= 3);
        NoErrors();
    }

    [Fact]
    public void Buffs_ATimedBuffRemovedEarly_LeavesNoTimerToEndItsPermanentReturn()
    {
        EnterGame();
        var lhq = SpawnFactory.SpawnEnemyInRow(0, "LHQ_E1");
        Step(0.1f);
        var attack = lhq.stats.AttackOrigin;
        var modifier = new BuffModifier { statsName = StatsType.Attack, value = 0.5f, operation = ModifierOperation.CurrentMultIncrease };
        // The buff's id is the modifier's hash code in string form, as ContainsBuff and
        // RemoveBuffById are given it here.
        var id = modifier.GetHashCode().ToString();
        lhq.buff.AddBuff("default_buff_id", modifier, 1f);
        lhq.buff.RemoveBuffById(id);
        // Added again without a duration, so it stays for good.
        lhq.buff.AddBuff("default_buff_id", modifier);
        // At 1.5 s the first buff's 1 s timer would have ended; the permanent copy must still be
        // there.
        Step(1.5f);
        Assert.True(lhq.buff.ContainsBuff(id));
        Assert.Equal(attack * 1.5f, lhq.stats.AttackOrigin, 3);
        NoErrors();
    }

    [Fact]
    public void Voices_TheFirstIdleLinePlays_ASecondCopyLowersTheSharedChances()
    {
        StartCombat();
        var jg = Place("JG_A1", 1, 3);
        // The idle line starts once JG reaches Prepare.
        Until(() => jg.animator.AnimState == AnimState.Prepare, 10f);
        Step(0.1f);
        Assert.Contains(SoundManager.Instance.soundPool.activeSounds, s => s.clip.name.EndsWith("Voice_JG_A1_idle"));

        // Reads a private static table by reflection, keyed by the ally's object name; if the
        // field is renamed, GetField returns null and the call throws.
        VoiceTriggerData Chance(string table) => ((Dictionary<string, VoiceTriggerData>)typeof(VoiceController)
            .GetField(table, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[jg.name];
        // The card must be ready again before a second JG can be placed.
        Until(() => HandCard("JG_A1").cardState == CardState.Ready, 10f);
        Place("JG_A1", 2, 3);
        foreach (var chance in new[] { Chance("IdleSoundProbability"), Chance("AttackSoundProbability") })
        {
            Assert.True(chance.count > 1);
            // Worked case: with 2 copies and an original chance of 0.3, the value is 0.3 / 1.5 =
            // 0.2.
            Assert.Equal(chance.probability.Original / (1 + (chance.count - 1) * 0.5f), chance.probability.Value, 5);
        }
        NoErrors();
    }

    /// <summary>A seed under which the Cheems rolls its turn (a 25% chance each spawn).</summary>
    private const int Seed = 8;

    [Fact]
    public void Pool_SpawnsACopyOfTheAskedPrefab_AtThePointAsked()
    {
        EnterGame();
        var pool = PoolManager.Instance;
        var slot = pool.Spawn(Resources.Load<Transform>(GamePrefabs.CardSlot), PoolType.UICanvas);
        // The slot goes back to the pool before a different prefab is spawned.
        pool.Recycle(slot);
        var placeholder = pool.Spawn(Resources.Load<Transform>(GamePrefabs.CardPlaceholder), PoolType.UICanvas, Vector2.zero);
        // A different prefab must not reuse the recycled slot.
        Assert.NotSame(slot, placeholder);
        // Assert.Equal compares through Vector3.Equals, exact per component, so the placeholder
        // must sit exactly at the origin.
        Assert.Equal(Vector3.zero, placeholder.position);
        // Asking for the slot prefab again returns the recycled instance.
        Assert.Same(slot, pool.Spawn(Resources.Load<Transform>(GamePrefabs.CardSlot), PoolType.UICanvas));
        NoErrors();
    }
}
