/*
 * Bit flags for unit attributes, so several can be combined with bitwise or.
 */
using System;

[Flags]
public enum Attributes {
    None		= 0,
    Big			= 1,
    Pushable	= 2,
    Throwable	= 4,
    CantAttack	= 8,
    CantMove	= 16
}
