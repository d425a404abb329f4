/*
 * Extension overloads that measure the distance between any pair of a point, a unit model and a
 * unit view, plus a radius test that allows for unit sizes. A model is located through its view's
 * transform, so every M_Unit overload reads unit.view.tr. When either side has no view or
 * transform, the Distance and SqrDistance overloads return positive infinity instead of throwing,
 * and infinity fails any comparison against a finite range. The InRadius overloads skip that check
 * and read the positions directly.
 */
using JetBrains.Annotations;
using UnityEngine;

public static class DistanceUtils {
    /// <summary>
    /// Argument order does not change the result: Vector3.Distance is symmetric, so each mirrored
    /// pair of overloads agrees.
    /// </summary>
    public static float Distance([NotNull] this Vector3 pos, [NotNull] M_Unit unit) {
        if (unit.view?.tr == null) {
            return float.PositiveInfinity;
        }

        return Vector3.Distance(pos, unit.view.tr.position);
    }

    public static float Distance([NotNull] this Vector3 pos, [NotNull] V_Unit view) {
        if (view?.tr == null) {
            return float.PositiveInfinity;
        }

        return Vector3.Distance(pos, view.tr.position);
    }

    public static float Distance([NotNull] this M_Unit unit, Vector3 pos) {
        if (unit.view?.tr == null) {
            return float.PositiveInfinity;
        }

        return Vector3.Distance(pos, unit.view.tr.position);
    }

    public static float Distance([NotNull] this V_Unit view, Vector3 pos) {
        if (view?.tr == null) {
            return float.PositiveInfinity;
        }

        return Vector3.Distance(pos, view.tr.position);
    }

    public static float Distance([NotNull] this M_Unit unit, [NotNull] M_Unit other) {
        if (unit.view?.tr == null || other.view?.tr == null) {
            return float.PositiveInfinity;
        }

        return Vector3.Distance(unit.view.tr.position, other.view.tr.position);
    }

    public static float Distance([NotNull] this M_Unit unit, [NotNull] V_Unit other) {
        if (unit.view?.tr == null || other?.tr == null) {
            return float.PositiveInfinity;
        }

        return Vector3.Distance(unit.view.tr.position, other.tr.position);
    }

    public static float Distance([NotNull] this V_Unit view, [NotNull] M_Unit other) {
        if (view?.tr == null || other.view?.tr == null) {
            return float.PositiveInfinity;
        }

        return Vector3.Distance(view.tr.position, other.view.tr.position);
    }

    public static float Distance([NotNull] this V_Unit view, [NotNull] V_Unit other) {
        if (view?.tr == null || other?.tr == null) {
            return float.PositiveInfinity;
        }

        return Vector3.Distance(view.tr.position, other.tr.position);
    }

    // -----------------------

    public static float SqrDistance([NotNull] this Vector3 pos, [NotNull] M_Unit unit) {
        if (unit.view?.tr == null) {
            return float.PositiveInfinity;
        }

        return (pos - unit.view.tr.position).sqrMagnitude;
    }

    public static float SqrDistance([NotNull] this Vector3 pos, [NotNull] V_Unit view) {
        if (view?.tr == null) {
            return float.PositiveInfinity;
        }

        return (pos - view.tr.position).sqrMagnitude;
    }

    public static float SqrDistance([NotNull] this M_Unit unit, Vector3 pos) {
        if (unit.view?.tr == null) {
            return float.PositiveInfinity;
        }

        return (pos - unit.view.tr.position).sqrMagnitude;
    }

    public static float SqrDistance([NotNull] this V_Unit view, Vector3 pos) {
        if (view?.tr == null) {
            return float.PositiveInfinity;
        }

        return (pos - view.tr.position).sqrMagnitude;
    }

    public static float SqrDistance([NotNull] this M_Unit unit, [NotNull] M_Unit other) {
        if (unit.view?.tr == null || other.view?.tr == null) {
            return float.PositiveInfinity;
        }

        return (unit.view.tr.position - other.view.tr.position).sqrMagnitude;
    }

    public static float SqrDistance([NotNull] this M_Unit unit, [NotNull] V_Unit other) {
        if (unit.view?.tr == null || other?.tr == null) {
            return float.PositiveInfinity;
        }

        return (unit.view.tr.position - other.tr.position).sqrMagnitude;
    }

    public static float SqrDistance([NotNull] this V_Unit view, [NotNull] M_Unit other) {
        if (view?.tr == null || other.view?.tr == null) {
            return float.PositiveInfinity;
        }

        return (view.tr.position - other.view.tr.position).sqrMagnitude;
    }

    public static float SqrDistance([NotNull] this V_Unit view, [NotNull] V_Unit other) {
        if (view?.tr == null || other?.tr == null) {
            return float.PositiveInfinity;
        }

        return (view.tr.position - other.tr.position).sqrMagnitude;
    }

    // -----------------------------------

    public static bool InRadius(this Vector3 pos, Vector3 otherPos, float sourceSize, float otherSize, float radius) {
        radius += sourceSize;

        return Vector3.Distance(pos, otherPos) - otherSize / 2f <= radius;
    }

    /// <summary>
    /// Measures from an arbitrary point rather than from the source's own position, while still
    /// using the source unit's pixelSize.
    /// </summary>
    public static bool InRadius(this Vector3 pos, [NotNull] M_Unit sourceUnit, [NotNull] M_Unit other, float radius) {
        return InRadius(pos, other.view.tr.position, sourceUnit.pixelSize, other.pixelSize, radius);
    }

    /// <summary>
    /// Uses the source unit's own position, so both units need a view with a transform.
    /// </summary>
    public static bool InRadius(this M_Unit sourceUnit, [NotNull] M_Unit other, float radius) {
        return InRadius(sourceUnit.view.tr.position, other.view.tr.position, sourceUnit.pixelSize, other.pixelSize, radius);
    }
}
