/*
 * Helpers for a team's units: collecting the live units of one class, and subscribing to units
 * inserted into the team.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

public static class TeamExtensions {
    [NotNull] public static List<M_Unit> GetUnitsByClass(this M_Team team, Class @class) {
        var results = new List<M_Unit>();

        team.GetUnitsByClass(@class, results);

        return results;
    }

    public static void GetUnitsByClass(this M_Team team, Class @class, List<M_Unit> list) {
        var unitCount = team.unitCount;

        // Walks from the last index down, so results come in reverse index order; null, disposed
        // and dead units are skipped.
        for (var i = unitCount - 1; i >= 0; i--) {
            var unit = team.units[i];
            if (unit == null || unit.disposed || unit.dead) {
                continue;
            }

            if (unit.classValue == @class) {
                list.Add(unit);
            }
        }
    }

    public static void SubscribeUnits(
        this M_Team team,
        ListObservable<M_Unit>.InsertedDelegate action,
        bool execute,
        [NotNull] ref ISubscriptionToken token
    ) {
        // A non-null token means a subscription already exists, so repeat calls do nothing.
        if (token != null) {
            return;
        }

        token = team.Get(M_Team._units).Cast<ListObservable<M_Unit>>().SubscribeToInserted(action);

        // With execute set, the existing units are also passed to action, so it sees both present
        // and later units.
        if (execute) {
            for (var i = 0; i < team.units.Count; i++) {
                action(team.units[i]);
            }
        }
    }
}
