using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;
using static TestRun;

// Skills and attacks in fights that the data fields, reached as a player does: a click on a door, F.
public class SkillTests
{
    static M_Session session => Global.Root.session;
    static M_Room current => session.rooms.current;

    // Through the door on that side into the next room; F there while enemies wait.
    internal static void Enter(Direction dir)
    {
        var next = current.controller.GetNeighbor(dir);
        if (!session.food.canMove)
            UnityEngine.Object.FindObjectOfType<UIInput>().Feed();
        DungeonTests.Click(current.doors[dir].view.transform.position);
        Assert.True(UnityPlayer.RunUntil(() => current == next && InDungeon(), 60 * 30), $"room {next.position} not entered; stage {session.stage}, moves {session.food.movesLeft}, food {session.food.amount}, current {current.position}, dialog {session.data.dialogs.current?.title}, tip {session.tutorial.activeTip?.controller}");
        if (next.fightResult != 0)
            return;
        Tap(Key.F);
        Assert.True(UnityPlayer.RunUntil(() => session.stage == SessionStage.Fight, 600), $"no fight; stage {session.stage}");
    }

    static bool InDungeon() => session.stage == SessionStage.Dungeon && !C_UnitDungeon.HasMovingUnits();

    // The doors of a shortest way (DungeonTests.Way) to the nearest room not fought yet.
    internal static List<Direction> WayTo() => DungeonTests.Way(room => room.fightResult == 0 && room.unitLayout != null && !room.type.HasAny(RoomType.Quest | RoomType.QuestExtra));

    [Fact]
    public void ShootersAttackSpeedAuraHoldsInEveryFight()
    {
        Assert.True(GameHost.StartNewGame(), "no session");
        var shooter = session.team.units.Single(u => u.classValue == Class.Shooter);
        for (int i = 1; i <= 3; i++)
        {
            foreach (var dir in WayTo())
                Enter(dir);
            Assert.True(shooter.asMult > 1.1f, $"fight {i}: the shooter's attack speed x{shooter.asMult}");
            foreach (var enemy in session.fight.team2.units)
                enemy.damage = 0f;
            Assert.True(UnityPlayer.RunUntil(InDungeon, 60 * 150), $"fight {i} not over; stage {session.stage}");
        }
    }

    // What shows that a skill or attack acted: an effect it makes, a status it gives, a unit it
    // raises, a knockback by the unit ({0}: its class), a hidden (devoured) ally, a blink's jump, bonus damage, a projectile's way.
    static readonly Dictionary<string, string> evidence = new Dictionary<string, string>
    {
        ["Animate"] = "unit Zombie", ["BlinkAway"] = "jump|Effects/Prefabs/aoe-stun", ["Clap"] = "knockback by {0}", ["Charge"] = "knockback by {0}",
        ["Devour"] = "hidden", ["Panic"] = "M_TauntedStatus|Effects/Prefabs/fear-taunt", ["SciCast"] = "Effects/Prefabs/sci-tower-cast",
        ["Stun"] = "M_StunStatus", ["ReduceStatAround"] = "ReduceArmorAround -3 on Ally|ReduceAttackSpeedAround -30 on Ally", ["SuperPunch"] = "M_SuperPunchStatus",
        ["AoeBurn"] = "M_BurningStatus", ["ExplodeOnDeath"] = "Effects/Prefabs/explode-on-death", ["ExplodeProjectile"] = "Effects/Prefabs/explode-attack",
        ["ManaBreak"] = "Effects/Prefabs/mana-break", ["Splash"] = "Effects/Prefabs/splash", ["FearsomeAttack"] = "M_FearStatus",
        ["FurySwipe"] = "bonus damage", ["Vampirism"] = "Effects/Prefabs/vampirism",
        ["Knockback"] = "knockback by {0}", ["Channeling"] = "Effects/Prefabs/Projectiles/plasma-ray", ["Burn"] = "Effects/Prefabs/Projectiles/plasma-ray",
        ["RailProjectile"] = "ProjectileRailStrategy", ["AntiHeal"] = "heal hurts Ally",
    };

    // One fight: the team made to last (but for the frail, left at 1 health), and what its units show
    // recorded until it is over; also by side (Ally, Enemy): the statuses on them (an active stat's also by
    // its source and amount), the effects at them, their evasions, their projectiles' ways and add-ons, the
    // hits they deal (damage type, crit), the heals that hurt them (in a fight with or without an
    // anti-healer), a spawn's speed, a default attack's cooldown below the attack period; and their skills'
    // chances.
    internal static void Fight(Dictionary<string, string> fielded, HashSet<string> seen, Func<M_Unit, bool> frail = null)
    {
        var enemies = session.fight.team2.units.ToList();
        var team = session.fight.team1.units.ToList();
        var positions = enemies.ToDictionary(e => e, e => e.view.tr.position);
        foreach (var u in team)
            if (frail?.Invoke(u) == true) u.health = 1f;
            else u.health = u.totalMaxHealth = 10000f;
        var unhook = new Dictionary<M_Unit, Action>();
        var antiHealer = enemies.Any(e => e.passiveSkills.Any(p => p.name == "AntiHeal"));
        void Hook(M_Unit u)
        {
            var fc = u.fightController;
            C_Unit.AfterArmorAppliedDelegate hit = (d, _) => seen.Add($"{d.type}{(d.crit ? " crit" : "")} hit by {d.source?.classValue} {d.source?.teamIdentity}");
            C_Unit.AfterResistanceAppliedDelegate magicHit = hit.Invoke;
            C_Unit.EvasionDelegate evade = (ref bool evaded) => { if (evaded) seen.Add("evaded by " + u.teamIdentity); };
            C_Unit.HealDelegate heal = d => { if (!d.type.Has(DamageType.Heal)) seen.Add($"heal hurts {u.teamIdentity}{(antiHealer ? "" : " with no anti-healer")}"); };
            fc.OnAfterArmorApplied += hit; fc.OnAfterResistanceApplied += magicHit; fc.OnTryToEvade += evade; fc.OnHeal += heal;
            unhook[u] = () => { fc.OnAfterArmorApplied -= hit; fc.OnAfterResistanceApplied -= magicHit; fc.OnTryToEvade -= evade; fc.OnHeal -= heal; };
        }
        foreach (var enemy in enemies)
            foreach (var name in enemy.actions.OfType<M_ActiveSkill>().Select(a => a.name).Concat(enemy.passiveSkills.Select(p => p.name)).Append(enemy.defaultAttack.controller.GetType().Name[2..^6]))
                fielded[name] = enemy.classValue.ToString();
        Debug.Log($"[skills] fight in {current.position}: {string.Join(", ", enemies.Select(e => e.classValue))}");
        Assert.True(UnityPlayer.RunUntil(() =>
        {
            foreach (var u in team.Union(session.fight?.team1.units ?? new CList<M_Unit>()).Concat(session.fight?.team2.units ?? new CList<M_Unit>()).Where(u => !u.disposed))
            {
                seen.UnionWith(u.statuses.SelectMany(s => new[] { s.GetType().Name, $"{s.GetType().Name} on {u.teamIdentity}" }));
                seen.UnionWith(u.statuses.OfType<M_StatBonusStatus>().Where(s => s.active).Select(s => $"{s.source} {s.value} on {u.teamIdentity}"));
                seen.Add("unit " + u.classValue);
                if (u.knockback != null) seen.Add("knockback by " + u.knockback.damage?.source?.classValue);
                if (u.hidden && u.teamIdentity == Team.Ally) seen.Add("hidden");
                if (u.bonusDamage > 0) seen.UnionWith(new[] { "bonus damage", "bonus damage " + u.teamIdentity });
                if (u.view.animator.currentName == "spawn") seen.Add($"spawn x{u.view.animator.speed} {u.teamIdentity}");
                if (u.defaultAttack?.cooldown < u.attackPeriod * 0.9f) seen.Add("shorter cooldown " + u.teamIdentity);
                seen.UnionWith(u.passiveSkills.OfType<IProbable>().Select(p => $"{((M_PassiveSkill)p).name} chance {p.chance}"));
                if (!unhook.ContainsKey(u))
                    Hook(u);
            }
            seen.UnionWith(session.effects.SelectMany(e => new[] { e.address, $"{e.address} at {e.unit?.teamIdentity}" }));
            seen.UnionWith(session.effects.OfType<M_ProjectileEffect>().SelectMany(p => p.addons.Select(a => a.GetType().Name).Append(p.strategyName).SelectMany(n => new[] { n, $"{n} by {p.Source?.teamIdentity}" })));
            foreach (var e in enemies.Where(e => !e.disposed))
            {
                if (Vector3.Distance(positions[e], e.view.tr.position) > 16f) seen.Add("jump");
                positions[e] = e.view.tr.position;
            }
            return session.stage != SessionStage.Fight;
        }, 60 * 150), "fight not over");
        foreach (var end in unhook.Values)
            end();
        // The last level's last fight wins the session: the team waits under its dialog.
        Assert.True(UnityPlayer.RunUntil(() => InDungeon() || session.result == SessionResult.Win, 60 * 150), $"not back in the dungeon; stage {session.stage}, tip {session.tutorial.activeTip?.controller}, dialog {session.data.dialogs.current?.title}; " + string.Join(", ", session.team.units.Select(u => $"{u.classValue} {u.traits} {u.view.tr.position}")));
    }

    // Three cultists (tomes) or scientists (flasks) gather in the first fight and summon their
    // tentacle or tower into the team; the fight ends, with no exception logged.
    [Theory]
    [InlineData("Tome", Class.Tentacle)]
    [InlineData("Flask", Class.SciTower)]
    public void ThreeOfAClassSummonTogether(string item, Class summon)
    {
        NewGameWithTeamItems(new JObject { [item] = 3, ["Sword"] = 1 });
        foreach (var dir in WayTo())
            Enter(dir);
        foreach (var u in session.fight.team1.units)
            u.health = u.totalMaxHealth = 10000f;
        Assert.Empty(ExceptionsLoggedDuring(() =>
        {
            Assert.True(UnityPlayer.RunUntil(() => session.fight.team1.units.Any(u => u.classValue == summon), 60 * 30), $"no {summon} summoned");
            Assert.True(UnityPlayer.RunUntil(() => session.stage != SessionStage.Fight, 60 * 150), "fight not over");
        }));
    }

    [Fact]
    public void SkillsAndAttacksOfTheFieldedEnemiesAct()
    {
        NewGameWithTeamItems(new JObject { ["Sword"] = 1, ["Bow"] = 1, ["Medkit"] = 1, ["PlagueMask"] = 1 });
        var fielded = new Dictionary<string, string>();
        var seen = new HashSet<string>();
        // Food for every room of both levels (the team feeds when its moves run out).
        session.food.amount = 100;
        // Every room of both levels fought; the second level is reached through the boss room's pipes.
        for (int level = 1; level <= 2; level++)
        {
            if (level == 2)
            {
                foreach (var dir in DungeonTests.Way(room => room.type.Has(RoomType.Boss)) ?? new List<Direction>())
                    Enter(dir);
                DungeonTests.ThroughThePipes();
                for (int i = 0; session.data.dialogs.current != null && i < 10; i++)
                {
                    Tap(Key.Digit1);
                    UnityPlayer.RunFrames(10);
                }
                if (session.stage == SessionStage.Fight)
                    Fight(fielded, seen);
            }
            for (var way = WayTo(); way != null && session.result == SessionResult.None; way = WayTo())
            {
                foreach (var dir in way)
                    Enter(dir);
                Fight(fielded, seen);
            }
        }
        Debug.Log($"[skills] fielded: {string.Join(", ", fielded.Select(p => p.Key + " (" + p.Value + ")"))}; seen: {string.Join(", ", seen)}");
        // The plague medic's heal hurts the enemies; an anti-healer's fight over, heals heal again.
        Assert.Contains("Effects/Prefabs/anti-heal", seen);
        Assert.DoesNotContain("heal hurts Ally with no anti-healer", seen);
        foreach (var (skill, cls) in fielded)
            if (evidence.TryGetValue(skill, out var token))
                Assert.True(string.Format(token, cls).Split('|').Any(seen.Contains), $"{skill} of {cls} did not act ({token})");
    }
}
