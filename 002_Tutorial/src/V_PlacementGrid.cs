
/*
 * Places unit views on a grid anchored at this transform, centring a unit of size n over its
 * cells: size 2 at cell (0,0) lands half a cell right and half a cell up.
 */
using UnityEngine;


public class V_PlacementGrid : Clickable
{
    protected int cellW = V_UnitLayout.CELL_WIDTH;

    protected int cellH = V_UnitLayout.CELL_HEIGHT;

    protected int width = 7;

    protected int height = 7;

    public void PositionUnit(V_Unit view, Vector2Int cell, int size)
    {
        var pos = transform.position + new Vector3(cellW * (cell.x + ((size - 1) / 2f)), cellH * (cell.y + ((size - 1) / 2f)), 0);
        view.transform.position = pos;
    }
}
