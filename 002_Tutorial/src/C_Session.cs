/*
 * Runs one play session from start to stop. The new-session constructor builds each part of the
 * session model from the loaded "Game" data and registers its controller on Services. For a save,
 * the fromSave constructor is used and Restore then rebuilds controllers over the saved models.
 * Either Begin overload then starts play, and a MEC coroutine on the FixedUpdate segment advances
 * dungeon time and unit simulation while no fight exists. StartFight and EndFight move the stage
 * through Dungeon, BeforeFight, Fight and AfterFight, stopping and restarting that coroutine. The
 * static time field mirrors model.time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;
using Pathfinding;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cysharp.Threading.Tasks;

public class C_Session
{
	/// <summary>
	/// Handlers may set proceed to false, and Lose then records no loss.
	/// </summary>
	public delegate void LossDelegate(ref bool proceed);
	public event LossDelegate OnLoss;

	/// <summary>
	/// Static copy of model.time that SimulationStep advances. It is reset to 0 whenever the
	/// dungeon coroutine is restarted after a fight, and loaded from the model by Restore.
	/// </summary>
	public static float time = 0;

	private M_Session model;
	private CoroutineHandle cor;

	/// <summary>
	/// Set while StartFight is between its awaits, so that a second call returns at once instead of
	/// creating a second fight.
	/// </summary>
	private bool starting;

	/// <summary>
	/// Chains to the shared constructor first, so model, triggers and goldUpdater already exist
	/// when this body fills in a fresh session.
	/// </summary>
	public C_Session(M_Session _session) : this(_session, false) { //false implies new session

		model.stage = SessionStage.Dungeon;

		model.gold = SerializationUtils.Get(Loader.data["Game"], "Gold", 0);
		model.rewardMultiplier = SerializationUtils.Get(Loader.data["Game"], "RewardMultiplier", 0f);

		model.team = new M_Team
		{
			identity = Team.Ally
		};

		model.food = Model.Import<M_Food>(Loader.data["Game"]["Food"].ToString());
		Services.Food = new C_Food(model.food);

		Services.Faction = new C_Team(model.team, false);

		model.player = new M_Player();
		Services.Player = new C_Player(model.player, model.team);

		model.levels = new M_Levels();
		Services.Levels = new C_Levels(model.levels);

		// Mutations are only initialised when the loaded data has a "Mutations" entry.
		if (Loader.data.ContainsKey("Mutations"))
			Services.Faction.InitMutations(Loader.data["Mutations"], false);

		model.items = new M_Items();
		Services.Items = new C_Items(model.items);

		model.tutorial = new Tutorial.M_Tutorial();
		new Tutorial.C_Tutorial(model.tutorial);

		new C_Dialogs(model.data.dialogs, Global.Root.uiScreens["dialog"]);
	}

	

	/// <summary>
	/// Shared setup for both paths: it links the model back to this controller and gives it fresh
	/// triggers and a gold modifier.
	/// </summary>
	public C_Session(M_Session _session, bool fromSave)
	{
		model = _session;
		model.controller = this;

		model.triggers = new M_SessionTriggers();
		model.goldUpdater = new FloatPropertyModifier<M_Session>(model, M_Session._gold);
	}

	/// <summary>
	/// The team is restored first and awaited, because the player, the fight and selection all read
	/// its units. Effects restored near the end read saved animation state from model.proxies,
	/// which is cleared only after one Update frame has passed.
	/// </summary>
	public async UniTask Restore()
	{
		time = model.time;

		Services.Faction = new C_Team(model.team, true);
		await Services.Faction.Restore();

		Services.Player = new C_Player(model.player, model.team, true);

		if (model.fight != null)
		{
			new C_Fight(model.fight, model.team, await CS_Enemy.CreateTeam(model, true), true);
		}
		// A dead or missing selection is dropped. If no unit is then selected and the team has
		// units, the first unit is selected instead.
		if (model.player.selected != null && !model.player.selected.dead)
		{
			Services.Player.Select(model.player.selected);
		}
		else
		{
			Services.Player.Deselect(false);
		}
		if (model.player.selected == null && model.team.units.Count > 0)
		{
			Services.Player.Select(model.team.units[0]);
		}

		Services.Items = new C_Items(model.items, true);
		Services.Food = new C_Food(model.food, true);
		new C_Dialogs(model.data.dialogs, Global.Root.uiScreens["dialog"], true);
		Services.Levels = new C_Levels(model.levels, true);

		Services.Faction.InitMutations(null, true);

		// Saved paths are skipped for AfterFight, Move and LevelChange, because Begin(fromSave)
		// teleports units to their layout positions in exactly those stages.
		bool restorePaths = !EnumExtensions.HasAny(model.stage, (SessionStage.AfterFight | SessionStage.Move | SessionStage.LevelChange));
		Services.Faction.RestoreAnimators(restorePaths);
		if (model.fight != null)
			model.fight.team2.controller.RestoreAnimators(true);

		await model.rooms.controller.Init(true);

		if (restorePaths)
		{
			Services.Faction.RestoreUnitPaths();
			if (model.fight != null)
				model.fight.team2.controller.RestoreUnitPaths();
		}

		var effects = model.effects;
		// Effects are restored from last to first, and each effect's animation is replayed through
		// its saved proxy.
		for (int i = effects.Count - 1; i >= 0; i--)
		{
			await Services.PrefabEffectPool.Restore(effects[i]);
			model.proxies[effects[i]].RestoreAnim(effects[i].view);
		}

		new Tutorial.C_Tutorial(model.tutorial);

		await UniTask.Yield(PlayerLoopTiming.Update);
		model.proxies.Clear();
	}

	/// <summary>
	/// Returns all pooled objects and clears layout marks before flagging the root as having no
	/// session. It then notifies every ISessionEnd subscriber with this model.
	/// </summary>
	public void StopSession()
	{
		Services.SimpleEffectPool.ReclaimAll();
		Services.PrefabEffectPool.ReclaimAll();
		Services.UnitPool.ReclaimAll();
		Services.LayoutMarks.Clear();

		Global.Root.Set<bool>(M_Root._hasActiveSession, false);

		Loader.ApplyToAll<ISessionEnd>(sub =>
		{
			sub.OnSessionEnd(model);
		});
	}

	/// <summary>
	/// Starts a new session. Rooms must be initialised before the team is loaded, because layout
	/// mode places units relative to the current room's roomLayout.topLeftCorner.
	/// </summary>
	public async UniTaskVoid Begin()
	{
		await model.rooms.controller.Init();

		await LoadPlayerTeam();

		model.standardUnitLayout = new M_UnitLayout();
		model.standardRoomLayout = model.data.roomLayouts.layouts["-1"];
		new C_UnitLayout(model.standardUnitLayout, model.standardRoomLayout);

		model.Set(M_Session._began, true);

		cor = Timing.RunCoroutine(_Update(), Segment.FixedUpdate);

		Global.Root.Set<bool>(M_Root._isLoading, false);
	}

	/// <summary>
	/// Resumes a saved session. Interrupted transitions (a level change, a move, or the end of a
	/// fight) are completed by snapping units to their layout and returning to Dungeon.
	/// </summary>
	public async UniTaskVoid Begin(bool fromSave)
	{
		new C_UnitLayout(model.standardUnitLayout, model.standardRoomLayout, true);

		if (model.stage == SessionStage.LevelChange)
			await model.levels.controller.ChangeLevel();

		if (EnumExtensions.HasAny(model.stage, (SessionStage.AfterFight | SessionStage.Move | SessionStage.LevelChange)))
		{
			await model.rooms.current.unitLayout.controller.TeleportUnitsToLayoutPosition(false);

			model.Set<SessionStage>(M_Session._stage, SessionStage.Dungeon);

			// A fightResult of 0 means the room's fight has not been resolved, which is also the
			// only case in which StartFight proceeds.
			if (model.rooms.current.fightResult == 0)
			{
				model.rooms.current.controller.ShowLayout();
				model.rooms.current.controller.CloseAll();
			}
		}

		// A saved fight resumes under its own controller. Otherwise the dungeon clock restarts at
		// 0.
		if (model.fight != null)
		{
			model.fight.controller.Restore();
		}
		else
		{
			model.time = time = 0;
			cor = Timing.RunCoroutine(_Update(), Segment.FixedUpdate);
		}

		model.Set(M_Session._began, true);

		if (model.data.dialogs.current != null)
			Services.Dialogs.ContinueDialog();

		Global.Root.Set<bool>(M_Root._isLoading, false);
	}

	/// <summary>
	/// Each guard returns when a fight is already starting or running, the stage is not Dungeon, or
	/// the room is resolved. After every await the method checks model.disposed, so a session torn
	/// down mid-start creates nothing.
	/// </summary>
	public async UniTaskVoid StartFight()
	{
		if (starting) return;
		if (model.stage != SessionStage.Dungeon) return;
		if (model.fight != null) return;
		if (model.rooms.current.fightResult != 0) return;

		starting = true;

		await Services.Player.WaitForUnitsToReachTargets();
		if (model.disposed) return;
		model.Set<SessionStage>(M_Session._stage, SessionStage.BeforeFight);

		GameObject.FindObjectOfType<V_LayoutMarks>().Clear();
		// Stops the dungeon simulation before the enemy team is built.
		Timing.KillCoroutines(cor);
		await model.rooms.view.SetAstarFinal();

		var fight = new M_Fight();
		var team = model.team;
		var enemies = await CS_Enemy.CreateTeam(model);
		if (model.disposed) return;
		model.fight = fight;

		new C_Fight(fight, team, enemies);
		// The stage and the new fight are committed together in a single Commit.
		model.stage = SessionStage.Fight;
		model.Commit();

		starting = false;
	}

	/// <summary>
	/// Clears the fight and restarts the dungeon clock from 0. ReturnToFormation runs without being
	/// awaited and later moves the stage from AfterFight to Dungeon.
	/// </summary>
	public void EndFight(bool win)
	{
		if (model.disposed) return;

		model.fight = null;
		model.stage = SessionStage.AfterFight;
		model.Commit();

		Services.Food.OnCountChanged(model.team.units.Count);

		ReturnToFormation().Forget();

		model.time = time = 0;
		cor = Timing.RunCoroutine(_Update(), Segment.FixedUpdate);
	}

	public void Lose()
	{
		var proceed = true;
		OnLoss?.Invoke(ref proceed);
		if (proceed)
		{
			model.Set<SessionResult>(M_Session._result, SessionResult.Loss);
		}
	}

	/// <summary>
	/// Units walk back to their layout positions. The stage returns to Dungeon only if, after the
	/// wait, the session is alive, the room is unchanged, the stage is still AfterFight and the
	/// result is not Loss.
	/// </summary>
	public async UniTaskVoid ReturnToFormation()
	{
		C_UnitDungeon.ClearMovingUnits();
		model.rooms.current.unitLayout.controller.MoveUnitsToLayoutPositions();

		var room = model.rooms.current;
		await Services.Player.WaitForUnitsToReachTargets();
		if (model.disposed) return;
		if (room != model.rooms.current) return;
		if (model.stage != SessionStage.AfterFight || model.result == SessionResult.Loss) return;

		model.Set<SessionStage>(M_Session._stage, SessionStage.Dungeon);
	}

	/// <summary>
	/// Ends itself as soon as a fight exists. Frames where Time.deltaTime is 0 neither simulate nor
	/// advance time.
	/// </summary>
	IEnumerator<float> _Update()
	{
		while (true)
		{
			if (model.fight != null)
				yield break;
			if (Time.deltaTime > 0)
				SimulationStep();
			yield return Timing.WaitForOneFrame;
		}
	}

	public void SimulationStep()
	{
		model.team.controller.SimulateDungeonStep();
		model.time = time = time + Time.deltaTime;
	}

	/// <summary>
	/// Does nothing for a mutation that is not marked available.
	/// </summary>
	public void UpgradeMutation(int index)
	{
		if (!model.team.mutations.upgradableMutations[index].available) return;

		model.team.mutations.upgradableMutations[index].controller.Upgrade(false);
		model.team.mutations.upgradableMutations[index].Commit();
	}

	/// <summary>
	/// Every unit creation is started without awaiting and collected, then all are awaited together
	/// at the end.
	/// </summary>
	async UniTask LoadPlayerTeam()
	{
		var asyncOperations = ListPool<UniTask<M_Unit>>.Claim();
		// In count mode, Classes gives a number of units for each class. Each item in Items makes
		// a Novice carrying it until Humans Novices exist, surplus items go to the inventory, and
		// any shortfall is filled with plain Novices. Example: Humans 3, Items {a:2, b:2} gives
		// Novices with a, a and b, puts one b in the inventory, and adds no plain Novices.
		if (!Loader.data["Game"]["Team"].Value<bool>("UseLayout"))
		{
			var dat = Loader.data["Game"].Value<JObject>("Team");
			int humans = dat.Value<int>("Humans");

			var classCounts = dat.Value<JObject>("Classes");
			var itemCounts = dat.Value<JObject>("Items");

			foreach (var pair in classCounts)
			{
				int num = (int)pair.Value;
				for (int i = 0; i < num; i++)
				{
					asyncOperations.Add(Services.Player.CreateUnit(EnumUtils.ToEnum<Class>(pair.Key)));
				}
			}
			int humansCreated = 0;
			foreach (var pair in itemCounts)
			{
				int num = (int)pair.Value;
				for (int i = 0; i < num; i++)
				{
					if (humansCreated < humans)
					{
						var item = Services.Items.CreateItem(pair.Key);
						asyncOperations.Add(Services.Player.CreateUnit(Class.Novice, item));
						humansCreated++;
					}
					else
					{
						Services.Items.AddItem(model.data.items.templates[pair.Key], true);
					}
				}
			}
			for (int i = humansCreated; i < humans; i++)
			{
				asyncOperations.Add(Services.Player.CreateUnit(Class.Novice));
			}
		}
		else
		{
			// Each Layout string is a row, and its comma-separated cells name zones. Each zone
			// collects its cells as (column, row) in reading order, and blank cells are skipped.
			// Example: rows "x,x," and "x,x,y" give zone x the cells (0,0),(1,0),(0,1),(1,1) and
			// zone y the cell (2,1).
			var lines = Loader.data["Game"]["Team"].Value<JArray>("Layout");
			var zoneCells = DictionaryPool<string, List<Vector2Int>>.Claim();
			for (int i = 0; i < lines.Count; i++)
			{
				var positions = lines[i].Value<string>().Split(',');
				for (int p = 0; p < positions.Length; p++)
				{
					if (string.IsNullOrWhiteSpace(positions[p])) continue;
					if (!zoneCells.TryGetValue(positions[p], out var li))
					{
						li = ListPool<Vector2Int>.Claim(positions.Length);
						zoneCells[positions[p]] = li;
					}
					li.Add(new Vector2Int(p, i));
				}
			}
			var packs = Loader.data["Game"]["Team"].Value<JArray>("Packs");
			for (int i = 0; i < packs.Count; i++)
			{
				var pack = packs[i];
				var zone = pack.Value<string>("Zone");
				var classValue = EnumUtils.ToEnum<Class>(pack.Value<string>("Class"));
				var item = pack.Value<string>("Item");
				var lv = SerializationUtils.Get(pack, "Level", 1);
				var amt = SerializationUtils.Get(pack, "Number", 1);
				var health = SerializationUtils.Get(pack, "Health", -1f);
				var name = SerializationUtils.Get<string>(pack, "Name", null);
				var surname = SerializationUtils.Get<string>(pack, "Surname", null);
				var gender = pack.Value<bool?>("Gender");
				// Each unit takes the zone's first remaining cell as its top-left corner and
				// removes the size-by-size square from it. For example, a size-2 unit at (0,0)
				// removes all four x cells above. The corner is then offset into room coordinates.
				for (int n = amt - 1; n >= 0; n--)
				{
					int size = SerializationUtils.Get<int>(model.data.units.templates[classValue][lv]["meta"], "Size", 0);
					var topleft = zoneCells[zone][0];
					for (int s = topleft.x; s < topleft.x + size; s++)
						for (int t = topleft.y; t < topleft.y + size; t++)
							zoneCells[zone].Remove(new Vector2Int(s, t));
					topleft += model.rooms.current.roomLayout.topLeftCorner;
					if (item != null)
					{
						var itemModel = Services.Items.CreateItem(item);
						asyncOperations.Add(Services.Player.CreateUnit(classValue, itemModel, lv, topleft, name, surname, gender, health));
					}
					else
					{
						asyncOperations.Add(Services.Player.CreateUnit(classValue, null, lv, topleft, name, surname, gender, health));
					}
				}
			}
			// The per-zone lists and the dictionary are returned to their pools.
			foreach (var li in zoneCells.Values)
				ListPool<Vector2Int>.Release(li);
			DictionaryPool<string, List<Vector2Int>>.Release(zoneCells);
		}

		await UniTask.WhenAll(asyncOperations);
		ListPool<UniTask<M_Unit>>.Release(asyncOperations);
	}
}
