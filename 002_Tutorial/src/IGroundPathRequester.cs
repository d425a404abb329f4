/*
 * Receives a found ground path for a unit, or a failure notice.
 */
using Pathfinding;

public interface IGroundPathRequester {
	void PathFound(Path path, M_Unit unit);

	void PathFailed();
}
