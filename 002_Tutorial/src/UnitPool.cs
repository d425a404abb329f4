using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Pools unit views per prefab name. A claimed view is linked with its model; a view made from
/// the prefab runs Setup once, so reused views keep their shadow and occupancy buffers.
/// </summary>
public class UnitPool : MonoBehaviour
{
    private readonly Dictionary<string, Stack<V_Unit>> free = new Dictionary<string, Stack<V_Unit>>();
    private readonly Dictionary<V_Unit, string> inUse = new Dictionary<V_Unit, string>();

    private void Awake()
    {
        Services.UnitPool = this;
    }

    public async UniTask<V_Unit> Claim(string prefabName, GameObject prefab, M_Unit model)
    {
        V_Unit view = null;
        if (free.TryGetValue(prefabName, out var stack))
        {
            // Views destroyed while pooled (e.g. with their room) are skipped.
            while (stack.Count > 0 && view == null)
                view = stack.Pop();
        }

        var created = view == null;
        if (created)
            view = Instantiate(prefab, transform).GetComponent<V_Unit>();

        inUse[view] = prefabName;
        view.model = model;
        model.view = view;
        view.gameObject.SetActive(true);

        if (created)
            await view.Setup();

        return view;
    }

    /// <summary>
    /// Returns the view to its prefab's stack; a view that is not claimed, or already destroyed,
    /// is ignored, so a unit released twice is pooled once.
    /// </summary>
    public void Release(string prefabName, V_Unit view)
    {
        if (ReferenceEquals(view, null) || !inUse.Remove(view) || view == null)
            return;
        Reclaim(prefabName, view);
    }

    public void ReclaimAll()
    {
        foreach (var pair in inUse)
        {
            if (pair.Key != null)
                Reclaim(pair.Value, pair.Key);
        }
        inUse.Clear();
    }

    private void Reclaim(string prefabName, V_Unit view)
    {
        view.OnRelease();
        view.gameObject.SetActive(false);
        view.transform.SetParent(transform, false);

        if (!free.TryGetValue(prefabName, out var stack))
        {
            stack = new Stack<V_Unit>();
            free.Add(prefabName, stack);
        }
        stack.Push(view);
    }
}
