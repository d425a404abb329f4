/*
 * Delayed effect subtype that adds a world-space source position field.
 */
using UnityEngine;


public class M_DelayedDebuffEffect : M_DelayedEffect
{
    public Vector3 sourcePosition;
}
