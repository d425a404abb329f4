/*
 * Holds shared constants: two class lists that differ only by Novice, the 640 by 360 resolution,
 * icon name strings for seven stats, the main scene name and one reusable empty JObject.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class Const
{
    public static readonly List<Class> UpgradedClassValues = new List<Class>()
    {
        Class.Warrior,
        Class.Dodger,
        Class.Tank,
        Class.Shooter,
        Class.Thrower,
        Class.Mage,
        Class.Medic,
        Class.Monk,
        Class.Cultist,
        Class.Scientist
    };

    public static readonly List<Class> PlayerClassValues = new List<Class>()
    {
        Class.Novice,
        Class.Warrior,
        Class.Dodger,
        Class.Tank,
        Class.Shooter,
        Class.Thrower,
        Class.Mage,
        Class.Medic,
        Class.Monk,
        Class.Cultist,
        Class.Scientist
    };

    public const int Width = 640;
    public const int Height = 360;
    /// <summary>
    /// Built from Width and Height, so the three values cannot drift apart.
    /// </summary>
    public static readonly Vector2Int Resolution = new Vector2Int(Width, Height);

    public static readonly Dictionary<Stat, string> statIconStrings = new Dictionary<Stat, string>
    {
        {Stat.Armor, "armor"},
        {Stat.Damage, "damage"},
        {Stat.AttackSpeed, "attack-speed"},
        {Stat.Health, "hp"},
        {Stat.Mana, "mp"},
        {Stat.Speed, "speed"},
        {Stat.Resistance, "resistance"}
    };

    public const string MainScene = "Fight";

    /// <summary>
    /// A single shared instance; JObject is mutable, so adding properties to it changes it for
    /// every reader.
    /// </summary>
    public static readonly JObject EMPTY_JOBJECT = new JObject();
}
