/*
 * Controls one room of the dungeon by tying its model to shop controllers, a unit layout, door
 * states, the fight outcome and teleport rules. One constructor builds a new room from level data
 * and the other restores a saved one. After that, InitLayout sets up a fresh layout. AfterMoveInto
 * either shows enemies or counts an empty room as won, and AfterFight opens the doors, pays gold
 * and opens the shop, whose closing later removes the shop flag from the room type. CopyLayout and
 * CopyToStandardLayout carry the party's unit placement between rooms and the session's standard
 * layout, either by a grid offset or by refilling empty cells.
 */
using System;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class C_Room {
	private M_Room model;
	private M_Session session;
	private M_Rooms rooms;

	/// <summary>
	/// Listens to the shop's open flag. It is set when a saved open shop is restored or after each
	/// fight, and dropped when the shop closes or the fight is reset.
	/// </summary>
	private SubscriptionToken shopOpenSubscription;

	/// <summary>
	/// Fresh room: the type flags are checked in the order FoodShop, ItemShop, MutationShop, so
	/// only the first match gets a shop. The item shop is created once per session and shared by
	/// every item-shop room.
	/// </summary>
	public C_Room(M_Room _room, JToken levelData) {
		model = _room;
		model.controller = this;
		session = Global.Root.session;
		rooms = session.rooms;
		var type = _room.type;
		
		if (type.Has(RoomType.FoodShop)) {
			var shop = new M_FoodShop();
			new C_FoodShop(shop, levelData);
			model.shop = shop;
		} else if (type.Has(RoomType.ItemShop)) {
			if (session.itemShop == null) {
				session.itemShop = new M_ItemShop();
				new C_ItemShop(session.itemShop);
			}
			model.shop = session.itemShop;
		} else if (type.Has(RoomType.MutationShop)) {
			var shop = new M_MutationShop() {
				quantity = 3,
				buyCount = 1,
				rollCount = 2,
				rollCost = 0,
				type = ShopType.Mutations
			};
			new C_MutationShop(shop);
			model.shop = shop;
		}
	}
	
	/// <summary>
	/// Restores from a save. Food and mutation shops that were still open get their controllers
	/// rebuilt, and the room listens for the shop closing again.
	/// </summary>
	public C_Room(M_Room _room, bool fromSave) {
		model = _room;
		model.controller = this;
		session = Global.Root.session;
		rooms = session.rooms;

		if (model.shop != null && model.shop.open) {
			switch (model.shop) {
				case M_FoodShop foodShop:
					new C_FoodShop(foodShop, true);
					break;
				case M_MutationShop mutationShop:
					new C_MutationShop(mutationShop, true);
					break;
			}

			shopOpenSubscription = model.shop.Get(M_Shop._open).Subscribe(OnShopClosed);
		}

		// Expects unitLayout and roomLayout to already be on the model from the save.
		new C_UnitLayout(model.unitLayout, model.roomLayout, fromSave);
	}

	/// <summary>
	/// Quest rooms take their placement priorities and guaranteed positions from the session quest;
	/// a non-null guaranteedPositions later makes CopyNonEqual place quest units first.
	/// </summary>
	public void InitLayout(M_RoomLayout layout) {
		model.roomLayout = layout;
		model.unitLayout = new M_UnitLayout();
		if (model.questType != Quest.None) {
			model.unitLayout.horizontalPriority = rooms.quest.horizontalPriority;
			model.unitLayout.verticalPriority = rooms.quest.verticalPriority;
			model.unitLayout.guaranteedPositions = rooms.quest.guaranteedPositions;
		}

		new C_UnitLayout(model.unitLayout, layout);
	}

	public void ShowLayout() {
		model.view.ShowLayout(model.roomLayout);
	}

	/// <summary>
	/// Acts only in the dungeon stage on a room not yet fought (fightResult 0); a room with no
	/// enemies counts as an immediate win.
	/// </summary>
	public void AfterMoveInto() {
		if (session.stage != SessionStage.Dungeon || model.fightResult != 0) {
			return;
		}

		if (model.roomLayout.enemies.Count > 0) {
			ShowLayout();
		} else {
			AfterFight(true);
		}
	}

	/// <summary>
	/// fightResult holds 0 for not fought, 1 for won and -1 for lost. Doors, the shrine and gold
	/// are handled only on a win, but the shop below is opened and rolled for either outcome.
	/// </summary>
	public void AfterFight(bool win) {
		model.fightResult = win ? 1 : -1;
		if (model.fightResult == 1) {
			OpenAll();
			MBUtils.Ref(session.rooms.current.view.shrine)?.Open().Forget();

			session.goldUpdater.Update(model.goldReward, true);
		}
		model.Commit(M_Room._fightResult);

		if (model.shop != null) {
			model.shop.open = true;
			model.shop.controller.Roll(true);
			model.shop.Commit(M_Shop._open);

			// The old subscription is dropped before subscribing again, so one close does not
			// reach OnShopClosed twice.
			shopOpenSubscription.Unsubscribe();
			shopOpenSubscription = model.shop.Get(M_Shop._open).Subscribe(OnShopClosed);
		}
	}

	/// <summary>
	/// Ignores the flag turning true and rooms already disposed. On close it clears the shop's own
	/// flag from the room type, e.g. FoodShop|Portal becomes Portal.
	/// </summary>
	protected void OnShopClosed(bool isOpen) {
		if (isOpen || model.disposed) {
			return;
		}

		shopOpenSubscription.Unsubscribe();
		model.Set(M_Room._type, model.type & ~model.shop.RoomType);
	}

	/// <summary>
	/// Puts the room back to unfought with closed doors and shows the enemies again for another
	/// attempt.
	/// </summary>
	public void ResetFight() {
		model.fightResult = 0;
		shopOpenSubscription.Unsubscribe();
		CloseAll();

		model.Commit(M_Room._fightResult);
		ShowLayout();
	}

	/// <summary>
	/// QuestExtra is removed on leaving, so that flag lasts for one visit.
	/// </summary>
	public void Leave() {
		if (model.type.Has(RoomType.QuestExtra)) {
			model.Set(M_Room._type, model.type & ~RoomType.QuestExtra);
		}

		model.shop?.controller?.LeaveRoom();
	}

	/// <summary>
	/// Only directions that have a door entry are changed; teleport corners light up only if some
	/// other room is reachable from here.
	/// </summary>
	public void OpenAll() {
		EnumUtils.ForEach((Direction dir) => {
							  if (model.doors.ContainsKey(dir)) {
								  model.doors[dir].state = DoorState.Open;
							  }
						  }
		);
		model.Commit(M_Room._doors);
		model.view.ActivateTeleportCorners(CanBeTeleportedFrom());
	}

	public void CloseAll() {
		EnumUtils.ForEach((Direction dir) => {
							  if (model.doors.ContainsKey(dir)) {
								  model.doors[dir].state = DoorState.Closed;
							  }
						  }
		);
		model.Commit(M_Room._doors);
		model.view.ActivateTeleportCorners(false);
	}

	/// <summary>
	/// Returns null when there is no neighbor in that direction.
	/// </summary>
	public M_Room GetNeighbor(Direction dir) {
		model.neighbors.TryGetValue(dir, out var neighbor);
		return neighbor;
	}

	public bool IsDoorOpen(Direction dir) {
		return model.doors[dir].state == DoorState.Open;
	}

	/// <summary>
	/// Polls once per frame. A unit must first be seen inside the bounds and then outside them, so
	/// units that never entered do not count. It completes on the first such unit and returns the
	/// pooled set then.
	/// </summary>
	public async UniTask WaitForFirstUnitToLeaveRoom() {
		var bounds = model.view.bounds;
		var unitsList = Global.Root.session.team.units;
		var unitsVisited = HashSetPool<M_Unit>.Claim();
		while (true) {
			for (var i = unitsList.Count - 1; i >= 0; i--) {
				var unit = unitsList[i];
				if (bounds.Contains(unit.view.transform.position)) {
					unitsVisited.Add(unit);
				} else if (unitsVisited.Contains(unit)) {
					HashSetPool<M_Unit>.Release(unitsVisited);
					return;
				}
			}
			await UniTask.Yield();
		}
	}

	/// <summary>
	/// Works on a pooled copy of the team so the real list is untouched. Units that are dead,
	/// disposed, marked for sacrifice or inside the walkable bounds are dropped. It returns true
	/// when none remain, and false if the current room turns back to prev or this room is disposed.
	/// </summary>
	public async UniTask<bool> WaitForUnitsToReachRoom(M_Room prev) {
		var bounds = model.view.walkableBounds;
		var units = ListPool<M_Unit>.Claim(Global.Root.session.team.units);
		do {
			if (rooms.current == prev) {
				ListPool<M_Unit>.Release(units);
				return false;
			}
			
			for (var i = units.Count - 1; i >= 0; i--) {
				var unit = units[i];
				if (unit.disposed || unit.dead || unit.toBeSacrificed || bounds.Contains(unit.view.tr.position)) {
					units.RemoveAt(i);
				}
			}
			if (units.Count == 0) {
				ListPool<M_Unit>.Release(units);
				return true;
			}
			await UniTask.Yield();
		} while (!model.disposed);
		ListPool<M_Unit>.Release(units);
		return false;
	}

	/// <summary>
	/// A corpse is recorded only when the unit is visible, does not hide on death and has a playing
	/// clip. The unit's view always goes back to the pool and the unit is always disposed.
	/// </summary>
	public void CreateCorpse(M_Unit unit) {
		if (!unit.view.animator.hideOnDeath && !unit.hidden) {
			var clip = unit.view.animator.currentAnimationName;
			if (clip != null) {
				var corpse = new M_Corpse();
				corpse.clipName = clip;
				corpse.pos = unit.view.tr.position;
				corpse.prefabName = unit.prefabName;
				corpse.flip = unit.view.animator.flip;
				model.corpses.Add(corpse);
				InstantiateCorpse(corpse);
			}
		}
		
		Services.UnitPool.Release(unit.prefabName, unit.view);
		unit.Dispose();
	}

	/// <summary>
	/// Builds the corpse object under this room's transform from the stored clip, position, prefab
	/// and flip, so corpses can be rebuilt from model.corpses.
	/// </summary>
	public void InstantiateCorpse(M_Corpse corpse) {
		Services.Instantiator.Create(rooms.view.corpsePrefab, model.view.transform, corpse.pos).GetComponent<V_Corpse>()
			   .Init(corpse)
			   .Forget();
	}

	/// <summary>
	/// Unexplored rooms and the current room are never targets. Without the unrestricted option,
	/// the current room must have a fight result and both rooms must carry the Portal flag.
	/// </summary>
	public bool CanBeTeleportedTo() {
		if (model.state == RoomState.Unexplored) {
			return false;
		}

		if (model == rooms.current) {
			return false;
		}

		if (!Services.Options.unrestrictedTeleport) {
			if (rooms.current.fightResult == 0) {
				return false;
			}

			if (!model.type.Has(RoomType.Portal)) {
				return false;
			}

			if (!rooms.current.type.Has(RoomType.Portal)) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// True if any other room in the session passes CanBeTeleportedTo.
	/// </summary>
	public bool CanBeTeleportedFrom() {
		foreach (var target in rooms.rooms.Values) {
			if (target != model && target.controller.CanBeTeleportedTo()) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Fills this room's unit layout from another room's layout. With matching player cells the
	/// units are moved by an offset. If this room is standard, the standard placement is reused and
	/// the rest is fitted into empty cells. Otherwise every unit is fitted into empty cells.
	/// </summary>
	public void CopyLayout(M_Room other) {
		var otherRoomLayout = other.roomLayout;
		var otherLayout = other.unitLayout;
		var standardRoomLayout = session.standardRoomLayout;
		var standardLayout = session.standardUnitLayout;
		var playerCellsMatch = model.roomLayout.ArePlayerCellsEqual(otherRoomLayout);
		var nextIsStandard = otherRoomLayout.ArePlayerCellsEqual(session.standardRoomLayout);
		var nextIsNoDoors = nextIsStandard && (RoomLayoutType)otherRoomLayout.type == RoomLayoutType.NoDoors;
		var currIsStandard = model.roomLayout.ArePlayerCellsEqual(session.standardRoomLayout);
		var currIsNoDoors = currIsStandard && (RoomLayoutType)model.roomLayout.type == RoomLayoutType.NoDoors;
		var copyStandard = nextIsStandard && (RoomLayoutType)otherRoomLayout.type == RoomLayoutType.NoDoors && (!currIsStandard || (RoomLayoutType)model.roomLayout.type != RoomLayoutType.NoDoors);

		otherLayout.controller.RemoveDeadUnits();
		model.unitLayout.unitOrigins.Clear();
		model.unitLayout.units.Clear();
		// A NoDoors room takes the plain offset copy only if the next room is NoDoors too.
		if (playerCellsMatch && (!currIsNoDoors || nextIsNoDoors)) {
			CopyEqual(model.roomLayout, otherRoomLayout, model.unitLayout, otherLayout);
		} else if (currIsStandard) {
			standardLayout.controller.RemoveDeadUnits();
			CopyEqual(model.roomLayout, standardRoomLayout, model.unitLayout, standardLayout);
			// The first try keeps the standard placement and adds the units still missing. If they
			// do not fit, the layout is cleared and built from the other room alone.
			if (!CopyNonEqual(otherRoomLayout, model.unitLayout, otherLayout)) {
				model.unitLayout.unitOrigins.Clear();
				model.unitLayout.units.Clear();
				if (!CopyNonEqual(otherRoomLayout, model.unitLayout, otherLayout)) {
					Debug.LogError("Not enough cells in the next room's layout");
				}
			}
		} else if (!CopyNonEqual(otherRoomLayout, model.unitLayout, otherLayout)) {
			Debug.LogError("Not enough cells in the next room's layout");
		}

		// When the next room is a standard NoDoors room and this one is not, the session's
		// standard layout is refreshed from the next room as well.
		if (copyStandard) {
			standardLayout.unitOrigins.Clear();
			standardLayout.units.Clear();
			CopyEqual(standardRoomLayout, otherRoomLayout, standardLayout, otherLayout);
		}

		model.unitLayout.view.CopyFromLayout(otherLayout.view);
	}

	/// <summary>
	/// Saves this room's placement as the session standard, using an offset copy when the cells
	/// match. Otherwise it first keeps the existing standard units and, if that fails, rebuilds
	/// from this room only.
	/// </summary>
	public void CopyToStandardLayout() {
		model.unitLayout.controller.RemoveDeadUnits();
		if (session.standardRoomLayout.ArePlayerCellsEqual(model.roomLayout)) {
			session.standardUnitLayout.unitOrigins.Clear();
			session.standardUnitLayout.units.Clear();
			CopyEqual(session.standardRoomLayout, model.roomLayout, session.standardUnitLayout, model.unitLayout);
		} else {
			session.standardUnitLayout.controller.RemoveDeadUnits();
			if (!CopyNonEqual(model.roomLayout, session.standardUnitLayout, model.unitLayout)) {
				session.standardUnitLayout.unitOrigins.Clear();
				session.standardUnitLayout.units.Clear();
				CopyNonEqual(model.roomLayout, session.standardUnitLayout, model.unitLayout);
			}
		}
	}

	/// <summary>
	/// Places units from otherLayout into empty cells of layout and returns false when no empty
	/// cell of the needed size is left. CopyUnit skips empty cells, units of another size, units
	/// already placed (a large unit shows up under several cells) and units marked for sacrifice.
	/// </summary>
	private bool CopyNonEqual(M_RoomLayout otherRoomLayout, M_UnitLayout layout, M_UnitLayout otherLayout) {
		bool CopyUnit(Vector2Int oldPos, int size) {
			if (!otherLayout.units.TryGetValue(oldPos, out var unit)) {
				return true;
			}

			if (unit.cellSize != size) {
				return true;
			}

			if (layout.unitOrigins.ContainsKey(unit)) {
				return true;
			}

			if (unit.toBeSacrificed) {
				return true;
			}

			var cell = layout.controller.GetEmptyCell(unit.cellSize);
			if (cell == null) {
				return false;
			}

			layout.controller.RegisterUnit(unit, cell.Value, unit.cellSize);
			return true;
		}

		// Quest units are collected at their origin cells and placed before everyone else, so they
		// get the first choice of cells.
		if (layout.guaranteedPositions != null) {
			var cells = ListPool<Vector2Int>.Claim(8);
			var sizes = ListPool<int>.Claim(8);
			for (int x = 0; x < otherRoomLayout.width; x++) {
				for (int y = 0; y < otherRoomLayout.height; y++) {
					var cell = new Vector2Int(x, y);
					if (otherLayout.units.TryGetValue(cell, out var unit)) {
						if (unit.questUnit && otherLayout.unitOrigins[unit] == cell) {
							cells.Add(cell);
							sizes.Add(unit.cellSize);
						}
					}
				}
			}

			for (int i = 0; i < cells.Count; i++) {
				if (!CopyUnit(cells[i], sizes[i])) {
					return false;
				}
			}
			ListPool.Release(cells);
			ListPool.Release(sizes);
		}

		// Size-2 units go before size-1 units so the larger footprints still find room.
		for (int size = 2; size >= 1; size--) {
			for (int x = 0; x < otherRoomLayout.width; x++) {
				for (int y = 0; y < otherRoomLayout.height; y++) {
					if (!CopyUnit(new Vector2Int(x, y), size)) {
						return false;
					}
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Adds entries without clearing, so callers clear first. The offset is the difference of the
	/// top-left corners, e.g. (4,2) minus (1,1) gives (3,1), which moves a unit at (0,0) to (3,1).
	/// Units marked for sacrifice are left out.
	/// </summary>
	private void CopyEqual(M_RoomLayout roomLayout, M_RoomLayout otherRoomLayout, M_UnitLayout layout, M_UnitLayout otherLayout) {
		var offset = roomLayout.topLeftCorner - otherRoomLayout.topLeftCorner;
		foreach (var pair in otherLayout.unitOrigins) {
			if (!pair.Key.toBeSacrificed) {
				layout.unitOrigins[pair.Key] = pair.Value + offset;
			}
		}
		foreach (var pair in otherLayout.units) {
			if (!pair.Value.toBeSacrificed) {
				layout.units[pair.Key + offset] = pair.Value;
			}
		}
	}
}
