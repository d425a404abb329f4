using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static TestRun;

// Fights through the host's setup: a new game, the team moved into the first room with enemies,
// F (the Fight button the navigator's "fight" navigable replays), then frames until it is over.
// Then the damage, status and knockback rules on the new game's units.
public class FightTests
{
    static M_Session session => Global.Root.session;

    // From the start room into its first neighbour with enemies, then Fight.
    static M_Fight StartFirstFight()
    {
        var start = session.rooms.current;
        var dir = start.doors.Keys.First(d => start.controller.GetNeighbor(d).fightResult == 0);
        var room = start.controller.GetNeighbor(dir);
        Services.Rooms.InstantMove(dir).Forget();
        Assert.True(UnityPlayer.RunUntil(() => session.rooms.current == room && session.stage == SessionStage.Dungeon, 600), $"room not entered; stage {session.stage}");
        Tap(Key.F);
        Assert.True(UnityPlayer.RunUntil(() => session.stage == SessionStage.Fight, 600), $"no fight; stage {session.stage}");
        Debug.Log($"[fight] room {room.position}: {Describe(session.fight.team1)} against {Describe(session.fight.team2)}");
        return session.fight;
    }

    static void Click(Navigable button) => button.GetComponent<CButton>().OnPointerClick(CButton.dummyEvent);

    static string Describe(M_Team team) => string.Join(", ", team.units.Select(u => $"{u.classValue} L{u.level} {u.health:0}/{u.totalMaxHealth:0}"));

    [Fact]
    public void FirstFightIsWonWithGoldAndExperienceAndTheTeamBackInFormation()
    {
        NewGame();
        var fight = StartFirstFight();
        var team = fight.team1.units.ToList();
        var enemies = fight.team2.units.ToList();
        float gold = session.gold;
        var room = session.rooms.current;
        // Each kill pays its unit's gold (scaled by level), the won room its own reward.
        var reward = enemies.Sum(e => e.goldReward) * Mathf.Pow(session.rewardMultiplier, session.levels.currentLevel - 1) + room.goldReward;
        var before = team.ToDictionary(u => u, u => (u.level, u.experience));

        // The HUD's Pause button stops the fight's clock, its Resume button starts it again.
        UnityPlayer.RunFrames(30);
        Click(Services.Navigator.pause);
        var paused = C_Fight.time;
        UnityPlayer.RunFrames(30);
        Assert.Equal(paused, C_Fight.time);
        Click(Services.Navigator.resume);
        UnityPlayer.RunFrames(30);
        Assert.True(C_Fight.time > paused, "fight not resumed");
        // Space pauses, Space again resumes.
        Tap(Key.Space);
        paused = C_Fight.time;
        UnityPlayer.RunFrames(30);
        Assert.Equal(paused, C_Fight.time);
        Tap(Key.Space);
        UnityPlayer.RunFrames(30);
        Assert.True(C_Fight.time > paused, "fight not resumed by Space");

        Assert.True(UnityPlayer.RunUntil(() => session.stage != SessionStage.Fight, 60 * 120), "fight not over");
        var survivors = team.Where(u => !u.disposed && !u.dead).ToList();
        Debug.Log($"[fight] won after {C_Fight.time:0.0}s: gold {gold} -> {session.gold}; {string.Join(", ", team.Select(u => u.disposed || u.dead ? "dead" : $"{u.classValue} {u.health:0} hp, L{u.level} {u.experience:0} xp"))}");

        Assert.True(enemies.All(e => e.disposed || e.corpse), "an enemy is still standing");
        Assert.Equal(1, session.rooms.current.fightResult);
        Assert.NotEqual(SessionResult.Loss, session.result);
        Assert.Equal(gold + reward, session.gold, 2);
        Assert.NotEmpty(survivors);
        Assert.All(survivors, u => Assert.True(u.level > before[u].level || u.experience > before[u].experience, $"{u.classValue} got no experience"));

        // The survivors walk back to their layout cells, then the room is the dungeon again.
        Assert.True(UnityPlayer.RunUntil(() => session.stage == SessionStage.Dungeon, 60 * 30), $"not back in formation; stage {session.stage}");
        Assert.False(C_UnitDungeon.HasMovingUnits());
        Assert.All(survivors, u => Assert.Null(u.target));
        Debug.Log($"[fight] back in formation: {string.Join(", ", survivors.Select(u => $"{u.classValue} at {u.view.tr.position}"))}");
    }

    [Fact]
    public void FightWithoutDamageIsLostAndTheLossDialogOpens()
    {
        NewGame();
        foreach (var unit in session.team.units)
        {
            unit.damage = 0f;
            unit.health = 1f;
        }
        var fight = StartFirstFight();
        var team = fight.team1;

        Assert.True(UnityPlayer.RunUntil(() => session.result == SessionResult.Loss, 60 * 120), $"not lost; stage {session.stage}");
        var dialogs = session.data.dialogs;
        Debug.Log($"[fight] lost after {C_Fight.time:0.0}s; dialog {session.data.game.lossDialog}: {dialogs.current?.title}");
        Assert.True(team.dead);
        Assert.Same(dialogs.dialogDictionary[session.data.game.lossDialog], dialogs.current);
    }

    [Fact]
    public void DamageRules()
    {
        NewGame();
        var units = session.team.units;
        var (source, target) = (units[0], units[1]);
        target.armor = 5f;
        target.health = 100f;

        // Physical damage loses the target's armor; at least 1 point always gets through.
        Assert.Equal(25f, M_Damage.Get(DamageType.Physical, 30f, source, target).Apply().amount);
        Assert.Equal(75f, target.health);
        Assert.Equal(1f, M_Damage.Get(DamageType.Physical, 3f, source, target).Apply().amount);
        Assert.Equal(74f, target.health);

        // Magical damage loses the resistance share instead; heals stop at the maximum.
        target.resistance = 0.25f;
        Assert.Equal(15f, M_Damage.Get(DamageType.Magical, 20f, source, target).Apply().amount);
        Assert.Equal(59f, target.health);
        var heal = M_Damage.Get(DamageType.Heal, 1000f, source, target).Apply();
        Assert.Equal(target.totalMaxHealth, target.health);
        Assert.Equal(target.totalMaxHealth - 59f, heal.amount);

        // An invulnerable target takes nothing.
        target.traits |= Traits.Invulnerable;
        Assert.Equal(0f, M_Damage.Get(DamageType.Physical, 50f, source, target).Apply().amount);
        Assert.Equal(target.totalMaxHealth, target.health);
    }

    [Fact]
    public void StunStatusStopsTheUnitUntilItRunsOut()
    {
        NewGame();
        var unit = session.team.units[0];
        var stun = M_Status.LookForController<M_StunStatus>();
        var status = stun.CreateStatus(unit, StatusScope.Timed, StatusPriority.Temporary);
        stun.Activate(status, 0.5f);

        Assert.True(stun.HasStatus(unit));
        Assert.True(unit.traits.Has(Traits.Stunned));
        Assert.True(UnityPlayer.RunUntil(() => !unit.traits.Has(Traits.Stunned), 120), "stun did not run out");
        Assert.False(stun.HasStatus(unit));
    }

    [Fact]
    public void KnockbackRules()
    {
        NewGame();
        var unit = session.team.units[0];
        var controller = unit.fightController;
        Assert.True(unit.attributes.Has(Attributes.Throwable));

        // A fly knockback holds the unit (CantMove) while it slows down; it reports the fall once,
        // at three quarters of its start speed, and its damage lands when it is finalized.
        unit.health = 100f;
        var damage = M_Damage.Get(DamageType.Direct, 10f, null, unit);
        var knockback = M_Knockback.Get(KnockbackType.Fly, 8f, -60f, Vector2.zero, Vector2.right, damage);
        controller.ApplyKnockBack(knockback);
        Assert.Same(knockback, unit.knockback);
        Assert.True(unit.traits.Has(Traits.CantMove));
        int falls = 0;
        while (knockback.speed > 0f)
        {
            var before = knockback.speed;
            if (controller.ApplyFlyKnockback())
            {
                falls++;
                Assert.True(knockback.speed <= 6f && before > 6f);
            }
        }
        Assert.Equal(1, falls);
        Assert.Equal(100f, unit.health);
        controller.FinalizeKnockback();
        Assert.Null(unit.knockback);
        Assert.False(unit.traits.Has(Traits.CantMove));
        Assert.Equal(90f, unit.health);

        // A unit that cannot be thrown only takes the knockback's damage.
        unit.attributes &= ~Attributes.Throwable;
        controller.ApplyKnockBack(M_Knockback.Get(KnockbackType.Fly, 8f, -60f, Vector2.zero, Vector2.right, M_Damage.Get(DamageType.Direct, 10f, null, unit)));
        Assert.Null(unit.knockback);
        Assert.Equal(80f, unit.health);
    }

    [Fact]
    public void MagesLightningStrikeDamagesItsTarget()
    {
        // A team of three mages and a warrior: novices given their items (the new game's team data
        // changed before it is read).
        NewGameWithTeamItems(new JObject { ["Staff"] = 2, ["Wand"] = 1, ["Sword"] = 1 });
        var fight = StartFirstFight();
        var health = fight.team1.units.Concat(fight.team2.units).ToDictionary(u => u, u => u.health);

        // The strike's damage is applied by its effect's animation event, while the effect still plays.
        M_LightningStrikeEffect strike = null;
        M_Unit target = null;
        Assert.True(UnityPlayer.RunUntil(() =>
        {
            if (strike == null)
                strike = session.effects.OfType<M_LightningStrikeEffect>().FirstOrDefault(e => e.damage != null);
            else if (strike.damage == null)
                return true;
            target = strike?.damage.target;
            return session.stage != SessionStage.Fight;
        }, 60 * 120), "no lightning strike");
        Assert.True(target != null, $"no strike; stage {session.stage} after {C_Fight.time:0.0}s, result {session.result}");
        float before = health[target];
        Debug.Log($"[fight] lightning strike on {target.classValue}: {before:0} -> {target.health:0} hp");
        Assert.False(strike.disposed, "the strike's damage was dropped unused");
        Assert.True(target.health < before || target.dead, "the strike dealt no damage");
    }
}
