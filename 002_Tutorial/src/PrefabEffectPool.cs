/*
 * Keeps one loaded prefab per address and reusable effect instances per address. Preload loads
 * every asset labelled "Effects" into objects at start. Create adds the model to the session's
 * effect list, and Create_Internal pops an idle instance or instantiates the prefab, then Init
 * links it to the model and lists it as in use. Release, called from the effect's DoDestroy, moves
 * an instance from the in-use list back to the idle stack or destroys it. The asset-reference
 * overloads wait for the asset and then re-enter Create keyed by GUID; Restore builds a view for
 * an existing model.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Random = System.Random;
using System.Linq;
using MEC;
using Cysharp.Threading.Tasks;
using UnityEngine.ResourceManagement.ResourceLocations;

public class PrefabEffectPool : MonoBehaviour
{
    /// <summary>
    /// Null until Preload finishes or an asset-reference Create fills it; Restore waits on it.
    /// </summary>
    Dictionary<string, GameObject> objects;
    /// <summary>
    /// Idle instances per address.
    /// </summary>
    Dictionary<string, Stack<IPrefabEffect>> effects = new();
    /// <summary>
    /// Live instances per address, scanned by CheckEffectOnUnit and ReclaimAll.
    /// </summary>
    Dictionary<string, List<IPrefabEffect>> effectsInUse = new();

    void Start()
    {
        Services.PrefabEffectPool = this;
        Preload().Forget();
    }

    async UniTaskVoid Preload()
    {
        // Each loaded asset is stored under the PrimaryKey of the location at the same index.
        IList<IResourceLocation> locations = await Addressables.LoadResourceLocationsAsync("Effects", typeof(GameObject)).ToUniTask();
        IList<GameObject> instances = await Addressables.LoadAssetsAsync<GameObject>(locations, null).ToUniTask();
        objects ??= new();
        for (int i = 0; i < instances.Count; i++) {
            // TryAdd keeps any entry already added by an asset-reference Create.
            objects.TryAdd(locations[i].PrimaryKey, instances[i]);
        }
    }

    public async UniTask Restore(M_Effect model)
    {
        // A prefab lookup is needed only when no idle instance exists.
        if (!effects.TryGetValue(model.address, out var effectPool) || effectPool.Count == 0) {
            // Polls once per frame until Preload has set objects.
            while (objects == null)
                await UniTask.Yield();
            if (!objects.TryGetValue(model.address, out GameObject loadedObject)) {
                // An address outside the preloaded label is loaded on demand and cached.
                loadedObject = await AssetContainer<GameObject>.Get(model.address).LoadAsync();
                objects[model.address] = loadedObject;
            }
        }
        // hasParent stays true only while the unit still has a view transform; otherwise the
        // restored effect is placed at model.pos.
        model.hasParent = model.hasParent && model.unit?.view?.tr != null;
        Create_Internal(model, model.address);
    }

    public M_Effect Create(M_Effect model, string address, float singleEffectDelay = 0)
    {
        // The effect is parented when the model has a unit, to that unit view's transform.
        Transform parent = model.unit?.view.tr;
        model.address = address;
        model.hasParent = parent != null;
        // Release removes this entry again.
        Global.Root.session.effects.Add(model);
        return Create_Internal(model, address, singleEffectDelay);
    }

    public M_Effect Create(M_Effect model, string address, Vector3 pos)
    {
        model.address = address;
        model.hasParent = false;
        model.pos = pos;
        Global.Root.session.effects.Add(model);
        return Create_Internal(model, address);
    }

    public M_Effect Create(M_Effect model, AssetReferenceGameObject reference, float singleEffectDelay = 0)
    {
        // If the asset is not loaded yet, this returns null and runs the overload again once
        // loading completes, so only the synchronous path returns the model.
        if (!reference.IsDone) {
            // Reuses a load already started on the reference instead of starting a second one.
            AsyncOperationHandle handle = reference.OperationHandle.IsValid() ? reference.OperationHandle : reference.LoadAssetAsync();
            handle.Completed += (_) => Create(model, reference, singleEffectDelay);
            return null;
        }
        string guid = reference.AssetGUID;
        objects ??= new();
        // The GUID serves as the address, so pooling and CheckEffectOnUnit group instances by
        // asset.
        if (!objects.ContainsKey(guid))
            objects[guid] = (GameObject)reference.Asset;

        return Create(model, guid, singleEffectDelay);
    }

    public M_Effect Create(M_Effect model, AssetReferenceGameObject reference, Vector3 pos)
    {
        if (!reference.IsDone) {
            AsyncOperationHandle handle = reference.OperationHandle.IsValid() ? reference.OperationHandle : reference.LoadAssetAsync();
            handle.Completed += (_) => Create(model, reference, pos);
            return null;
        }
        string guid = reference.AssetGUID;
        objects ??= new();
        if (!objects.ContainsKey(guid))
            objects[guid] = (GameObject)reference.Asset;
        return Create(model, guid, pos);
    }

    M_Effect Create_Internal(M_Effect model, string address, float singleEffectDelay = 0)
    {
        IPrefabEffect effect;
        if (effects.TryGetValue(address, out var effectPool) && effectPool.Count > 0) {
            effect = effectPool.Pop();
        } else {
            // objects[address] throws KeyNotFoundException when that prefab was never loaded.
            effect = Allocate(objects[address]);
        }
        // The effect is invisible if the prefab disables rendering, or if singleEffectDelay is
        // positive and a visible effect from the same address started on the same unit at most
        // that long ago. For example, delay 0.5, last start 10.2 and now 10.6 give 0.4, which is
        // at most 0.5, so the effect is invisible.
        model.isInvisible = effect.DisableRendering
            || singleEffectDelay > 0 && CheckEffectOnUnit(address, model.unit, out float time) && Timing.LocalTime - time <= singleEffectDelay;
        Init(effect, model, address);
        return model;
    }

    IPrefabEffect Allocate(GameObject prefab)
    {
        // Linking the new instance to this pool lets its DoDestroy return it here.
        IPrefabEffect effect = BaseServices.Instantiator.Create<IPrefabEffect>(prefab);
        effect.AssignToPool(this);
        return effect;
    }

    void Init(IPrefabEffect effect, M_Effect model, string address)
    {
        effect.Init(model);
        AfterInit(effect, address);
    }

    void AfterInit(IPrefabEffect effect, string address)
    {
        if (!effectsInUse.TryGetValue(address, out var effectList)) {
            effectList = effectsInUse[address] = new List<IPrefabEffect>();
        }
        effectList.Add(effect);
    }

    public void Release(IPrefabEffect effect, string address)
    {
        // Expects an in-use list for this address, which AfterInit creates.
        effectsInUse[address].Remove(effect);
        if (!effects.TryGetValue(address, out var list)) {
            list = effects[address] = new Stack<IPrefabEffect>();
        }
        // The model leaves the session whether the instance is pooled or destroyed.
        Global.Root.session.effects.Remove(effect.Model);
        if (effect.CouldBePooled) {
            list.Push(effect);
        } else {
            UnityEngine.Debug.LogWarning($"Could not add an effect to the pool: {effect.Model}");
            Destroy(effect.gameObject);
        }
    }

    /// <summary>
    /// Releases every live effect. Each DoDestroy calls Release, which removes the effect from the
    /// same list, so iteration runs backwards. Clear then drops the entries that were skipped as
    /// destroyed or already disposed.
    /// </summary>
    public void ReclaimAll()
    {
        foreach (List<IPrefabEffect> effectList in effectsInUse.Values) {
            for (int i = effectList.Count - 1; i >= 0; i--) {
                IPrefabEffect effect = effectList[i];
                if (effect.Ref()?.gameObject == null || effect.Model == null || effect.Model.disposed)
                    continue;
                effect.DoDestroy();
            }
            effectList.Clear();
        }
    }

    /// <summary>
    /// Finds the latest StartTime among visible, undisposed effects from this address on the given
    /// unit. Returns false for a null or disposed unit, for an address with nothing in use, or when
    /// no start time is above zero.
    /// </summary>
    public bool CheckEffectOnUnit(string effectAddress, M_Unit unit, out float activationTime)
    {
        activationTime = 0f;
        if (unit == null || unit.disposed)
            return false;
        if (!effectsInUse.TryGetValue(effectAddress, out var effectList))
            return false;

        for (int i = effectList.Count - 1; i >= 0; i--) {
            IPrefabEffect effect = effectList[i];
            if (effect.Model.disposed || effect.Model.unit != unit || effect.Model.isInvisible)
                continue;
            activationTime = Mathf.Max(activationTime, effect.StartTime);
        }
        // A StartTime of exactly 0, which DoDestroy sets, counts as not found.
        return activationTime > 0;
    }
}
