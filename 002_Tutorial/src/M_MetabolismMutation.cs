/*
 * Same shape as the greed mutation, a float percent plus a float percents list, but with its own
 * static descriptors declared in this class.
 */
using UnityEngine;

public class M_MetabolismMutation : M_Mutation
{
    public static ReactiveProperty<float> _percent = new ReactiveProperty<float>();
    public float percent
    {
        get => _percent.Get(this);
        set => _percent.Set(this, value);
    }

    public static ReactivePropertyList<float> _percents = new ReactivePropertyList<float>();
    public CList<float> percents
    {
        get => _percents.Get(this);
        set => _percents.Set(this, value);
    }
}
