/*
 * Runs one unit through play. Update advances the unit's action controllers only while the session
 * is in the Fight stage. It then fires every status timer and ticks the behaviour tree until no
 * node asks for another pass. Init builds actions and skills from session data, and Init(true)
 * rebuilds controllers over saved models. Both then attach a behaviour tree whose FightSelector
 * gets one subtree per action that has a BTName. A knockback is stored on the model and advanced
 * each frame until FinalizeKnockback applies its damage and frees the unit. The events let skills
 * and statuses adjust damage, crit, evasion and projectiles.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using NodeCanvas.Framework.Internal;
using UnityEngine;
using static C_Fight;
using Object = UnityEngine.Object;

/// <summary>
/// The constructor links the model back to this controller through fightController and caches
/// Global.Root.session, so the unit should be built once that session exists.
/// </summary>
public class C_Unit {
    public delegate void AfterArmorAppliedDelegate(M_Damage damage, M_Unit unit);

    public delegate void AfterResistanceAppliedDelegate(M_Damage damage, M_Unit unit);

    public delegate void BeforeArmorAppliedDelegate(M_Damage damage, M_Unit unit);

    public delegate void BeforeResistanceAppliedDelegate(M_Damage damage, M_Unit unit);

    /// <summary>
    /// Handlers receive the running multiplier by reference and may change it; see GetCritMult.
    /// </summary>
    public delegate void CritMultDelegate(ref float critMult);

    public delegate void DamageCreatedDelegate(M_Damage damage);

    /// <summary>
    /// Handlers receive the running evasion result by reference; see TryToEvade.
    /// </summary>
    public delegate void EvasionDelegate(ref bool success);

    public delegate void HealDelegate(M_Damage damage);

    public delegate void PhysicalDamageDelegate(M_Damage damage, M_Unit unit);

    /// <summary>
    /// Shared by every unit and reassigned by each LoadBehaviorTrees call; AddAction reads it, so
    /// trees must have been loaded at least once first.
    /// </summary>
    private static MultiAssetContainer<BehaviourTree> asset;
    protected M_Unit model;
    private M_Session session;
    private V_Unit view;

    public C_Unit(M_Unit _unit, V_Unit _view) {
        model = _unit;
        model.fightController = this;
        view = _view;
        session = Global.Root.session;
    }

    public void Update() {
        // Only action controllers are gated by stage and death; status timers and the tree tick
        // below run every frame.
        if (session.stage == SessionStage.Fight && !model.dead)
            for (var i = 0; i < model.actions.Count; i++) {
                model.actions[i].controller.Update();
            }

        var statuses = model.statuses;

        // Walks backwards so that if a status removes itself from the list inside OnTimer, the
        // next one is not skipped.
        for (var i = statuses.Count - 1; i >= 0; i--) {
            statuses[i].CallController(
                (_c, _m) => { _c.OnTimer(_m); }
            );
        }

        Tick();
    }

    /// <summary>
    /// Tree nodes can set model.tick to ask for another pass in the same frame; status keeps the
    /// result of the last pass.
    /// </summary>
    public void Tick() {
        model.tick = true;
        // The loop always runs at least once because tick was just set, so this initial Failure is
        // always overwritten.
        var status = global::NodeCanvas.Framework.Status.Failure;

        while (model.tick) {
            model.tick = false;
            status = model.view.tree.Tick();
        }

        // Falls back to the idle animation when the tree found nothing to do, but only in a fight
        // and once the animation end time has passed (time comes from C_Fight).
        if (status == global::NodeCanvas.Framework.Status.Failure &&
            model.view.animator.currentName != "idle" && session.stage == SessionStage.Fight &&
            time >= model.animEndTime) model.view.animator.Play("idle");
    }

    /// <summary>
    /// Consumes the pending path: clears hasNewPath, hands model.path to the view and sets busy to
    /// false, while Stop sets it back to true.
    /// </summary>
    public void Move() {
        model.hasNewPath = false;
        view.Move(model.path);
        model.busy = false;
    }

    public void Stop() {
        view.Stop();
        model.busy = true;
    }

    public void BeforeFight() {
        // In King of the Hill, health and mana are clamped to the current totals, e.g. health 150
        // with totalMaxHealth 120 becomes 120.
        if (session.mode == GameMode.KingOfTheHill) {
            model.Set(M_Unit._health, Mathf.Min(model.health, model.totalMaxHealth));
            model.Set(M_Unit._mana, Mathf.Min(model.mana, model.totalMaxMana));
        }

        var actions = model.actions;
        for (var i = 0; i < actions.Count; i++) actions[i].controller.BeforeFight();

        var passiveSkills = model.passiveSkills;

        for (var i = 0; i < passiveSkills.Count; i++) passiveSkills[i].controller.BeforeFight();

        var statuses = model.statuses;
        for (var i = 0; i < statuses.Count; i++) {
            statuses[i].CallController(
                (_c, _m) => { _c.BeforeFight(_m); }
            );
        }
    }

    public void AfterFight() {
        // Only surviving units are stopped and refilled to totalMaxMana; statuses are not notified
        // here but in RemoveFightStatuses.
        if (!model.dead) {
            view.Stop();
            model.mana = model.totalMaxMana;
        }

        var actions = model.actions;
        for (var i = 0; i < actions.Count; i++) actions[i].controller.AfterFight();


        var passiveSkills = model.passiveSkills;
        for (var i = 0; i < passiveSkills.Count; i++) passiveSkills[i].controller.AfterFight();


        // Cleared last, so anything reading model.team after AfterFight sees null.
        model.team = null;
    }

    public void RemoveFightStatuses() {
        var statuses = model.statuses;

        // Reverse order for the same reason as in Update, as a status may leave the list in its
        // AfterFight.
        for (var i = statuses.Count - 1; i >= 0; i--) {
            statuses[i].CallController(
                (_c, _m) => { _c.AfterFight(_m); }
            );
        }
    }

    public void Die() {
        // Units already dead are ignored.
        if (model.dead) return;

        view.Die();

        model.Set(M_Unit._traits, model.traits | Traits.Dead);

        if (model.teamIdentity == Team.Enemy) {
            // Gold grows geometrically with level: goldReward 10, rewardMultiplier 1.5,
            // currentLevel 3 gives 10 × 1.5² = 22.5, and level 1 pays goldReward unchanged.
            var unitKilledReward = model.goldReward * Mathf.Pow(session.rewardMultiplier, session.levels.currentLevel - 1);
            session.goldUpdater.Update(unitKilledReward, true);
            // Experience goes to the opposing team's controller, with the killed model passed in.
            model.team.enemy.controller.GetExperience(model);
        }
    }

    public void BecomeCorpse() {
        view.Corpse();

        var traits = Traits.Corpse;

        // A corpse is Usable unless the animator hides it on death or the unit is already Hidden,
        // in which case it becomes Hidden instead.
        if (!view.animator.hideOnDeath && !model.traits.Has(Traits.Hidden))
            traits |= Traits.Usable;
        else
            traits |= Traits.Hidden;

        model.Set(M_Unit._traits, model.traits | traits);

        // Outside a fight the corpse leaves the team and layout at once, and the room creates a
        // corpse object for it.
        if (session.stage != SessionStage.Fight) {
            var selectFromList = false;

            session.rooms.current.unitLayout.view.RemoveDeadUnitsFromSelection();

            if (model == session.player.selected) {
                // Measured after dead units were removed from the selection, so it counts only
                // living selected units that can take over.
                selectFromList = session.rooms.current.unitLayout.view.selectedUnits.Count > 0;

                session.player.controller.Deselect();
            }

            session.team.controller.RemoveUnit(model);
            session.rooms.current.unitLayout.controller.RemoveUnit(model);
            session.rooms.current.controller.CreateCorpse(model);

            // Reselection comes after all removals, so the corpse cannot be picked again.
            if (selectFromList) session.rooms.current.unitLayout.view.SelectMainUnit();
        }
    }

    public bool DestroyIfFightFinished(M_Team team) {
        // The fight counts as finished when this team or its enemy is missing or dead; the view
        // then returns to the pool under prefabName and the model is disposed.
        if (team == null || team.dead || team.enemy == null || team.enemy.dead) {
            Services.UnitPool.Release(model.prefabName, model.view);

            model.Dispose();

            return true;
        }

        return false;
    }

    public void ApplyKnockBack(M_Knockback knockback) {
        // Unless overrideAttributes is set, Fly needs Throwable and Push needs Pushable; an immune
        // unit still takes the knockback's damage at once, and the knockback is discarded.
        if (!knockback.overrideAttributes) {
            if ((knockback.type == KnockbackType.Fly && !model.attributes.Has(Attributes.Throwable)) ||
                (knockback.type == KnockbackType.Push && !model.attributes.Has(Attributes.Pushable))) {
                if (knockback.damage != null) CS_Damage.Apply(knockback.damage);

                knockback.Dispose();

                return;
            }
        }

        // Hidden units discard the new knockback and drop any current one without applying its
        // damage.
        if (model.hidden) {
            knockback.Dispose();
            model.knockback = null;
            return;
        }

        // A knockback already in progress has its damage applied and is disposed before the new
        // one replaces it.
        if (model.knockback != null && model.knockback.damage != null) {
            CS_Damage.Apply(model.knockback.damage);
            model.knockback.Dispose();
        }


        model.knockback = knockback;

        // CantMove stays set until FinalizeKnockback clears it.
        model.traits |= Traits.CantMove;

        view.Stop();

        // Push knockbacks get no start call here; they are driven frame by frame through
        // ApplyPushKnockback.
        if (knockback.type == KnockbackType.Fly || knockback.type == KnockbackType.Dodge) view.StartKnockbackFly();
    }

    /// <summary>
    /// Returns true on the frame the push ends, after finalizing it. Speed changes by a·deltaTime
    /// and never drops below 0, e.g. speed 4, a −8, deltaTime 0.1 gives 3.2.
    /// </summary>
    public bool ApplyPushKnockback() {
        var knockback = model.knockback;
        var reachedCell = view.KnockbackPush(knockback.dir, knockback.speed);

        knockback.speed = Mathf.Max(knockback.speed + knockback.a * Time.deltaTime, 0f);

        if (knockback.speed <= 0f || reachedCell) {
            FinalizeKnockback();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true exactly once, the first frame the flight has slowed to 75% of originalSpeed or
    /// reached a cell. With originalSpeed 8 that is when speed ≤ 6. It does not finalize; the
    /// caller must later call FinalizeKnockback.
    /// </summary>
    public bool ApplyFlyKnockback() {
        var knockback = model.knockback;

        // A Dodge still in its In stage neither moves nor slows.
        if (knockback.type == KnockbackType.Dodge && knockback.stage == KnockbackStage.In) return false;

        var reachedCell = false;

        if (knockback.speed > 0f) reachedCell = view.KnockbackFly(knockback.dir, knockback.speed);

        if (reachedCell)
            knockback.speed = 0f;
        else
            knockback.speed = Mathf.Max(knockback.speed + knockback.a * Time.deltaTime, 0f);

        if (!knockback.fell && (knockback.speed <= knockback.originalSpeed * 0.75f || reachedCell)) {
            knockback.fell = true;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Expects model.knockback to be set; the unit is freed, pending damage applied, and the view
    /// claims the cell it ended on.
    /// </summary>
    public void FinalizeKnockback() {
        model.traits &= ~Traits.CantMove;

        if (model.knockback.damage != null) CS_Damage.Apply(model.knockback.damage);


        model.knockback.Dispose();
        model.knockback = null;
        view.OccupyCurrentPosition(true);
    }

    public event DamageCreatedDelegate OnDamageCreated;


    public void PublishDamageCreated(M_Damage damage) {
        if (OnDamageCreated != null) OnDamageCreated.Invoke(damage);
    }


    public event Action<M_ProjectileEffect> OnBeforeProjectileCreated;


    public void PublishBeforeProjectileCreated(M_ProjectileEffect projectile) {
        OnBeforeProjectileCreated?.Invoke(projectile);
    }


    public event Action<M_ProjectileEffect> OnProjectileCreated;


    public void PublishProjectileCreated(M_ProjectileEffect projectile) {
        OnProjectileCreated?.Invoke(projectile);
    }




    public event PhysicalDamageDelegate OnPhysicalDamage;


    /// <summary>
    /// Passes this controller's own model as the unit argument.
    /// </summary>
    public void RaiseOnPhysicalDamage(M_Damage damage) {
        if (OnPhysicalDamage != null) OnPhysicalDamage.Invoke(damage, model);
    }


    public event HealDelegate OnHeal;


    public void RaiseOnHeal(M_Damage damage) {
        if (OnHeal != null) OnHeal.Invoke(damage);
    }


    public event BeforeArmorAppliedDelegate OnBeforeArmorApplied;


    public void RaiseOnBeforeArmorApplied(M_Damage damage) {
        if (OnBeforeArmorApplied != null) OnBeforeArmorApplied.Invoke(damage, model);
    }


    public event AfterArmorAppliedDelegate OnAfterArmorApplied;


    public void RaiseOnAfterArmorApplied(M_Damage damage) {
        if (OnAfterArmorApplied != null) OnAfterArmorApplied.Invoke(damage, model);
    }


    public event BeforeResistanceAppliedDelegate OnBeforeResistanceApplied;


    public void RaiseOnBeforeResistanceApplied(M_Damage damage) {
        if (OnBeforeResistanceApplied != null) OnBeforeResistanceApplied.Invoke(damage, model);
    }


    public event AfterResistanceAppliedDelegate OnAfterResistanceApplied;


    public void RaiseOnAfterResistanceApplied(M_Damage damage) {
        if (OnAfterResistanceApplied != null) OnAfterResistanceApplied.Invoke(damage, model);
    }


    public event CritMultDelegate OnModifyCrit;


    /// <summary>
    /// Starts at 1 and lets each handler adjust it in subscription order; with no handlers the
    /// multiplier is 1.
    /// </summary>
    public float GetCritMult() {
        var critMult = 1f;

        if (OnModifyCrit != null) OnModifyCrit.Invoke(ref critMult);

        return critMult;
    }


    public event EvasionDelegate OnTryToEvade;


    public void TryToEvade(M_Damage damage) {
        // Only physical damage that is neither Secondary nor CantBeEvaded is rolled; other damage
        // keeps its evaded flag untouched.
        if (!damage.type.Has(DamageType.Physical) || damage.type.HasAny(DamageType.Secondary | DamageType.CantBeEvaded))
            return;

        var evaded = false;

        // Handlers see and may overwrite each other's result through the ref, so the value left
        // after the last one is stored.
        if (OnTryToEvade != null) OnTryToEvade.Invoke(ref evaded);

        damage.evaded = evaded;
    }

    /// <summary>
    /// Builds a new unit. The default attack comes first unless the unit has CantAttack. Skills are
    /// read from skillIds last to first and constructed by reflection from res.csClass. The class
    /// skill follows, then fear and fallback for mobile units. Finally the actions are sorted by
    /// priority and the behaviour trees loaded.
    /// </summary>
    public async UniTask Init() {
        if (!model.attributes.Has(Attributes.CantAttack)) InitDefaultAttack(false);

        if (model.skillIds != null)
            for (var i = model.skillIds.Count - 1; i >= 0; i--) {
                var res = session.data.skills.skills[model.skillIds[i]];
                var controllerType = Type.GetType("C_" + res.csClass + "Skill");
                // A controller whose model is named otherwise (C_ExplodeOnDeathSkill's M_ExplodeSkill) takes its own.
                var modelType = Type.GetType("M_" + res.csClass + "Skill") ?? controllerType.GetConstructors()[0].GetParameters()[0].ParameterType;
                if (!res.passive) {
                    if (modelType == null) modelType = typeof(M_ActiveSkill);

                    // Active skills go into both actions and activeSkills, while passive ones go
                    // only into passiveSkills and get no behaviour subtree.
                    var skill = Activator.CreateInstance(modelType) as M_ActiveSkill;
                    skill.name = res.csClass;
                    skill.subType = res.subType;
                    model.actions.Add(skill);
                    model.activeSkills.Add(skill);
                    Activator.CreateInstance(controllerType, skill, model, res.parameters);
                } else {
                    if (modelType == null) modelType = typeof(M_PassiveSkill);

                    var skill = Activator.CreateInstance(modelType) as M_PassiveSkill;
                    skill.name = res.csClass;
                    skill.subType = res.subType;
                    model.passiveSkills.Add(skill);
                    Activator.CreateInstance(controllerType, skill, model, res.parameters);
                }
            }

        ConstructClassSkill();

        // Fear and fallback are added only when the unit can move, meaning no CantMove and speed
        // above 0.
        if (!model.attributes.Has(Attributes.CantMove) && model.speed > 0f) {
            var fearAction = new M_Action { name = "fear" };

            model.actions.Add(fearAction);
            new C_FearAction(fearAction, model);

            var fallback = new M_Action { name = "fallback" };

            model.actions.Add(fallback);
            new C_MoveToAllyFallback(fallback, model);
        }

        // Sorting before the trees load makes the FightSelector receive subtrees in priority
        // order.
        model.actions.InsertionSort(Utils.actionPriorityComparison);

        await LoadBehaviorTrees();
    }

    /// <summary>
    /// Reattaches controllers to models restored from a save. Fallback, the default attack, the
    /// class skill and fear are wired first. Then any action or passive whose name resolves to a
    /// C_&lt;name&gt;Skill type gets one, and other names are skipped.
    /// </summary>
    public async UniTask Init(bool fromSave)
    {
        var attack = FindAttack("fallback");
        if (attack != null)
            new C_MoveToAllyFallback(attack, model, true);

        if (!model.attributes.Has(Attributes.CantAttack))
            InitDefaultAttack(true);

        ConstructClassSkill(true);

        var fear = FindAttack("fear");
        if (fear != null)
            new C_FearAction(fear, model, true);

        for (var i = 0; i < model.actions.Count; i++) {
            var action = model.actions[i];

            var controllerType = Type.GetType("C_" + action.name + "Skill");
            if (controllerType == null) continue;

            Activator.CreateInstance(controllerType, action, model, true);
        }

        for (var i = 0; i < model.passiveSkills.Count; i++) {
            var ps = model.passiveSkills[i];

            var controllerType = Type.GetType("C_" + ps.name + "Skill");
            if (controllerType == null) continue;

            Activator.CreateInstance(controllerType, ps, model, true);
        }

        // Corpses get no tree; otherwise the saved blackboard is applied once the tree exists,
        // then dropped.
        if (!model.corpse) {
            await LoadBehaviorTrees();
            ((Blackboard)view.tree.blackboard).Deserialize(model.serializedBlackboard, null, true);
            model.serializedBlackboard = null;
        }

        // Each status is re-registered with the pool before its controller restores it, in reverse
        // order.
        for (var i = model.statuses.Count - 1; i >= 0; i--) {
            var status = model.statuses[i];
            M_Status.RegisterToPool(status);
            status.CallController(
                (_c, _m) => { _c.Restore(_m); }
            );
        }
    }

    /// <summary>
    /// Creates the tree owner only once per view, on the base tree NC-BaseUnit. Update mode is
    /// Manual so it advances only through Tick. Each action with a BTName then gets a subtree under
    /// the node tagged FightSelector.
    /// </summary>
    private async UniTask LoadBehaviorTrees() {
        asset = MultiAssetContainer<BehaviourTree>.Get("BehaviorTrees");
        await asset.LoadAsync();

        if (!view.tree) {
            view.tree = view.gameObject.AddComponent<BehaviourTreeOwner>();
            view.tree.behaviour = asset.Find("NC-BaseUnit");
            view.tree.blackboard = view.GetComponent<Blackboard>();
            view.tree.firstActivation = GraphOwner.FirstActivation.OnStart;
            view.tree.enableAction = GraphOwner.EnableAction.DoNothing;
            view.tree.disableAction = GraphOwner.DisableAction.DoNothing;
            view.tree.updateMode = Graph.UpdateMode.Manual;
            view.tree.preInitializeSubGraphs = true;
            view.tree.repeat = true;
            view.tree.Initialize();
        }

        var selector = view.tree.behaviour.GetNodeWithTag<Selector>("FightSelector");

        for (var i = 0; i < model.actions.Count; i++) {
            var key = model.actions[i].controller.BTName;

            if (key == null) continue;

            var subtree = LoadSubTree(asset.Find(key), model.actions[i]);
            view.tree.behaviour.ConnectNodes(selector, subtree);
        }

        if (!view.tree.isRunning) view.tree.StartBehaviour();
    }

    /// <summary>
    /// Adds a SubTree node and maps each exposed, non-property-bound variable, skipping separators.
    /// actionName is fixed to the action's name and attackState to the action's value. All others
    /// are bound to the parent graph's blackboard and start from the subgraph's default.
    /// </summary>
    private SubTree LoadSubTree(BehaviourTree btAsset, M_Action action) {
        var subtree = view.tree.behaviour.AddNode<SubTree>();
        view.tree.behaviour.UpdateNodeIDs(true);
        subtree.subGraph = btAsset;
        var variables = subtree.subGraph.blackboard.variables.Values;
        subtree.variablesMap = new List<BBMappingParameter>();

        foreach (var variable in variables) {
            if (variable is Variable<VariableSeperator>) continue;

            if (variable.isExposedPublic && !variable.isPropertyBound) {
                var mapping = new BBMappingParameter(variable) { name = variable.name };
                mapping.SetType(variable.varType);
                mapping.canWrite = true;

                if (variable.name == "actionName") {
                    mapping.useBlackboard = false;
                    mapping.value = action.name;
                } else if (variable.name == "attackState") {
                    mapping.canRead = true;
                    mapping.useBlackboard = false;
                    mapping.value = action.attackState;
                } else {
                    mapping.canRead = true;
                    mapping.useBlackboard = true;
                    mapping.bb = subtree.graph.blackboard;
                    mapping.value = variable.value;
                }

                subtree.variablesMap.Add(mapping);
            }
        }

        return subtree;
    }

    /// <summary>
    /// Adds an action mid-game and uses its sorted position as the selector child index. The tree
    /// is stopped while the subtree is connected and then restarted. An action without a BTName
    /// stays in the list with no subtree.
    /// </summary>
    public void AddAction(M_ActiveSkill action) {
        var selector = view.tree.behaviour.GetNodeWithTag<Selector>("FightSelector");
        model.actions.Add(action);
        model.actions.InsertionSort(Utils.actionPriorityComparison);
        var index = model.actions.IndexOf(action);
        var key = action.controller.BTName;

        if (key == null) return;

        view.tree.StopBehaviour(true);
        var subtree = LoadSubTree(asset.Find(key), action);
        view.tree.behaviour.ConnectNodes(selector, subtree, index);
        action.controller.SetAnimationParameters();
        view.tree.StartBehaviour();
    }

    private M_Action InitDefaultAttack(bool fromSave) {
        // When loading a save the stored defaultAttack is reused; otherwise a new model is created
        // and registered.
        var model = fromSave ? this.model.defaultAttack : CreateDefaultAttackModel();

        CreateDefaultAttackController(model, fromSave);

        return model;
    }

    private M_Action CreateDefaultAttackModel() {
        var name = GetDefaultAttackName(GetDefaultAttackToken());
        // Falls back to M_DefaultAttack when no M_<name>Attack type exists, and always names the
        // action "default".
        var modelType = Type.GetType("M_" + name + "Attack") ?? typeof(M_DefaultAttack);
        var attack = Activator.CreateInstance(modelType) as M_Action;
        attack.name = "default";
        model.defaultAttack = attack;
        model.actions.Add(attack);

        return attack;
    }

    private void CreateDefaultAttackController(M_Action attack, bool fromSave) {
        var token = GetDefaultAttackToken();
        var name = GetDefaultAttackName(token);

        var controllerType = name != string.Empty ? Type.GetType("C_" + name + "Attack") : typeof(C_DefaultAttack);

        if (fromSave) {
            Activator.CreateInstance(controllerType, attack, model, true);

            return;
        }

        // An object token carries its own Parameters; a plain name token gets the shared empty
        // object.
        var parameters = token.Type == JTokenType.Object ? (JObject)token["Parameters"] : Const.EMPTY_JOBJECT;

        Activator.CreateInstance(controllerType, attack, model, parameters);
    }

    private JToken GetDefaultAttackToken() {
        // Units tied to an item read DefaultAttack from the item template's meta, and others from
        // class data for classValue.
        if (model.item == null) return session.data.units.classData[model.classValue]["DefaultAttack"];

        return session.data.items.templates[model.item.name]["meta"]["DefaultAttack"];
    }

    /// <summary>
    /// The token is either the attack name itself or an object whose Name holds it.
    /// </summary>
    private string GetDefaultAttackName(JToken token) {
        if (token.Type != JTokenType.Object) return token.Value<string>();


        return token.Value<string>("Name");
    }

    /// <summary>
    /// Only units with an item get a class skill. The controller name comes from meta.CSController,
    /// falling back to the class's Skill entry. Without a matching C_&lt;name&gt;CSkill type no
    /// class skill is made.
    /// </summary>
    protected M_Action ConstructClassSkill() {
        if (this.model.item == null) return null;

        JObject itemTemplate = (JObject)session.data.items.templates[this.model.item.name],
            classDatum = (JObject)session.data.units.classData[this.model.classValue];

        var controllerName =
            SerializationUtils.Get(itemTemplate, "meta.CSController", classDatum.Value<string>("Skill"));

        var controllerType = Type.GetType("C_" + controllerName + "CSkill");

        if (controllerType == null) return null;

        var modelName = SerializationUtils.Get(itemTemplate, "meta.CSModel", "");

        // The result is stored both in model.classSkill and in the actions list, and csGroup is
        // copied from the unit.
        var model = this.model.classSkill =
            Activator.CreateInstance(Type.GetType("M_" + modelName + "CSkill")) as M_CSkill;

        model.name = controllerName;
        model.csGroup = this.model.csGroup;
        this.model.actions.Add(model);

        CreateClassSkill(model, controllerType, false);

        return model;
    }

    protected M_Action ConstructClassSkill(bool fromSave) {
        // Resolves the controller from the saved class skill's name.
        if (model.classSkill == null) return null;

        var controllerType = Type.GetType("C_" + model.classSkill.name + "CSkill");

        CreateClassSkill(model.classSkill, controllerType, true);

        return model.classSkill;
    }

    protected void CreateClassSkill(M_Action skill, Type controllerType, bool fromSave) {
        IC_Action controller;

        if (fromSave)
            controller = Activator.CreateInstance(controllerType, skill, model, true) as IC_Action;
        else
            controller = Activator.CreateInstance(controllerType, skill, model, Const.EMPTY_JOBJECT) as IC_Action;

        // Assigned here explicitly from the created controller.
        skill.controller = controller;
    }

    /// <summary>
    /// Returns the first action with this name, or null.
    /// </summary>
    protected M_Action FindAttack(string name) {
        for (var i = 0; i < model.actions.Count; i++)
            if (model.actions[i].name == name)
                return model.actions[i];

        return null;
    }

    public async UniTask InitPlayables()
    {
        view.animator.model = model;

        // Clips must finish loading before actions set their animation parameters.
        await view.animator.InitClips();

        for (var i = 0; i < model.actions.Count; i++) {
            model.actions[i].controller.SetAnimationParameters();
        }
    }
}
