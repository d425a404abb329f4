/*
 * Manages the player's own units: it places new units in the current room's cell layout, swaps
 * units for upgraded or downgraded versions, tracks the selected unit, adjusts movement speed
 * around moves, and reports a loss when the team runs out of units. Creating and swapping units
 * follow the same order. A cell is reserved before the async unit creation is awaited, and the
 * reservation is released only when the finished unit is added to the layout and the team. The
 * static suspendEndGameCheck flag is shared with CheckEndGame, so a team that is empty only during
 * a swap is not counted as lost.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

public class C_Player
{
	/// <summary>
	/// Static, so it is shared by every player controller; it is true while a unit is out of the
	/// team during an upgrade or downgrade.
	/// </summary>
	private static bool suspendEndGameCheck;

	private M_Player model;

	private M_Team team;

	private C_Team teamController;

	private M_Session session;

	/// <summary>
	/// The team's controller is read here, so team.controller must already be set when a player
	/// controller is built.
	/// </summary>
	public C_Player(M_Player _model, M_Team _faction)
	{
		model = _model;
		model.controller = this;
		team = _faction;
		teamController = team.controller;
		session = Global.Root.session;
	}

	public C_Player(M_Player _model, M_Team _faction, bool fromSave)
	{
		model = _model;
		model.controller = this;
		team = _faction;
		teamController = team.controller;
		session = Global.Root.session;
	}

	/// <summary>
	/// Unit size starts as the template's "meta" Size for the class and level; an item with a
	/// positive cellSize overrides it, so an item with cellSize 2 on a size-1 template gives size
	/// 2. Returns null when no cell fits or the player is disposed during creation; otherwise the
	/// new unit is added to the team and layout and selected.
	/// </summary>
	public async UniTask<M_Unit> CreateUnit(Class classValue = Class.Novice, M_Item item = null, int level = 1, Vector2Int? desiredCell = null, string name = null, string surname = null, bool? gender = null, float health = -1f)
	{
		int unitSize = SerializationUtils.Get<int>(session.data.units.templates[classValue][level]["meta"], "Size");
		if (item != null && item.cellSize > 0)
		{
			unitSize = item.cellSize;
		}
		C_UnitLayout layoutController = this.session.rooms.current.unitLayout.controller;
		// A desired cell that is given but occupied does not fall back to a search; it leads to
		// the null return below.
		if (!desiredCell.HasValue)
		{
			desiredCell = layoutController.GetEmptyCell(unitSize);
		}
		else if (!layoutController.IsCellEmpty(desiredCell.Value.x, desiredCell.Value.y, unitSize))
		{
			desiredCell = null;
		}
		if (!desiredCell.HasValue)
		{
			return null;
		}
		// The cell stays reserved across the await so that another placement cannot take it while
		// the unit is being created.
		layoutController.ReserveCell(desiredCell.Value, unitSize);
		M_Unit unit;
		if (item == null)
		{
			unit = await this.teamController.CreateUnit(classValue, level, null, null, name, surname, gender, health);
		}
		else
		{
			unit = await this.teamController.CreateUnit(item, level, name, surname, gender, health);
		}
		if (model.disposed)
		{
			return null;
		}
		unit.view.animator.Play("idle");
		// The reservation is dropped right before AddUnit puts the real unit in the same cell.
		layoutController.ReserveCell(desiredCell.Value, unitSize, reserve: false);
		this.teamController.AddUnit(unit);
		layoutController.AddUnit(unit, desiredCell.Value);
		unit.view.Stop();
		Select(unit);
		return unit;
	}

	/// <summary>
	/// The footprint is the larger of the unit's and its item's cell size, so unit size 1 with item
	/// size 2 reserves 2 cells. The new unit goes back into the team at the old unit's index and
	/// keeps its experience.
	/// </summary>
	public async UniTaskVoid UpgradeUnit(M_Unit oldUnit)
	{
		suspendEndGameCheck = true;
		int index = team.units.IndexOf(oldUnit);
		int footprint = Mathf.Max(oldUnit.cellSize, oldUnit.item.cellSize);
		C_UnitLayout layoutController = session.rooms.current.unitLayout.controller;
		Vector2Int? targetCell = layoutController.GetCellByUnit(oldUnit);
		// Releases the reservation held at the item's reservedCell before the layout is
		// rearranged.
		layoutController.ReserveCell(oldUnit.item.reservedCell, footprint, reserve: false);
		// The original cell is saved here because targetCell may be cleared or replaced below, and
		// the fallback and the animation start both need the old cell.
		Vector2Int originalCell = targetCell.Value;
		layoutController.RemoveUnit(oldUnit);
		// Only an upgrade to a larger size needs a new check; the original cell is kept if the
		// bigger footprint fits there, otherwise any empty cell of that size is used.
		if (oldUnit.item.cellSize > oldUnit.cellSize)
		{
			if (!layoutController.IsCellEmpty(targetCell.Value.x, targetCell.Value.y, oldUnit.item.cellSize))
			{
				targetCell = null;
			}
			targetCell = targetCell ?? layoutController.GetEmptyCell(oldUnit.item.cellSize);
		}
		if (!targetCell.HasValue)
		{
			// Nothing has been removed from the team yet, so putting the old unit back at its own
			// size fully undoes the layout change.
			layoutController.RegisterUnit(oldUnit, originalCell, oldUnit.cellSize);
			suspendEndGameCheck = false;
			return;
		}
		// Removing the unit by index lets AddUnit(newUnit, index) below restore the same team
		// order.
		teamController.RemoveUnit(index);
		layoutController.ReserveCell(targetCell.Value, footprint);
		M_Unit newUnit = await teamController.UpgradeUnit(oldUnit);
		suspendEndGameCheck = false;
		if (model.disposed)
		{
			return;
		}
		layoutController.ReserveCell(targetCell.Value, footprint, reserve: false);
		// On the same cell the unit is simply added; on a new cell its view starts at the old cell
		// and then moves to its new layout position.
		if (targetCell.Value == originalCell)
		{
			layoutController.AddUnit(newUnit, targetCell.Value);
		}
		else
		{
			layoutController.PositionUnit(newUnit.view, originalCell, 1);
			layoutController.RegisterUnit(newUnit, targetCell.Value, newUnit.cellSize);
			layoutController.MoveUnitToLayoutPosition(newUnit);
		}
		newUnit.experience = oldUnit.experience;
		teamController.AddUnit(newUnit, index);
		newUnit.view.Stop();
		oldUnit.dungeonController.FinishChangeUnit();
		// The old unit is disposed only after its replacement is in the team and the layout.
		oldUnit.Dispose();
		Select(newUnit);
	}

	/// <summary>
	/// The replacement always takes one cell and keeps the old unit's level, name, surname, gender,
	/// experience and health ratio. For example, 30 of 60 health becomes 20 of a new maximum of 40.
	/// </summary>
	public async UniTask<M_Unit> DownGradeUnit(M_Unit oldUnit, Class @class = Class.Novice)
	{
		suspendEndGameCheck = true;
		C_UnitLayout layoutController = session.rooms.current.unitLayout.controller;
		Vector2Int cell = layoutController.GetCellByUnit(oldUnit);
		layoutController.RemoveUnit(oldUnit);
		teamController.RemoveUnit(oldUnit);
		layoutController.ReserveCell(cell, 1);
		M_Unit unit = await teamController.CreateUnit(@class, oldUnit.level, null, null, oldUnit.name, oldUnit.surname, oldUnit.gender);
		suspendEndGameCheck = false;
		if (model.disposed)
		{
			return null;
		}
		unit.view.animator.Play("idle");
		layoutController.ReserveCell(cell, 1, reserve: false);
		unit.health = unit.totalMaxHealth * (oldUnit.health / oldUnit.totalMaxHealth);
		unit.experience = oldUnit.experience;
		oldUnit.dungeonController.FinishChangeUnit();
		oldUnit.Dispose();
		teamController.AddUnit(unit);
		layoutController.AddUnit(unit, cell);
		unit.view.Stop();
		Select(unit);
		return unit;
	}

	public void AwaitItem()
	{
		CList<M_Unit> units = team.units;
		for (int i = 0; i < units.Count; i++)
		{
			units[i].dungeonController.AwaitItem();
		}
	}

	public void StopAwaitItem()
	{
		CList<M_Unit> units = team.units;
		for (int i = 0; i < units.Count; i++)
		{
			units[i].dungeonController.StopAwaitItem();
		}
	}

	/// <summary>
	/// Clears the selection without notifying, then commits once, so observers of _selected see one
	/// change; a null unit or a unit without a view leaves nothing selected.
	/// </summary>
	public void Select(M_Unit unit)
	{
		Deselect(commit: false);
		if (unit != null && unit.view != null)
		{
			model.selected = unit;
		}
		model.Commit(M_Player._selected);
	}

	public void Deselect(bool commit = true)
	{
		model.selected = null;
		if (commit)
		{
			model.Commit(M_Player._selected);
		}
	}

	/// <summary>
	/// Every unit gets a fixed pathfinder speed of 150 for the move; AfterMove restores each unit's
	/// speed plus bonusSpeed, so the two calls belong in a pair.
	/// </summary>
	public void BeforeMove()
	{
		C_UnitDungeon.ClearMovingUnits();
		CList<M_Unit> units = team.units;
		for (int i = 0; i < units.Count; i++)
		{
			units[i].view.pathfinder.speed = 150f;
		}
	}

	public void AfterMove()
	{
		CList<M_Unit> units = team.units;
		for (int i = 0; i < units.Count; i++)
		{
			units[i].view.pathfinder.speed = units[i].speed + units[i].bonusSpeed;
		}
	}

	public void StopAllUnits()
	{
		CList<M_Unit> units = team.units;
		for (int i = 0; i < units.Count; i++)
		{
			units[i].fightController.Stop();
		}
		C_UnitDungeon.ClearMovingUnits();
	}

	public async UniTask WaitForUnitUpgrades()
	{
		while (C_UnitDungeon.HasChangingUnits())
		{
			await UniTask.Yield();
		}
	}

	/// <summary>
	/// First waits until no unit is moving or changing. Then it waits until every unit marked
	/// toBeSacrificed has become a corpse, or until the player is disposed.
	/// </summary>
	public async UniTask WaitForUnitsToReachTargets()
	{
		while (C_UnitDungeon.HasMovingUnits() || C_UnitDungeon.HasChangingUnits())
		{
			await UniTask.Yield();
		}
		if (model.disposed)
		{
			return;
		}
		CList<M_Unit> units = team.units;
		do
		{
			bool allSacrificed = true;
			for (int i = units.Count - 1; i >= 0; i--)
			{
				if (units[i].toBeSacrificed && !units[i].corpse)
				{
					allSacrificed = false;
					break;
				}
			}
			if (allSacrificed)
			{
				break;
			}
			await UniTask.Yield();
		}
		while (!model.disposed);
	}

	/// <summary>
	/// Setting health to 0 goes through Set, so health observers are notified.
	/// </summary>
	public void Sacrifice(M_Unit unit)
	{
		Services.Food.Sacrifice(unit);
		unit.Set(M_Unit._health, 0f);
	}

	/// <summary>
	/// A loss is recorded only when the team is empty and no unit swap is in progress.
	/// </summary>
	public void CheckEndGame()
	{
		if (!suspendEndGameCheck && team.units.Count == 0)
		{
			session.Set(M_Session._result, SessionResult.Loss);
		}
	}
}
