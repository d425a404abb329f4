using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;
using static TestRun;

// Skills and attacks in fights that the data fields, started as a player does (F).
public class SkillTests
{
    static M_Session session => Global.Root.session;

    // Through the door (a click on it) into the first neighbour of the current room with enemies,
    // then F.
    static M_Fight NextFight()
    {
        var from = session.rooms.current;
        var dir = from.doors.Keys.First(d => from.controller.GetNeighbor(d).fightResult == 0);
        Mouse.current.MoveTo(MainCamera.Instance.camera.WorldToScreenPoint(from.doors[dir].view.transform.position));
        UnityPlayer.Frame();
        Mouse.current.Press(MouseButton.Left);
        UnityPlayer.Frame();
        Mouse.current.Release(MouseButton.Left);
        Assert.True(UnityPlayer.RunUntil(() => session.rooms.current != from && session.stage == SessionStage.Dungeon, 600), $"room not entered; stage {session.stage}");
        Tap(Key.F);
        Assert.True(UnityPlayer.RunUntil(() => session.stage == SessionStage.Fight, 600), $"no fight; stage {session.stage}");
        return session.fight;
    }

    [Fact]
    public void ShootersAttackSpeedAuraHoldsInEveryFight()
    {
        Assert.True(GameHost.StartNewGame(), "no session");
        var shooter = session.team.units.Single(u => u.classValue == Class.Shooter);
        for (int i = 1; i <= 3; i++)
        {
            NextFight();
            Assert.True(shooter.asMult > 1.1f, $"fight {i}: the shooter's attack speed x{shooter.asMult}");
            foreach (var enemy in session.fight.team2.units)
                enemy.damage = 0f;
            Assert.True(UnityPlayer.RunUntil(() => session.stage == SessionStage.Dungeon, 60 * 150), $"fight {i} not over; stage {session.stage}");
        }
    }
}
