/*
 * Receives one multi-target path with its target units, or a failure notice.
 */
using Pathfinding;
using System.Collections.Generic;

public interface IMultiPathRequester {
	void PathFound(MultiTargetPath path, List<M_Unit> pathTargets);

	void PathFailed();
}
