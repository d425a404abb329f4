using UnityEngine;

/// <summary>
/// MonoBehaviour helpers: Ref turns a destroyed Unity object (which only compares equal to null)
/// into a real null so ?. and ?? skip it; Components and ComponentsInChildren fetch several
/// components in one call.
/// </summary>
public static class MBUtils
{
    /// <summary>
    /// Works on interfaces too (IPrefabEffect ...): a reference to a destroyed Unity object becomes
    /// null, any other reference is returned as it is.
    /// </summary>
    public static T Ref<T>(this T obj) where T : class
    {
        return obj is Object unityObject && unityObject == null ? null : obj;
    }

    /// <summary>
    /// Each out is the first component of its type on the behaviour's own object, or null.
    /// </summary>
    public static void Components<T1, T2, T3, T4, T5, T6, T7>(this Component self, out T1 c1, out T2 c2, out T3 c3, out T4 c4, out T5 c5, out T6 c6, out T7 c7)
    {
        c1 = self.GetComponent<T1>();
        c2 = self.GetComponent<T2>();
        c3 = self.GetComponent<T3>();
        c4 = self.GetComponent<T4>();
        c5 = self.GetComponent<T5>();
        c6 = self.GetComponent<T6>();
        c7 = self.GetComponent<T7>();
    }

    /// <summary>
    /// Fills only the references that are still empty (or destroyed), keeping ones already set.
    /// </summary>
    public static void Components<T1, T2>(this Component self, ref T1 c1, ref T2 c2) where T1 : class where T2 : class
    {
        if (c1.Ref() == null) c1 = self.GetComponent<T1>();
        if (c2.Ref() == null) c2 = self.GetComponent<T2>();
    }

    /// <summary>
    /// Each out is the first component of its type on the object or its children, inactive ones
    /// included, or null.
    /// </summary>
    public static void ComponentsInChildren<T1, T2, T3, T4>(this Component self, out T1 c1, out T2 c2, out T3 c3, out T4 c4)
    {
        c1 = self.GetComponentInChildren<T1>(true);
        c2 = self.GetComponentInChildren<T2>(true);
        c3 = self.GetComponentInChildren<T3>(true);
        c4 = self.GetComponentInChildren<T4>(true);
    }

    /// <summary>
    /// Applies moved transforms to the physics scene at once, for queries made while game time is
    /// stopped.
    /// </summary>
    public static void SyncTransforms()
    {
        Physics2D.SyncTransforms();
    }
}
