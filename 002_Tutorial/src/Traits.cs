/*
 * Unit trait bit flags, which can be combined per unit.
 */
using System;

[Flags]
public enum Traits {
	None            = 0,
	Dead            = 1,
	Corpse          = 2,
	Usable          = 4,
	Hidden          = 8,
	Disabled        = 16,
	CantMove        = 32,
	Spawning        = 64,
	Temporary       = 128,
	Fearful         = 256,
	Catatonic       = 512,
	DeSpawning      = 1024,
	Invulnerable    = 2048,
    Stunned         = 4096,
    Unrendered      = 8192,
    Taunted         = 16384,
    Silent          = 32768,

    /// <summary>
    /// CantCast is 49920, so (traits &amp; CantCast) != 0 holds if any of the four is set, while
    /// HasFlag needs all four.
    /// </summary>
    CantCast        = Fearful | Catatonic | Taunted | Silent
}
