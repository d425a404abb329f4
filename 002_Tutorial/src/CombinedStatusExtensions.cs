/// <summary>
/// AddChild moves a status of the same unit into a combined status, detaching it without commit and
/// committing the children list; null or foreign statuses are ignored.
/// </summary>
public static class CombinedStatusExtensions
{
	public static void AddChild(this M_CombinedStatus status, M_Status subStatus)
	{
		if (subStatus is null || subStatus.unit != status.unit)
			return;

		M_Status.LookForController(subStatus.GetType()).DetachFromUnit(subStatus, commit: false);
		status.children.Add(subStatus);

		status.Commit(M_CombinedStatus._children);
	}
}
