/*
 * Runs a quest tied to an extra room through a chain of subscriptions. Accepting the quest marks
 * the room unexplored. Entering that room switches to watching the session stage. After the fight
 * the room's exits are closed, and on the next return to the dungeon stage a one-unit or two-unit
 * quest asset is loaded according to team size. The dialog events of each outcome are prepared
 * once into eventControllers and applied later by index. Private actions are reached by name
 * through CallFunction. The actors list is kept in step with unit disposal through OnBeforeDispose
 * hooks that actorsWithSubscriptions tracks.
 */
using Cysharp.Threading.Tasks;
using Dialogs;
using Dialogs.Events;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class C_Quest
{
    public delegate void QuestEvent();

    /// <summary>
    /// Holds the units whose OnBeforeDispose currently has RemoveActor attached, so the hooks can
    /// be removed later; the list goes back to the pool when the quest model is disposed.
    /// </summary>
    private List<M_Unit> actorsWithSubscriptions = ListPool<M_Unit>.Claim(8);

    private M_Quest model;

    private M_Session session;

    private M_Rooms rooms;

    private SubscriptionToken roomSub;

    private SubscriptionToken stageSub;

    private SubscriptionToken statusSub;

    /// <summary>
    /// Holds one array of prepared event controllers per entry of model.events, in the same order.
    /// </summary>
    private C_Event[][] eventControllers;

    public event QuestEvent OnQuestEvent;

    /// <summary>
    /// A finished quest only binds its model and makes no subscriptions. A quest restored from a
    /// save checks the current room at once and re-hooks its actors, because it skips the
    /// OnReachedPositions step that does this otherwise.
    /// </summary>
    public C_Quest(M_Quest model, bool fromSave)
    {
        this.model = model;
        model.controller = this;
        session = Global.Root.session;
        if (model.status == QuestStatus.Finished)
        {
            return;
        }
        rooms = session.rooms;
        roomSub = rooms.Get(M_Rooms._current).Subscribe(OnCurrentRoom);
        statusSub = model.Get(M_Quest._status).Subscribe(OnStatus);
        MECUtils.Delay(InitOutcomes);
        if (fromSave)
        {
            OnCurrentRoom(rooms.current);
            SubscribeToDispose();
        }
        model.OnDispose += delegate
        {
            ListPool.Release(actorsWithSubscriptions);
        };
    }

    /// <summary>
    /// Finishing a quest clears the questUnit flag on every actor before emptying the list.
    /// </summary>
    private void OnStatus(QuestStatus status)
    {
        switch (status)
        {
            case QuestStatus.Accepted:
                model.extraRoom.Set(M_Room._state, RoomState.Unexplored);
                break;
            case QuestStatus.Finished:
                {
                    for (int i = 0; i < model.actors.Count; i++)
                    {
                        model.actors[i].questUnit = false;
                    }
                    model.actors.Clear();
                    break;
                }
        }
    }

    /// <summary>
    /// Acts only when the accepted quest's extra room becomes current; the room subscription is
    /// then swapped for a stage subscription.
    /// </summary>
    private void OnCurrentRoom(M_Room room)
    {
        if (room != model.extraRoom || model.status != QuestStatus.Accepted)
        {
            return;
        }
        roomSub.Unsubscribe();
        stageSub = session.Get(M_Session._stage).Subscribe(OnEndFight);
    }

    /// <summary>
    /// Waits for the AfterFight stage, closes the extra room, and moves the stage subscription on
    /// to OnReachedPositions.
    /// </summary>
    private void OnEndFight(SessionStage stage)
    {
        if (stage != SessionStage.AfterFight)
        {
            return;
        }
        model.extraRoom.controller.CloseAll();
        stageSub.Unsubscribe();
        stageSub = session.Get(M_Session._stage).Subscribe(OnReachedPositions);
    }

    private async void OnReachedPositions(SessionStage stage)
    {
        if (stage != SessionStage.Dungeon)
        {
            return;
        }
        stageSub.Unsubscribe();
        // Two actors select the two-units asset; a team with a single unit gets the one-unit
        // asset.
        GameObject asset = ((!DetermineActors()) ? (await AssetContainer<GameObject>.Get("Quests/Sci/Extra/one-unit").LoadAsync()) : (await AssetContainer<GameObject>.Get("Quests/Sci/Extra/two-units").LoadAsync()));
        rooms.current.view.CreateQuest(model, asset);
        SubscribeToDispose();
    }

    /// <summary>
    /// The weakest unit becomes the first actor. The second actor is the team's first unit, or its
    /// second unit when the first unit is the weakest. With units [A, B, C], weakest A gives [A, B]
    /// and weakest C gives [C, A].
    /// </summary>
    private bool DetermineActors()
    {
        model.actors.Clear();
        model.actors.Add(FindWeakestUnit());
        CList<M_Unit> units = session.team.units;
        if (units.Count == 1)
        {
            return false;
        }
        model.actors.Add(model.actors[0] != units[0] ? units[0] : units[1]);
        return true;
    }

    /// <summary>
    /// Keeps the last live quest zombie among the actors, then rebuilds the list. The first unit at
    /// a guaranteed position that is not the zombie comes first, followed by the zombie. If only
    /// the zombie remains, it is added twice so there are still two entries. The zombie's name and
    /// gender are stored in the dialog variables.
    /// </summary>
    private void RedefineActors()
    {
        M_Unit zombie = null;
        for (int i = 0; i < model.actors.Count; i++)
        {
            M_Unit actor = model.actors[i];
            if (!actor.disposed && !actor.dead && actor.questUnit && actor.classValue == Class.Zombie)
            {
                zombie = actor;
            }
        }
        model.hasZombie = zombie != null;
        model.actors.Clear();
        M_UnitLayout layout = model.room.unitLayout;
        Vector2Int[] guaranteedPositions = layout.guaranteedPositions;
        for (int i = 0; i < guaranteedPositions.Length; i++)
        {
            if (layout.units.TryGetValue(guaranteedPositions[i], out var value) && value != zombie)
            {
                model.actors.Add(layout.units[guaranteedPositions[i]]);
                break;
            }
        }
        if (zombie != null)
        {
            model.actors.Add(zombie);
            if (model.actors.Count == 1)
            {
                model.actors.Add(zombie);
            }
            model.variables["name"] = "{:loc:" + zombie.name + "}";
            model.variables["gender"] = zombie.gender;
        }
    }

    /// <summary>
    /// Removes every earlier hook before hooking the current actors, so calling this again never
    /// attaches RemoveActor twice to the same unit.
    /// </summary>
    private void SubscribeToDispose()
    {
        for (int i = 0; i < actorsWithSubscriptions.Count; i++)
        {
            actorsWithSubscriptions[i].OnBeforeDispose -= RemoveActor;
        }
        actorsWithSubscriptions.Clear();
        for (int j = 0; j < model.actors.Count; j++)
        {
            model.actors[j].OnBeforeDispose += RemoveActor;
            actorsWithSubscriptions.Add(model.actors[j]);
        }
    }

    /// <summary>
    /// The result flag is left unchanged; the only effect is to drop the unit from the actors of a
    /// quest that is not yet disposed.
    /// </summary>
    private void RemoveActor(Model unit, ref bool result)
    {
        if (!model.disposed)
        {
            model.actors.Remove((M_Unit)unit);
        }
    }

    /// <summary>
    /// The first actor is unhooked before the downgrade so RemoveActor cannot drop it from actors
    /// while it is replaced in place at index 0.
    /// </summary>
    private async UniTaskVoid ReplaceUnit()
    {
        model.actors[0].OnBeforeDispose -= RemoveActor;
        actorsWithSubscriptions.Remove(model.actors[0]);
        M_Unit unit = await Services.Player.DownGradeUnit(model.actors[0], Class.Zombie);
        if (!model.disposed)
        {
            unit.traits |= Traits.Spawning;
            unit.questUnit = true;
            unit.view.animator.Play("resurrection", -1, 0.0);
            model.actors[0] = unit;
            // Listeners are notified only after the zombie is in actors and before the dispose
            // hooks are rebuilt.
            this.OnQuestEvent();
            SubscribeToDispose();
        }
    }

    private async UniTaskVoid CreateZombie()
    {
        M_Unit unit = await Services.Player.CreateUnit(Class.Zombie);
        if (!model.disposed)
        {
            unit.traits |= Traits.Spawning;
            unit.questUnit = true;
            unit.view.animator.Play("resurrection", -1, 0.0);
            model.actors.Add(unit);
            this.OnQuestEvent();
            SubscribeToDispose();
        }
    }

    private void FinishQuestExtra()
    {
        rooms.current.controller.OpenAll();
    }

    /// <summary>
    /// Only classes in Const.PlayerClassValues count. A Novice beats any other class. Among
    /// Novices, lower level wins, then lower health. Among other classes, lower item quality wins,
    /// then level, then health. When no unit counts, units[0] is returned.
    /// </summary>
    private M_Unit FindWeakestUnit()
    {
        CList<M_Unit> units = session.team.units;
        if (units.Count == 1 && Const.PlayerClassValues.Contains(units[0].classValue))
        {
            return units[0];
        }
        M_Unit weakest = units[0];
        for (int i = 0; i < units.Count; i++)
        {
            M_Unit candidate = units[i];
            if (!Const.PlayerClassValues.Contains(candidate.classValue))
            {
                continue;
            }
            if (!Const.PlayerClassValues.Contains(weakest.classValue))
            {
                weakest = candidate;
            }
            else if (candidate.classValue == Class.Novice)
            {
                if (weakest.classValue != Class.Novice)
                {
                    weakest = candidate;
                }
                else if (weakest.classValue == Class.Novice && (candidate.level < weakest.level || (candidate.level == weakest.level && candidate.health < weakest.health)))
                {
                    weakest = candidate;
                }
            }
            else if (weakest.classValue != Class.Novice && (candidate.item.quality < weakest.item.quality || (candidate.item.quality == weakest.item.quality && (candidate.level < weakest.level || (candidate.level == weakest.level && candidate.health < weakest.health)))))
            {
                weakest = candidate;
            }
        }
        return weakest;
    }

    public void CallFunction(string name)
    {
        // The name must match a private instance method that takes no parameters.
        GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
    }

    /// <summary>
    /// Picks the dialog root. An acquired quest uses root 1 if it has a zombie, otherwise 2. A
    /// finished quest uses 1 if the zombie was given away, otherwise 2. Any other status accepts
    /// every id.
    /// </summary>
    public bool IsNextRoot(int id)
    {
        return model.status switch
        {
            QuestStatus.Acquired => model.hasZombie ? (id == 1) : (id == 2),
            QuestStatus.Finished => model.gaveZombieAway ? (id == 1) : (id == 2),
            _ => true,
        };
    }

    public void BeforeActivation()
    {
        switch (model.status)
        {
            case QuestStatus.Acquired:
                RedefineActors();
                break;
            // The first unit found at a guaranteed position is appended without clearing actors
            // first.
            case QuestStatus.Accepted:
                {
                    M_UnitLayout layout = model.room.unitLayout;
                    Vector2Int[] guaranteedPositions = layout.guaranteedPositions;
                    for (int i = 0; i < guaranteedPositions.Length; i++)
                    {
                        if (layout.units.TryGetValue(guaranteedPositions[i], out var _))
                        {
                            model.actors.Add(layout.units[guaranteedPositions[i]]);
                            break;
                        }
                    }
                    break;
                }
        }
        SubscribeToDispose();
    }

    /// <summary>
    /// Returns false as long as any actor is still moving.
    /// </summary>
    public bool HaveActorsReachedPlaces()
    {
        CList<M_Unit> actors = model.actors;
        for (int i = actors.Count - 1; i >= 0; i--)
        {
            if (C_UnitDungeon.IsUnitMoving(actors[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Quest zombies are hidden and their health set to 0 through Set, so observers are notified.
    /// </summary>
    private void RemoveZombie()
    {
        for (int i = 0; i < model.actors.Count; i++)
        {
            M_Unit actor = model.actors[i];
            if (actor.questUnit && actor.classValue == Class.Zombie)
            {
                actor.Set(M_Unit._traits, actor.traits | Traits.Hidden);
                actor.Set(M_Unit._health, 0f);
            }
        }
    }

    /// <summary>
    /// The variables are cleared once before preparation, so every outcome's events share the same
    /// dictionary; only the first element of each prepared tuple is kept.
    /// </summary>
    private void InitOutcomes()
    {
        eventControllers = new C_Event[model.events.Length][];
        model.variables.Clear();
        for (int i = 0; i < model.events.Length; i++)
        {
            (eventControllers[i], _, _) = Services.Dialogs.PrepareEvents(model.events[i], 1, model.variables);
        }
    }

    /// <summary>
    /// The index is 1-based, so outcome 1 applies eventControllers[0].
    /// </summary>
    public void ApplyOutcome(int index)
    {
        V_MutationIcon.block = true;
        Services.Dialogs.ApplyEvents(eventControllers[index - 1]);
    }
}
