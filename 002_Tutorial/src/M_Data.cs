/*
 * Bundles the game's data sets (game, units, items, item shop, class skills, skills, mutations,
 * room layouts, enemy packs, levels and dialogs) as plain fields on one object.
 */
using Newtonsoft.Json;
using UnityEngine;

public class M_Data
{
    public M_GameData game;
    public M_UnitData units;
    public M_ItemData items;
    public M_ItemShopData itemShopData;
    public M_ClassSkillData classSkills;
    public M_SkillData skills;
    public M_MutationData mutations;
    public M_RoomLayouts roomLayouts;
    public M_EnemyPacks enemyPacks;
    public M_LevelData levels;
    public M_Dialogs dialogs;
}
