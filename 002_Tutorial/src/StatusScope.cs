/*
 * Status scope bit flags, so a status may span several scopes.
 */
using System;

[Flags]
public enum StatusScope {
	None        = 0,
	Permanent   = 1,
	Fight       = 2,
	Timed       = 4,
	BeforeFight = 8,
	AfterFight  = 16
}
