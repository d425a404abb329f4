/*
 * Makes a unit flee from the unit FindValidTarget picks. SetTarget casts a ray from the unit
 * directly away from that threat and aims for the grid cell closest to where the ray hits. If that
 * cell lies within one pixel size of the unit on either axis, the unit instead heads for the grid
 * corner whose direction best matches the flee direction, kept clear of other Catatonic allies.
 * Once the unit is within a pixel size of its goal, it becomes Catatonic and the dungeon
 * controller is told the target was reached; otherwise the goal is passed to the dungeon
 * controller.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class C_FearAction : C_Action<M_Action>
{
	public override string BTName => "NC-Fear";
	public override int priority => (int)ActionPriority.Fear;
	public override string[] animationNames => null;

	public C_FearAction(M_Action model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{

	}

	public C_FearAction(M_Action model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{

	}

    public override bool SetTarget()
    {
        // While lastSortTime + 0.5 is still ahead of C_Fight.time, the previous decision stands
        // and true is returned.
        if (_model.lastSortTime + 0.5f > C_Fight.time)
        {
            return true;
        }
        _model.target = FindValidTarget();
        if (_model.target == null)
        {
            return base.SetTarget();
        }
		var direction = unit.view.tr.position - _model.target.view.tr.position;
		direction = Vector3.Normalize(direction);
		// The ray has unlimited length and uses V_Unit.defaultMask; its hit point, snapped by
		// GetClosestCell, is the first flee goal.
		var hit = Physics2D.Raycast(unit.view.tr.position, direction, Mathf.Infinity, V_Unit.defaultMask);
		var grid = C_Grid.Get("units", 6);
		var (pos, _) = grid.GetClosestCell(hit.point, (int)unit.pixelSize, true);
		Vector3 secondaryPos = default;
		bool fleeToCorner = false;
		// Closeness on either axis triggers corner flight. For example, a unit at x 100 with pixel
		// size 12 whose cell is at x 105 flees to a corner however far apart the y values are.
		if (Mathf.Abs(pos.x - unit.view.tr.position.x) < unit.pixelSize || Mathf.Abs(pos.y - unit.view.tr.position.y) < unit.pixelSize)
		{
			fleeToCorner = true;
			// 1000 exceeds any angle Vector3.Angle returns (0 to 180), so the first corner checked
			// always becomes the initial choice.
			float minAngle = 1000f;
			var corners = grid.GetCorners();
			float angle = Vector3.Angle(direction, corners.BottomLeftCorner - unit.view.tr.position);
			if (angle < minAngle)
			{
				minAngle = angle;
				secondaryPos = corners.BottomLeftCorner;
			}
			angle = Vector3.Angle(direction, corners.BottomRightCorner - unit.view.tr.position);
			if (angle < minAngle)
			{
				minAngle = angle;
				secondaryPos = corners.BottomRightCorner;
			}
			angle = Vector3.Angle(direction, corners.TopLeftCorner - unit.view.tr.position);
			if (angle < minAngle)
			{
				minAngle = angle;
				secondaryPos = corners.TopLeftCorner;
			}
			angle = Vector3.Angle(direction, corners.TopRightCorner - unit.view.tr.position);
			if (angle < minAngle)
			{
				minAngle = angle;
				secondaryPos = corners.TopRightCorner;
			}
			var otherUnits = ListPool<M_Unit>.Claim();
			var allies = unit.team.units;
			for (int i = 0; i < allies.Count; ++i)
			{
				// Only other living allies that are already Catatonic, meaning they reached their
				// own flee goal, are gathered for spacing.
				if (allies[i] != unit && !allies[i].dead && allies[i].traits.Has(Traits.Catatonic))
				{
					otherUnits.Add(allies[i]);
				}
			}
			pos = secondaryPos;
			if (otherUnits.Count > 0)
			{
				// Here the spacing rule is simply the fleeing unit's pixel size.
				pos = grid.GetFreePosition(unit, pos, (unit, other) => unit.pixelSize, otherUnits);
			}
            ListPool<M_Unit>.Release(otherUnits);
        }
        // The corner check also stops a unit that is already at its corner when GetFreePosition
        // moved pos away from it.
        if (DistanceUtils.Distance(unit, pos) < unit.pixelSize || (fleeToCorner && DistanceUtils.Distance(unit, secondaryPos) < unit.pixelSize))
        {
            unit.traits |= Traits.Catatonic;
            unit.dungeonController.ReachedTarget();
        }
        else
        {
            unit.dungeonController.SetTarget(pos);
        }
        return true;
    }
}
