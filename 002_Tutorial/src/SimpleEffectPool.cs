/*
 * Reuses SimpleEffect instances. Create pops a released effect or instantiates the prefab,
 * configures it and tracks it as in use, while Release and ReclaimAll return effects to the free
 * stack. The pool registers itself as Services.SimpleEffectPool in Start. The string overload
 * loads the clip, and optionally a material, asynchronously before delegating to the first
 * overload.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;

public class SimpleEffectPool : MonoBehaviour
{
    public GameObject prefab;
    public Material defaultMaterial;

    Stack<SimpleEffect> effects = new Stack<SimpleEffect>();
    HashSet<SimpleEffect> effectsInUse = new HashSet<SimpleEffect>();

    private void Start()
    {
        Services.SimpleEffectPool = this;
    }

    public void Create(AnimationClip clip, Transform tParent, bool parent, string layer = "World", int order = 0, Material mat = null)
    {
        SimpleEffect effect = null;
        if (effects.Count > 0)
        {
            effect = effects.Pop();
        }
        else
        {
            effect = BaseServices.Instantiator.Create<SimpleEffect, GameObject>(prefab);
            // Only freshly instantiated effects need the back reference; popped ones kept it from
            // when they were created.
            effect.pool = this;
        }

        if (mat == null)
            mat = defaultMaterial;

        effect.Init(clip, tParent, parent, layer, order, mat);

        effectsInUse.Add(effect);
    }

    public async void Create(string clipName, Transform tParent, bool parent, string layer = "World", int order = 0, string materialName = null)
    {
        // The clip load starts before the material is awaited, so both loads run at the same time.
        var clipTask = AssetContainer<AnimationClip>.Get(clipName).LoadAsync();

        Material mat = materialName == null ?
            defaultMaterial :
            await AssetContainer<Material>.Get(materialName).LoadAsync();

        var clip = await clipTask;

        Create(clip, tParent, parent, layer, order, mat);
    }

    public void Release(SimpleEffect effect)
    {
        effectsInUse.Remove(effect);
        effects.Push(effect);
    }

    public void ReclaimAll()
    {
        foreach (var effect in effectsInUse)
        {
            // Effects whose GameObject no longer exists are not pushed back, so they drop out of
            // the pool once the set is cleared.
            if (MBUtils.Ref<SimpleEffect>(effect)?.gameObject == null)
                continue;

            effect.gameObject.SetActive(false);
            effect.transform.parent = this.transform;

            effects.Push(effect);
        }
        effectsInUse.Clear();
    }
}
