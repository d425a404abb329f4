/*
 * Pooled knockback data. Get pops a spare instance or makes a new one and resets every field, and
 * Dispose disposes the damage and pushes the instance back.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;


public class M_Knockback
{
    /// <summary>
    /// Initial capacity is 32; the stack grows past that.
    /// </summary>
    static Stack<M_Knockback> stack = new Stack<M_Knockback>(32);

    public float speed;
    public float originalSpeed;
    public float a;
    public Vector2 dir;
    public KnockbackType type;
    public KnockbackStage stage;
    public bool overrideAttributes;
    public bool fell;

    [JsonIgnore] public bool isProcessedByBT;
    public M_Damage damage;


    public static M_Knockback Get(KnockbackType type, float speed, float acceleration, Vector2 source, Vector2 target, M_Damage damage = null, bool overrideAttributes = false)
    {
        // Direction is target minus source: source (1,1) and target (4,5) give (3,4), which
        // normalizes to (0.6,0.8).
        return Get(type, speed, acceleration, target - source, damage, overrideAttributes);
    }

    public static M_Knockback Get(KnockbackType type, float speed, float acceleration, Vector2 dir, M_Damage damage = null, bool overrideAttributes = false)
    {
        var k = stack.Count > 0 ? stack.Pop() : new M_Knockback();
        k.type = type;
        // speed and originalSpeed start out equal.
        k.speed = k.originalSpeed = speed;
        k.a = acceleration;
        // Unity returns zero when normalizing a zero vector, so equal source and target give no
        // direction.
        k.dir = dir.normalized;
        k.damage = damage;
        k.overrideAttributes = overrideAttributes;
        k.fell = k.isProcessedByBT = false;
        k.stage = KnockbackStage.In;
        return k;
    }


    public void Dispose()
    {
        damage?.Dispose();
        damage = null;
        stack.Push(this);
    }
}
