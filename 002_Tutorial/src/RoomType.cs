/*
 * Bit flags for room types.
 */
using System;

[Flags]
public enum RoomType {
    Default = 0,
    Start = 1,
    Boss = 2,
    ItemShop = 4,
    FoodShop = 8,
    PermanentShop = 16,
    Portal = 32,
    Treasure = 64,
    /// <summary>
    /// Shrine (192) and MutationShop (320) both include the Treasure bit 64.
    /// </summary>
    Shrine = 128 + 64,
    MutationShop = 256 + 64,
    Quest = 512,
    QuestExtra = 1024,
    Upgraded = 2048
}
