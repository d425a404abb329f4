/*
 * Adds cooldown, mana cost and duration to the skill mutation model it extends, each as one float
 * plus a separate float list. Each property reads and writes through a static descriptor declared
 * once for the class, passing the instance, so one descriptor serves every object.
 */
using UnityEngine;

public class M_ActiveSkillMutation : M_SkillMutation
{
    public static ReactiveProperty<float> _cooldown = new ReactiveProperty<float>();
    public float cooldown
    {
        get => _cooldown.Get(this);
        set => _cooldown.Set(this, value);
    }
    /// <summary>
    /// The list and the single cooldown are separate properties. Nothing here derives one from the
    /// other or keeps the three lists the same length.
    /// </summary>
    public static ReactivePropertyList<float> _cooldowns = new ReactivePropertyList<float>();
    public CList<float> cooldowns
    {
        get => _cooldowns.Get(this);
        set => _cooldowns.Set(this, value);
    }
    public static ReactiveProperty<float> _manaCost = new ReactiveProperty<float>();
    public float manaCost
    {
        get => _manaCost.Get(this);
        set => _manaCost.Set(this, value);
    }
    public static ReactivePropertyList<float> _manaCosts = new ReactivePropertyList<float>();
    public CList<float> manaCosts
    {
        get => _manaCosts.Get(this);
        set => _manaCosts.Set(this, value);
    }



    public static ReactiveProperty<float> _duration = new ReactiveProperty<float>();
    public float duration
    {
        get => _duration.Get(this);
        set => _duration.Set(this, value);
    }
    public static ReactivePropertyList<float> _durations = new ReactivePropertyList<float>();
    public CList<float> durations
    {
        get => _durations.Get(this);
        set => _durations.Set(this, value);
    }
}
