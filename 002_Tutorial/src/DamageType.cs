/*
 * Bit flags describing damage, so one hit can carry several, such as Physical with Reflected.
 */
using System;

[Flags]
public enum DamageType {
	Empty           = 0,
    Physical        = 1,
    Magical         = 2,
    Direct          = 4,
    Heal            = 8,
    Reflected       = 16,
    Mana            = 32,
    Secondary       = 64,
    CantBeEvaded    = 128
}
