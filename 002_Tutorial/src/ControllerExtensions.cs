/*
 * Finds a status of a given type on a unit, optionally one tied to a specific reference model; the
 * shorter overload passes null, so any status of that type matches.
 */
using UnityEngine;

public static class ControllerExtensions {
    public static bool HasStatus<TStatusModel>(this M_Unit unit, out TStatusModel statusModel)
	    where TStatusModel : M_Status
    {
	    return unit.HasStatus(null, out statusModel);
    }

    public static bool HasStatus<TStatusModel>(this M_Unit unit, IModel referenceModel, out TStatusModel statusModel)
	    where TStatusModel : M_Status
    {
	    CList<M_Status> statuses = unit.statuses;

	    // Scans from the end, so the match with the highest index is returned.
	    for (int i = statuses.Count - 1; i >= 0; i--)
	    {
		    if (!(statuses[i] is TStatusModel))
		    {
			    continue;
		    }

		    if (referenceModel == null || statuses[i].referenceModel == referenceModel)
		    {
			    statusModel = (TStatusModel)statuses[i];

			    return true;
		    }
	    }

	    statusModel = default;

	    return false;
    }
}
