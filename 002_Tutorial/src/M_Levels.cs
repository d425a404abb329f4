/*
 * Level progress model: current level, biome, win flag, style names, dialog strings and a jagged
 * treasure table.
 */
using Newtonsoft.Json;
using System.Collections.Generic;


public class M_Levels : Model
{
    // Список состояний
    [JsonIgnore] public         C_Levels controller;
    public static ReactiveProperty<int> _currentLevel = new ReactiveProperty<int>();
    /// <summary>
    /// Order -2 is below Json.NET's default, so currentLevel is written before members with no
    /// explicit order.
    /// </summary>
    [JsonProperty(Order = -2)]
    public                 int currentLevel  { get => _currentLevel.Get(this); set => _currentLevel.Set(this, value); }

    public static ReactiveProperty<Biom> _biom  = new ReactiveProperty<Biom>();
    public                 Biom biom  { get => _biom.Get(this); set => _biom.Set(this, value); }

    public static ReactiveProperty<bool> _levelWon  = new ReactiveProperty<bool>();
    public                 bool levelWon       { get => _levelWon.Get(this); set => _levelWon.Set(this, value); }
    public                 string[] styles;
    public                 List<string> randomDialogs;

    /// <summary>
    /// Jagged array, so each row may have its own length.
    /// </summary>
    public int[][] treasures;
}
