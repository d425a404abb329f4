using UnityEngine;

/// <summary>
/// Creates views from prefabs. It keeps no state: BaseServices never assigns one, so callers use
/// its default value.
/// </summary>
public struct Instantiator
{
    /// <summary>Clones the prefab and returns its component T (which may be an interface).</summary>
    public T Create<T>(GameObject prefab) => Create<T, GameObject>(prefab);

    public T Create<T, TPrefab>(TPrefab prefab) where TPrefab : Object
    {
        var clone = Object.Instantiate(prefab);
        return clone is GameObject go ? go.GetComponent<T>() : ((Component)(Object)clone).GetComponent<T>();
    }

    /// <summary>Clones the prefab under parent, at position in world space.</summary>
    public GameObject Create(GameObject prefab, Transform parent, Vector3 position)
    {
        return Object.Instantiate(prefab, position, Quaternion.identity, parent);
    }
}
