/*
 * Describes room layouts as grids: size, named zones of cells, a set of player cells, enemy
 * entries keyed by cell, and fixed marker positions. The copy constructor builds a new Zone for
 * each entry but shares the cells, places, player-cell set and corner list with its source, and
 * leaves enemies and zone occupancy empty. ArePlayerCellsEqual compares two layouts' player cells
 * after shifting by the difference of their top-left corners. SetOffset moves the player cells to
 * a new top-left corner, building a new pooled set and releasing the old one.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class M_RoomLayouts
{
	public Dictionary<string, M_RoomLayout> layouts = new ();
}

public class M_RoomLayout
{
	public string ID;
	public int type;
	public int width;
	public int height;
	public Dictionary<string, Zone> zones = new ();
	/// <summary>
	/// Starts as a set claimed from HashSetPool; SetOffset releases whatever set is current back to
	/// the pool when it swaps in a new one.
	/// </summary>
	public HashSet<Vector2Int> playerCells = HashSetPool<Vector2Int>.Claim();
	/// <summary>
	/// Newtonsoft writes dictionary keys as strings, so this converter handles the Vector2Int keys
	/// here and on Zone.occupied.
	/// </summary>
	[JsonConverter(typeof(DictionaryConverter<Vector2Int, JToken>))]
	public Dictionary<Vector2Int, JToken> enemies = new ();
	public Vector2Int sacrificialPit;
	public Vector2Int pipesPosition;
	public Vector2Int shrinePosition;
	/// <summary>
	/// The reference point for playerCells: ArePlayerCellsEqual and SetOffset both translate cells
	/// by differences of this value.
	/// </summary>
	public Vector2Int topLeftCorner;
	public List<Vector3Int> corners = new ();

	public class Zone
	{
		public List<Vector2Int> cells = new();
		/// <summary>
		/// Fixed at three slots; each slot stays null until a list is assigned.
		/// </summary>
		public List<Vector2Int>[] places = new List<Vector2Int>[3];

		/// <summary>
		/// Not carried over by the copy constructor, so a copied zone starts with an empty
		/// occupancy map.
		/// </summary>
		[JsonConverter(typeof(DictionaryConverter<Vector2Int, int>))]
		public Dictionary<Vector2Int, int> occupied = new();
	}

	public M_RoomLayout()
	{
		
	}

	/// <summary>
	/// Value fields are copied, but playerCells, corners and each zone's cells and places are the
	/// same objects as the source's, so changing their contents affects both layouts. enemies and
	/// every zone's occupied map start empty.
	/// </summary>
	public M_RoomLayout(M_RoomLayout other)
	{
		ID = other.ID;
		type = other.type;
		width = other.width;
		height = other.height;
		playerCells = other.playerCells;
		sacrificialPit = other.sacrificialPit;
		pipesPosition = other.pipesPosition;
		shrinePosition = other.shrinePosition;
		topLeftCorner = other.topLeftCorner;
		corners = other.corners;
		foreach (var pair in other.zones)
		{
			var copy = new Zone();
			copy.cells = pair.Value.cells;
			copy.places = pair.Value.places;
			zones.Add(pair.Key, copy);
		}
	}

	/// <summary>
	/// The count check comes first, so one-way containment proves the two sets hold the same cells,
	/// since a set has no duplicates. Example: this corner (2,3), other's (0,0), offset (2,2); this
	/// cell (4,5) must appear as (2,3) in other. type is compared only when checkType is true.
	/// </summary>
	public bool ArePlayerCellsEqual(M_RoomLayout other, bool checkType = false)
	{
		if (checkType && type != other.type) return false;
		if (playerCells.Count != other.playerCells.Count) return false;

		var offset = topLeftCorner - other.topLeftCorner;

		foreach (var cell in playerCells)
		{
			if(!other.playerCells.Contains(cell - offset)) return false;
		}

		return true;
	}

	/// <summary>
	/// Returns at once when the corner is unchanged. Example: from (0,0) to (2,1), cell (3,4)
	/// becomes (5,5), sacrificialPit becomes (9,1), width 9 and height 8. Width and height are
	/// rebuilt as 7 plus the offset, not from their previous values.
	/// </summary>
	public void SetOffset(Vector2Int offset)
	{
		if (offset == topLeftCorner) return;
		
		var previousOffset = topLeftCorner;
		topLeftCorner = offset;
		// The old set is kept until every cell has been translated into the new one, and only then
		// released to the pool.
		var previousPlayerCells = playerCells;
		playerCells = HashSetPool<Vector2Int>.Claim();
		foreach (var cell in previousPlayerCells)
		{
			playerCells.Add(cell - previousOffset + offset);
		}
		HashSetPool<Vector2Int>.Release(previousPlayerCells);
		// Only the pit is moved; pipesPosition, shrinePosition, corners, zones and enemies keep
		// their coordinates.
		sacrificialPit = new Vector2Int(7, 0) + offset;
		width = 7 + offset.x;
		height = 7 + offset.y;
	}
}
