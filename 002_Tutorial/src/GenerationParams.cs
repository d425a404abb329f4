/*
 * Counts and distance limits passed to level generation.
 */
using System.Collections.Generic;

public struct GenerationParams {
	public int num;
	public int maxSquares;
	public int maxSquaresAtOnce;
	public int maxDeadEnds;
	public int minFinishDistance;
	public int foodShopCount;
	public int itemShopCount;
	public int portalsCount;
	public int shrinesCount;
	public int rerollShrinesCount;
	public int questCount;
	public int minPortalDistance;
	/// <summary>
	/// A reference type, so copying the struct shares this list.
	/// </summary>
	public List<Direction> questRoomDoors;
}
