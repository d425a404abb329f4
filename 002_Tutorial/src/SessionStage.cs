/*
 * Session stage bit flags, so several stages can be set together.
 */
using System;

[Flags]
public enum SessionStage {
	None        = 0,
    Dungeon     = 1,
    Fight       = 2,
    AfterFight  = 4,
    Move        = 8,
    BeforeFight = 16,
    LevelChange = 32
}
