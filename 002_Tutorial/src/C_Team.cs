/*
 * Controls one team's units and class-skill groups. CreateUnit builds a unit's model, view, class
 * group and controllers, either fresh or over a saved model, and Restore replays it for saved live
 * and dead units. Groups are kept both in model.classSkills and in a dictionary keyed by class,
 * with CreateCSGroup keeping the two in step. The session and fight call the remaining methods at
 * fixed points: the dungeon step, before a fight, each fight update, and death, end-of-fight and
 * experience handling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using Cysharp.Threading.Tasks;

using Object = UnityEngine.Object;
using Newtonsoft.Json.Linq;

public class C_Team
{
	private M_Team model;

	private M_Session session;

	/// <summary>
	/// Lookup by class over the same groups as model.classSkills. AddUnit and RemoveUnit expect an
	/// entry for the unit's class, which CreateUnit ensures.
	/// </summary>
	public Dictionary<Class, M_BaseCSGroup> classSkills = new Dictionary<Class, M_BaseCSGroup>();

	public C_Team(M_Team _model, bool fromSave)
	{
		model = _model;
		model.controller = this;
		session = Global.Root.session;

		// Keeps the unitCount property equal to the units list's count on every change.
		model.Get(M_Team._units).Cast<ListObservable<M_Unit>>().SubscribeToCount((count =>
		{
			model.Set(M_Team._unitCount, count);
		}));

		// On load, groups and mutations come from the saved model, and Restore then builds their
		// controllers.
		if (!fromSave)
		{
			CreateGroups();
			model.mutations = new M_Mutations();
		}
	}

	public void InitMutations(JToken json, bool fromSave) => new C_Mutations(model.mutations, model, json, fromSave);

	void CreateGroups()
	{
		EnumUtils.ForEach(Const.PlayerClassValues, classValue =>
		{
			CreateCSGroup(classValue);
		});
	}

	/// <summary>
	/// Puts saved groups into the dictionary first, so that CreateCSGroup finds each one and only
	/// builds its controller and tooltips if it has no controller.
	/// </summary>
	void LoadGroups()
	{
		var classSkills = model.classSkills;
		for (int i = classSkills.Count - 1; i >= 0; i--)
		{
			this.classSkills.Add(classSkills[i].classValue, classSkills[i]);
			CreateCSGroup(classSkills[i].classValue);
		}
	}

	void RestoreGroups()
	{
		var classSkills = model.classSkills;
		for (int i = classSkills.Count - 1; i >= 0; i--)
			classSkills[i].controller.Restore();
	}

	/// <summary>
	/// Live units are handled before dead ones. Within each list, all units are created
	/// concurrently, then each view is initialised and committed while Model.allowCommit is
	/// switched on. Groups are restored last, once their units exist.
	/// </summary>
	public async UniTask Restore()
	{
		LoadGroups();

		var lists = ListPool<CList<M_Unit>>.Claim(model.units, model.deadUnits);
		for (int i = 0; i < lists.Count; i++)
		{
			var asyncOps = ListPool<UniTask>.Claim();
			var units = lists[i];
			for (int j = 0; j < units.Count; j++)
			{
				asyncOps.Add(CreateUnit(units[j].classValue, units[j].level, units[j].item, units[j]));
			}

			await UniTask.WhenAll(asyncOps);
			ListPool.Release(asyncOps);
			if (model.disposed) return;

			Model.allowCommit = true;
			for (int j = 0; j < units.Count; j++)
			{
				units[j].view.Init();
				units[j].Commit();
			}
			Model.allowCommit = false;
		}
		ListPool<CList<M_Unit>>.Release(lists);

		RestoreGroups();
	}

	#region CreateUnitAndSkills 
	public async UniTask<M_Unit> CreateUnit(M_Item item, int level = 1, string name = null, string surname = null, bool? gender = null, float health = -1)
	{
		return await CreateUnit(item.classValue, level, item, name: name, surname: surname, gender: gender, health: health);
	}

	/// <summary>
	/// Passing a saved unit selects the restore path, which reuses that model. Otherwise a new
	/// model gets the next session object ID and this team's identity.
	/// </summary>
	public async UniTask<M_Unit> CreateUnit(Class classValue, int level = 1, M_Item item = null, M_Unit unit = null, string name = null, string surname = null, bool? gender = null, float health = -1)
	{
		bool fromSave = unit != null;

		if (!fromSave)
		{
			if (item != null)
			{
				unit = CS_Units.CreateUnitModel(item);
			}
			else
			{
				unit = CS_Units.CreateUnitModel(classValue);
			}
			unit.ID = session.objectID++;
			unit.teamIdentity = model.identity;
		}

		unit.healthModifier = new FloatPropertyModifier<M_Unit>(unit, M_Unit._health);

		V_Unit view;
		if (item != null)
			view = await CS_Units.CreateUnitView(item, unit);
		else
			view = await CS_Units.CreateUnitView(classValue, unit);
		if (model.disposed) return null;

		if (fromSave)
		{
			// A unit with no saved proxy has its view left as created.
			session.proxies.TryGetValue(unit, out var proxy);
			proxy?.Restore(view);

			if (item != null)
				new C_ItemTooltip(item);
		}

		var classGroup = CreateCSGroup(classValue);

		unit.classModel = classGroup.classModel;
		// A csGroup is linked only for new units that carry an item and whose group is an
		// M_CSGroup.
		if (!fromSave)
		{
			if (item != null)
			{
				if (classGroup is M_CSGroup)
					unit.csGroup = (M_CSGroup)classGroup;
			}
		}

		CS_Units.CreateSubscriptions(unit);

		if (!fromSave)
		{
			CS_Units.PopulateUnitModel(unit, level, item, view, name, surname, gender, health);
		}
		else
		{
			view.pathfinder.speed = unit.speed;
		}

		CS_Units.CreateControllers(unit, view);

		if (fromSave)
			await unit.fightController.Init(true);
		else
			await unit.fightController.Init();

		model.Commit();

		await unit.fightController.InitPlayables();
		if (model.disposed) return null;

		if (!fromSave)
		{
			view.animator.Init();
		}

		return unit;
	}

	/// <summary>
	/// An index past the end appends. For example, with 2 units and index 5 the unit is added last.
	/// Items are re-checked after every membership change.
	/// </summary>
	public void AddUnit(M_Unit unit, int index = 0)
	{
		unit.view.Init();
		if (model.units.Count > index)
		{
			model.units.Insert(index, unit);
		}
		else
		{
			model.units.Add(unit);
		}
		classSkills[unit.classValue].controller.AddUnit(unit);
		model.Commit(M_Team._units);

		Services.Items.CheckIfItemsCanBeGiven(model.units);
	}

	/// <summary>
	/// Removal also asks the player controller whether the game has ended.
	/// </summary>
	public void RemoveUnit(int index)
	{
		M_Unit unit = model.units[index];
		model.units.RemoveAt(index);
		classSkills[unit.classValue].controller.RemoveUnit(unit);
		model.Commit(M_Team._units);

		Services.Player.CheckEndGame();

		Services.Items.CheckIfItemsCanBeGiven(model.units);
	}

	public void RemoveUnit(M_Unit unit)
	{
		int index = model.units.IndexOf(unit);
		RemoveUnit(index);
	}

	/// <summary>
	/// Moves the item from the old unit onto a newly created unit of the item's class, keeping its
	/// level, names, gender and experience. The new unit is returned but not added to the team
	/// here.
	/// </summary>
	public async UniTask<M_Unit> UpgradeUnit(M_Unit oldUnit)
	{
		M_Item item = oldUnit.item;
		oldUnit.item = null;

		var newUnit = await CreateUnit(item, oldUnit.level, oldUnit.name, oldUnit.surname, oldUnit.gender);

		if (model.disposed)
			return null;

		newUnit.view.animator.Play("idle", -1, -1d, float.PositiveInfinity, null, false);
		newUnit.experience = oldUnit.experience;

		return newUnit;
	}

	#endregion CreateUnitAndSkills

	/// <summary>
	/// A new group is created, added to both collections and given tooltips. A known group without
	/// a controller only has its controller and tooltips rebuilt, and a complete group is returned
	/// as is.
	/// </summary>
	public M_BaseCSGroup CreateCSGroup(Class classValue)
	{
		if (!classSkills.TryGetValue(classValue, out var csG))
		{
			csG = CS_Units.CreateClassSkill(classValue);
			csG.team = model;
			CS_Units.CreateClassSkillController(csG);

			model.classSkills.Add(csG);
			classSkills.Add(classValue, csG);

			// these should happen only the first time the group is instantiated
			csG.classModel = new M_Class()
			{
				classValue = classValue,
				skill = csG as M_CSGroup
			};

			new C_ClassTooltip(csG.classModel);
			if (csG is M_CSGroup)
				C_CSGroupTooltip<M_CSGroup>.Create((M_CSGroup)csG);
		}
		else if (csG.controller == null)
		{
			CS_Units.CreateClassSkillController(csG, true);
			new C_ClassTooltip(csG.classModel);
			if (csG is M_CSGroup)
				C_CSGroupTooltip<M_CSGroup>.Create((M_CSGroup)csG);
		}
		return csG;
	}

	/// <summary>
	/// Every animator is initialised. With restore set, each one replays its saved proxy's
	/// playable, or null if the unit has no proxy.
	/// </summary>
	public void RestoreAnimators(bool restore = true)
	{
		var lists = ListPool<CList<M_Unit>>.Claim(model.units, model.deadUnits);
		for (int l = 0; l < lists.Count; l++)
		{
			var list = lists[l];
			for (int i = 0; i < list.Count; i++)
			{
				list[i].view.animator.Init();
				if (restore)
				{
					session.proxies.TryGetValue(list[i], out var proxy);
					list[i].view.animator.Restore(proxy?.playable);
				}
			}
		}
		ListPool<CList<M_Unit>>.Release(lists);
	}

	public void RestoreUnitPaths()
	{
		var units = model.units;
		for (int i = 0; i < units.Count; i++)
		{
			// A saved path is reapplied unless the unit was flagged with a new path, in which case
			// the unit reserves its current position.
			if (units[i].path != null && !units[i].hasNewPath)
				units[i].view.pathfinder.SetPath(units[i].path);
			else
				units[i].view.OccupyCurrentPosition(true);
		}
	}

	public void SimulateDungeonStep()
	{
		var units = model.units;
		for (int i = 0; i < units.Count; i++)
		{
			units[i].fightController.Update();
		}
	}

	/// <summary>
	/// Reassigns every unit's team to this model and clears the two named grids before the groups
	/// prepare.
	/// </summary>
	public void BeforeFight()
	{
		var units = model.units;
		for (int i = 0; i < units.Count; i++)
		{
			units[i].team = model;
		}

		C_Grid.Get("pentagrams", 12).Clear();
		C_Grid.Get("cultists", 6).Clear();

		var groups = model.classSkills;
		for (int i = 0; i < groups.Count; i++)
		{
			groups[i].controller.BeforeFight();
		}
	}

	/// <summary>
	/// Class-skill groups update before units, on every fight step.
	/// </summary>
	public void Update()
	{
		var groups = model.classSkills;
		for (int i = 0; i < groups.Count; i++)
		{
			groups[i].controller.Update();
		}
		var units = model.units;
		for (int i = 0; i < units.Count; i++)
		{
			units[i].fightController.Update();
		}
	}

	public void AfterEnemyTeamDied()
	{
		var units = model.units;
		for (int i = units.Count - 1; i >= 0; i--)
		{
			units[i].fightController.RemoveFightStatuses();
		}
	}

	/// <summary>
	/// Dead units are taken out of the current room's layout and left there as corpses, after which
	/// deadUnits is emptied.
	/// </summary>
	public void AfterFight()
	{
		var units = model.units;
		for (int i = 0; i < units.Count; i++)
		{
			units[i].target = null;
		}

		var classSkills = model.classSkills;
		for (int i = 0; i < classSkills.Count; i++)
		{
			classSkills[i].controller.AfterFight();
		}

		var deadUnits = model.deadUnits;
		for (int i = deadUnits.Count - 1; i >= 0; i--)
		{
			var unit = deadUnits[i];
			session.rooms.current.unitLayout.controller.RemoveUnit(unit);
			session.rooms.current.controller.CreateCorpse(unit);
		}
		deadUnits.Clear();

		model.enemy = null;
	}

	/// <summary>
	/// Corpses move from units to deadUnits. dying becomes true when every remaining unit is dead,
	/// and dead becomes true when no remaining unit is non-temporary. Example: 3 units with 1
	/// corpse and 2 temporary leave 2 units, so dead is true and dying is false. An empty team sets
	/// both.
	/// </summary>
	public void CheckDeath()
	{
		var units = model.units;
		var corpses = false;
		var dying = 0;
		var temporaryUnits = 0;
		for (int i = units.Count - 1; i >= 0; i--)
		{
			var unit = units[i];
			if (unit.corpse)
			{
				units.RemoveAt(i);
				model.deadUnits.Add(unit);
				corpses = true;
			}
			else if (unit.dead)
			{
				dying++;
			}
			else if (unit.traits.Has(Traits.Temporary))
			{
				temporaryUnits++;
			}
		}
		model.dying = dying == units.Count;
		model.dead = units.Count <= temporaryUnits;

		if (corpses)
		{
			model.Commit(M_Team._units);
			model.Commit(M_Team._deadUnits);
		}
	}

	/// <summary>
	/// Temporary units get zero health and the DeSpawning trait, and are ticked at once so this
	/// takes effect within the same call.
	/// </summary>
	public void RemoveTemporaryUnits()
	{
		var units = model.units;
		for (int i = units.Count - 1; i >= 0; i--)
		{
			if (units[i].traits.Has(Traits.Temporary))
			{
				units[i].health = 0;
				units[i].traits |= Traits.DeSpawning;
				units[i].fightController.Tick();
			}
		}
	}

	/// <summary>
	/// The fight is not finished while any unit is being knocked back or is dead but not yet a
	/// corpse.
	/// </summary>
	public bool IsFightFinished()
	{
		var units = model.units;
		for (int i = units.Count - 1; i >= 0; i--)
		{
			var unit = units[i];
			if (unit.knockback != null)
				return false;
			if (unit.dead && !unit.corpse)
				return false;
		}

		return true;
	}

	/// <summary>
	/// Only non-enemy teams gain experience, and none is given in KingOfTheHill mode. The reward is
	/// shared equally among units that are not dead, hidden, spawning or temporary. Example: a
	/// reward of 30 among 3 eligible units gives each 10. A unit may level up several times, but
	/// never past level 5.
	/// </summary>
	public void GetExperience(M_Unit enemyUnit)
	{
		if (model.identity == Team.Enemy) return;
		if (session.mode == GameMode.KingOfTheHill) return;

		var units = ListPool<M_Unit>.Claim(model.units);
		for (int i = units.Count - 1; i >= 0; i--)
		{
			if (units[i].traits.HasAny(Traits.Dead | Traits.Hidden | Traits.Spawning | Traits.Temporary))
				units.RemoveAt(i);
		}

		float exp = enemyUnit.expReward / units.Count;
		for (int i = units.Count - 1; i >= 0; i--)
		{
			var unit = units[i];
			unit.experience += exp;
			while (unit.experience >= unit.maxExperience && unit.level < 5)
			{
				CS_Units.LevelUp(unit);
			}
			unit.Commit();
		}
		ListPool<M_Unit>.Release(units);
	}
}
