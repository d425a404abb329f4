/*
 * Indexes enemy packs three ways: by string ID, by room key, and by string key then room type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class M_EnemyPacks
{
	public Dictionary<string, M_EnemyPack> packsByID = new();
	public Dictionary<string, M_EnemyPack> packsByRoom = new();
	public Dictionary<string, Dictionary<RoomType, List<M_EnemyPack>>> packsByType = new();
}
