using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static TestRun;

// The mutations of the mutation data (Assets/GameData/SimpleMutations.json) that the mutation shop
// sells, each bought as a player buys it: the level's mutation shop reached through its doors, its
// Reroll and its first slot clicked; then what shows its act: in the fights after it
// (SkillTests.Fight's record), or on the next level.
public class MutationTests
{
    static M_Session session => Global.Root.session;
    static M_Room current => session.rooms.current;

    static M_Room Room(RoomType type) => session.rooms.rooms.Values.Single(r => r.type.Has(type));

    // A new Default game of a player through the tutorial (until the scope returned ends), whose team
    // holds a sword and three of the item.
    static IDisposable NewGame(string item)
    {
        IDisposable tutorialDone = null;
        NewGameWithTeamItems(new JObject { ["Sword"] = 1, [item] = 3 }, () => tutorialDone = TutorialDone());
        return tutorialDone;
    }

    // To the level's mutation shop; its Reroll clicked with the game's random numbers seeded so that
    // the first slot offers the mutation, for every class, the class asked or (none asked) a class of
    // the team: the seed is found by asking the mutations controller for a treasure with the shop's
    // stock released, as the reroll releases it. Then that slot clicked.
    static void Buy(string name, string cls)
    {
        DungeonTests.WalkTo(Room(RoomType.MutationShop));
        var panel = Services.Navigator.mutationShopNavigator.transform;
        var shop = (M_MutationShop)current.shop;
        var mutations = session.team.mutations.controller;
        foreach (var offered in shop.items)
            mutations.UnreserveMutation(offered);
        bool Fits(string c) => c == "Empty" || c == cls || cls == null && session.team.units.Any(u => u.classValue.ToString() == c);
        Global.rnd = new RND(Enumerable.Range(0, 10000).First(seed =>
        {
            Global.rnd = new RND(seed);
            return mutations.TryGetTreasureParameters(out var p) && (string)p["name"] == name && Fits((string)p["class"]);
        }));
        DungeonTests.Click(panel.Find("Reroll").position);
        var offer = shop.items[0];
        Assert.Equal(name, offer.name);
        DungeonTests.Click(panel.Find("Mutation 0").position);
        Assert.True(offer.bought, $"{name} not bought for {offer.cost} gold with {session.gold}");
        Assert.Contains(offer, session.team.mutations.simpleMutations);
    }

    // Through the boss room's pipes into the next level.
    static void NextLevel()
    {
        DungeonTests.WalkTo(Room(RoomType.Boss));
        DungeonTests.ThroughThePipes();
        DungeonTests.AnswerDialogs();
    }

    // The mutations bought (one a level), the class a mutation given to one class is to have, what
    // the fights after show (all of it: " & "; "stash X": X back in the stash), whether the units of
    // that class enter the fights at 1 health (so that they die there), and the team's item.
    [Theory]
    [InlineData("GetItemBack", "Shooter", "stash Bow", true)]
    [InlineData("GlobalSilence", null, "M_SilentStatus on Ally & M_SilentStatus on Enemy", false)]
    [InlineData("CastSpeed", null, "spawn x1.2 Ally", false, "Tome")]
    [InlineData("CriticalStrike ChanceIncrease", "Shooter", "Physical crit hit by Shooter Ally & CriticalStrike chance 37.5", false)]
    [InlineData("CooldownReduction", null, "shorter cooldown Ally", false)]
    [InlineData("Evasion", "Warrior", "evaded by Ally", false)]
    [InlineData("ExplodeOnDeath", "Warrior", "Effects/Prefabs/explode-on-death & Magical hit by Warrior Ally", true)]
    [InlineData("ExplodeProjectile", null, "Magical hit by Shooter Ally", false)]
    [InlineData("FearsomeAttack", null, "M_FearStatus on Enemy", false)]
    [InlineData("FurySwipe", null, "bonus damage Ally", false)]
    [InlineData("ManaBreak", null, "Effects/Prefabs/mana-break at Enemy", false)]
    [InlineData("Panic", null, "M_TauntedStatus on Enemy", false)]
    [InlineData("RailProjectile", null, "ProjectileRailStrategy by Ally", false)]
    [InlineData("Reflection", "Warrior", "Physical, Secondary hit by Warrior Ally", false)]
    [InlineData("RubberProjectile", null, "RubberBulletAddon by Ally", false)]
    [InlineData("Splash", "Shooter", "Effects/Prefabs/splash & Physical, Secondary hit by Shooter Ally", false)]
    [InlineData("SplashAround", "Warrior", "Physical, Secondary hit by Warrior Ally", false)]
    [InlineData("Stun", null, "M_StunStatus on Enemy", false)]
    [InlineData("SuperPunch", "Shooter", "M_SuperPunchStatus on Ally & Physical crit hit by Shooter Ally", false)]
    public void BoughtMutationActsInTheFightsAfter(string names, string cls, string evidence, bool wounded, string item = "Bow")
    {
        using var tutorialDone = NewGame(item);
        foreach (var (name, level) in names.Split(' ').Select((n, i) => (n, i)))
        {
            if (level > 0)
                NextLevel();
            Buy(name, cls);
        }
        var fielded = new Dictionary<string, string>();
        var seen = new HashSet<string>();
        var tokens = evidence.Split(" & ");
        for (var way = SkillTests.WayTo(); way != null && !tokens.All(seen.Contains); way = SkillTests.WayTo())
        {
            foreach (var dir in way)
                SkillTests.Enter(dir);
            SkillTests.Fight(fielded, seen, u => wounded && u.classValue.ToString() == cls);
            seen.UnionWith(session.items.items.Select(i => "stash " + i.name));
        }
        Debug.Log($"[mutations] {names}: seen {string.Join(", ", seen.OrderBy(s => s))}");
        Assert.All(tokens, token => Assert.Contains(token, seen));
    }

    // Boss sense: without it, a boss room away from the team is not on the minimap; with it, the
    // next level's boss room is, from the level's start and after a quit and Continue there.
    [Fact]
    public void BossVisionShowsTheNextLevelsBossRoom()
    {
        using var tutorialDone = NewGame("Bow");
        Assert.DoesNotContain(Room(RoomType.Boss), current.neighbors.Values);
        Assert.Null(DungeonTests.MinimapCell(Room(RoomType.Boss)));
        Buy("BossVision", null);
        NextLevel();
        var boss = Room(RoomType.Boss);
        Assert.DoesNotContain(boss, current.neighbors.Values);
        Assert.Equal(RoomState.Unexplored, boss.state);
        Assert.NotNull(DungeonTests.MinimapCell(boss));
        QuitAndContinue();
        Assert.NotNull(DungeonTests.MinimapCell(Room(RoomType.Boss)));
    }

    // After a quit and Continue, the next level's mutation shop sells that level's treasures:
    // DejaVu is a treasure of level 2 only.
    [Fact]
    public void AfterAContinueTheNextLevelOffersItsOwnTreasures()
    {
        using var tutorialDone = NewGame("Bow");
        QuitAndContinue();
        NextLevel();
        Buy("DejaVu", null);
    }
}
