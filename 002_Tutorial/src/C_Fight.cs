/*
 * Steps both team controllers every frame until one team is dead. It then keeps stepping until
 * projectiles and both teams' end-of-fight work are done, and settles the win or loss with the
 * room and the session. A new fight resets the shared static clock and may raise a start-delay
 * flag. A fight rebuilt from a save only wires models through the four-argument constructor and
 * must then be resumed with Restore. Past two minutes of fight time, units get a periodic damage
 * bonus, and past three minutes a periodic damage-over-time status, both scoped to this fight.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.Scripting;

public class C_Fight {
    /// <summary>
    /// Static flag raised while the optional start delay runs; _Delay clears it, and so does every
    /// constructor.
    /// </summary>
    public static bool delayed;
    /// <summary>
    /// Static fight clock in seconds, shared by all instances and copied into model.time on each
    /// simulation step.
    /// </summary>
    public static float time;
    /// <summary>
    /// Start delay is 3.5 s in KingOfTheHill mode and 0.5 s otherwise.
    /// </summary>
    private float _FIGHT_DELAY => session.mode == GameMode.KingOfTheHill ? 3.5f : 0.5f;
    /// <summary>
    /// Fight time in seconds (120) after which units get the enhance status; the 180 below is the
    /// threshold for the exhaust status.
    /// </summary>
    private const float _MIDDLE_FIGHT_TIME = 2 * 60;
    private const float _LONG_FIGHT_TIME = 3 * 60;
    private M_Session session;
    private M_Fight model;
    private C_Team controller1;
    private C_Team controller2;
    private M_Team team1;
    private M_Team team2;
    private ISubscriptionToken _enhance1Sub;
    private ISubscriptionToken _enhance2Sub;
    private ISubscriptionToken _exhaust1Sub;
    private ISubscriptionToken _exhaust2Sub;
    private static readonly IC_Status<M_DamageBonusOverTimeStatus> _enhanceStatusController
        = M_Status.LookForController<M_DamageBonusOverTimeStatus>();

    private static readonly IC_Status<M_DyingDotStatus> _exhaustStatusController
        = M_Status.LookForController<M_DyingDotStatus>();

    /// <summary>
    /// The chained constructor runs first, so controller1 and controller2 are already set when
    /// BeforeFight is called here.
    /// </summary>
    public C_Fight(M_Fight _fight, M_Team _team1, M_Team _team2): this(_fight, _team1, _team2, false) {
        CS_Paths.Clear();
        time = 0f;
        controller1.BeforeFight();
        controller2.BeforeFight();
        session.triggers.Set(M_SessionTriggers._beforeFight, true);
        if (Services.Options.delayFight) {
            delayed = true;
            Timing.RunCoroutine(_Delay(_FIGHT_DELAY));
        }
        // The fight loop starts at the end of this frame whether or not a delay is running; it
        // never checks delayed.
        Timing.RunCoroutine(_Fight(), Segment.EndOfFrame);
    }

    /// <summary>
    /// Only links the fight model, the two teams and their controllers to each other and starts
    /// nothing, so a restored fight needs Restore afterwards.
    /// </summary>
    public C_Fight(M_Fight _fight, M_Team _team1, M_Team _team2, bool fromSave) {
        delayed = false;
        session = Global.Root.session;
        model = _fight;
        model.controller = this;

        team1 = model.team1 = _team1;
        controller1 = team1.controller;

        team2 = model.team2 = _team2;
        controller2 = team2.controller;

        team1.enemy = team2;
        team2.enemy = team1;
    }

    public void Restore() {
        // Resumes the static clock from the saved model time, so the two- and three-minute
        // thresholds keep counting from where the save left off.
        time = model.time;
        Timing.RunCoroutine(_Fight(), Segment.EndOfFrame);
    }

    private IEnumerator<float> _Delay(float fightDelay) {
        // Uses unscaled time, so the delay elapses even while the game time scale is zero.
        float finishTime = Time.unscaledTime + fightDelay;
        do {
            yield return Timing.WaitForOneFrame;
            // Each idle delay frame also runs a small incremental garbage collection step.
            GarbageCollector.CollectIncremental(2);
        } while (Time.unscaledTime < finishTime);
        delayed = false;
    }

    private IEnumerator<float> _Fight() {
        while (!team1.dead && !team2.dead) {
            yield return Timing.WaitForOneFrame;
            // Frames with no elapsed game time, such as while the time scale is zero, are skipped,
            // so neither the clock nor the teams advance.
            if (Time.deltaTime <= 0f) {
                continue;
            }
            if (model.time >= _MIDDLE_FIGHT_TIME) {
                // This runs on every frame past the threshold; EnhanceUnit and ExhaustUnit return
                // early for a unit that already holds the status for this fight.
                team1.SubscribeUnits(EnhanceUnit, true, ref _enhance1Sub);
                team2.SubscribeUnits(EnhanceUnit, true, ref _enhance2Sub);
            }
            if (model.time >= _LONG_FIGHT_TIME) {
                team1.SubscribeUnits(ExhaustUnit, true, ref _exhaust1Sub);
                team2.SubscribeUnits(ExhaustUnit, true, ref _exhaust2Sub);
            }
            SimulationStep(Time.deltaTime);
        }
        // Reached once at least one team is dead.
        controller1.RemoveTemporaryUnits();
        controller2.RemoveTemporaryUnits();
        AfterOneTeamDied();
        // Keeps simulating until no projectile effect remains in the session and both team
        // controllers report they are finished.
        while (!AreEffectsFinished() || !(controller1.IsFightFinished() && controller2.IsFightFinished())) {
            yield return Timing.WaitForOneFrame;
            if (Time.deltaTime <= 0f) {
                continue;
            }
            SimulationStep(Time.deltaTime);
        }
        yield return Timing.WaitForOneFrame;
        // The tokens are released only when the two-minute threshold was reached, which is the
        // only case in which subscriptions were made.
        if (model.time >= _MIDDLE_FIGHT_TIME) {
            SubscriptionToken.Unsubscribe(_enhance1Sub, _enhance2Sub, _exhaust1Sub, _exhaust2Sub);
        }
        AfterFight();
    }
    
    private void EnhanceUnit(M_Unit unit) {
        if (_enhanceStatusController.HasStatus(unit, model)) { return; }
        var status = _enhanceStatusController.CreateStatus(
            statusOwner: unit,
            scope: StatusScope.Fight | StatusScope.Timed,
            priority: StatusPriority.Temporary,
            referenceModel: model,
            source: "BattleFury",
            commit: true
        );
        // Ticks every 2 s with a value of 10, flagged as a percentage.
        status.tickTimer = 2f;
        status.percentage = true;
        status.value = 10f;
        _enhanceStatusController.Activate(status);
    }
    
    private void ExhaustUnit(M_Unit unit) {
        if (_exhaustStatusController.HasStatus(unit, model)) { return; }
        var status = _exhaustStatusController.CreateStatus(
            statusOwner: unit,
            scope: StatusScope.Fight | StatusScope.Timed,
            priority: StatusPriority.Temporary,
            referenceModel: model,
            source: null,
            commit: true
        );
        status.tickTimer = 3f;
        status.percentage = true;
        status.damage = 10f;
        _exhaustStatusController.Activate(status);
    }
    /// <summary>
    /// Per-instance guard, so units are sent back to their layout positions only once per fight.
    /// </summary>
    private bool sentTeam1Back;
    private void SimulationStep(float delta) {
        controller1.Update();
        controller2.Update();
        controller1.CheckDeath();
        controller2.CheckDeath();
        // As soon as team2 starts dying, the current room's unit layout moves units to their
        // layout positions.
        if (team2.dying && !sentTeam1Back) {
            session.rooms.current.unitLayout.controller.MoveUnitsToLayoutPositions();
            sentTeam1Back = true;
        }
        // Advances the static clock and the model time together; at 60 frames per second, about
        // 7200 steps pass before the 120 s threshold.
        model.time = time += delta;
    }

    private bool AreEffectsFinished() {
        var effects = session.effects;
        // Only projectile effects hold the fight open; any other effect type in the list is
        // ignored.
        for (var i = effects.Count - 1; i >= 0; --i) {
            if (effects[i] is M_ProjectileEffect) {
                return false;
            }
        }
        return true;
    }

    private void AfterOneTeamDied() {
        // Only a surviving team gets AfterEnemyTeamDied; if both died, neither is called.
        if (!team1.dead) {
            controller1.AfterEnemyTeamDied();
        }
        if (!team2.dead) {
            controller2.AfterEnemyTeamDied();
        }
    }

    private void AfterFight() {
        CS_Paths.Clear();
        // The fight counts as won whenever team1 survived, whatever happened to team2.
        var isWin = !team1.dead;
        if (isWin) {
            OnWin();
        } else {
            OnLoss();
        }
        // OnWin or OnLoss has already run; if the fight model was disposed meanwhile, the
        // remaining teardown is skipped.
        if (model.disposed) {
            return;
        }
        controller1.AfterFight();
        controller2.AfterFight();
        // The fight model is disposed before the room and the session are told the result.
        model.Dispose();
        session.rooms.current.controller.AfterFight(isWin);
        // A hunger level of 2 or higher raises the food warning after the fight.
        if (session.food.hungerLevel >= 2) {
            Global.Root.triggers.Set(M_RootTriggers._foodWarning, true);
        }
        session.triggers.Set(M_SessionTriggers._afterFight, true);
        session.controller.EndFight(isWin);
    }

    private void OnLoss() {
        session.controller.Lose();
    }

    private void OnWin() {
        // A win completes the level only in a boss room or in KingOfTheHill mode.
        if (session.rooms.current.type.Has(RoomType.Boss) || session.mode == GameMode.KingOfTheHill) {
            Services.Levels.WinLevel();
        }
    }
}
