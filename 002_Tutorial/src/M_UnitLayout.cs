/*
 * Model linking grid cells and units in both directions, along with guaranteed positions, reserved
 * cells, a world offset and horizontal and vertical priorities that default to Left and Down.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class M_UnitLayout : Model
{
	[JsonIgnore]
	public C_UnitLayout controller;

	[JsonIgnore]
	public V_UnitLayout view;

	public Vector2Int[] guaranteedPositions;

	[JsonIgnore]
	public Dictionary<Vector2Int, M_Unit> units = new Dictionary<Vector2Int, M_Unit>();

	/// <summary>
	/// Written through DictionaryConverter because its key is an M_Unit; units, the map from cell
	/// to unit, is not serialized and neither is worldOffset or reservedCells.
	/// </summary>
	[JsonConverter(typeof(DictionaryConverter<M_Unit, Vector2Int>))]
	public Dictionary<M_Unit, Vector2Int> unitOrigins = new Dictionary<M_Unit, Vector2Int>();

	[JsonIgnore]
	public Vector2 worldOffset;

	[JsonIgnore]
	public HashSet<Vector2Int> reservedCells = new HashSet<Vector2Int>();

	public Direction horizontalPriority = Direction.Left;

	public Direction verticalPriority = Direction.Down;
}
