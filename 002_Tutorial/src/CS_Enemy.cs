/*
 * Builds the enemy team for a fight. The first CreateTeam reads each enemy entry of the current
 * room layout, starts one asynchronous unit creation per entry and waits for all of them. It then
 * plays idle on each unit, assigns the team, registers the unit with the team controller and
 * places it at its grid cell. The second overload restores the fight's saved second team instead.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using static Loader;
using static Services;
using static SerializationUtils;

public static class CS_Enemy
{
    public static async UniTask<M_Team> CreateTeam(M_Session session)
    {
        var team = new M_Team() { identity = Team.Enemy };
        var controller = new C_Team(team, false);

        // In King of the Hill mode, enemy mutations from the loaded data are applied to the
        // controller before any unit is created.
        if (session.mode == GameMode.KingOfTheHill && Loader.data.ContainsKey("EnemyMutations"))
            controller.InitMutations(Loader.data["EnemyMutations"], false);

        M_Room room = session.rooms.current;

        var asyncOperations = ListPool<UniTask<M_Unit>>.Claim(8);
        var places = ListPool<Vector2Int>.Claim(8);

        foreach (var kvp in room.roomLayout.enemies)
        {
            places.Add(kvp.Key);

            JToken data = kvp.Value;
            M_Item item = null;
            string itemName;

            // An item is created only when the Item token is not JSON null and holds a non-blank
            // string. When there is an item, the unit class comes from it instead of from the
            // Class field.
            if (data["Item"].Type != JTokenType.Null && !string.IsNullOrWhiteSpace(itemName = data.Get("Item", (string)null)))
                item = Items.CreateItem(itemName);

            var unitClass = item != null ? item.classValue : EnumUtils.ToEnum<Class>(data.Get<string>("Class"));
            int level = data.Get("Level", 1);
            float health = data.Get("Health", -1f);

            string name = data.Get<string>("Name"),
                surname = data.Get<string>("Surname");
            bool? gender = data.Value<bool?>("Gender");

            asyncOperations.Add(controller.CreateUnit(unitClass, level, item, null, name, surname, gender, health));
        }

        // WhenAll returns results in the order the tasks were added, which keeps results[i] paired
        // with places[i].
        var results = await UniTask.WhenAll(asyncOperations);

        // If the room was disposed during the wait, no unit is placed and null is returned.
        if (room.disposed)
            return null;

        for (int i = 0; i < results.Length; i++)
        {
            var unit = results[i];
            unit.view.animator.Play("idle");
            unit.Set(M_Unit._team, team);
            controller.AddUnit(unit);
            room.view.PositionUnit(places[i], unit.view);
        }

        ListPool<UniTask<M_Unit>>.Release(asyncOperations);
        ListPool<Vector2Int>.Release(places);

        return team;
    }

    public static async UniTask<M_Team> CreateTeam(M_Session session, bool fromSave)
    {
        var team = session.fight.team2;
        var controller = new C_Team(team, fromSave: true);
        await controller.Restore();

        return team;
    }

}
