/*
 * Builds the enemy pack model. Extra rows from Game.EnemyTeam are appended to the top-level pack,
 * layout and style arrays, and layout and style rows are grouped by pack ID. Pack rows are then
 * merged into one M_EnemyPack per ID, indexed by ID, room, and style plus room type, with power
 * totals taken from the unit and item templates. Create builds an unregistered pack straight from
 * zone rows.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace DataLoaders
{
	public static class EnemyPacks
	{
		public static void Load(M_UnitData unitData, M_ItemData itemData)
		{
			M_EnemyPacks data = Global.Root.data.enemyPacks = new M_EnemyPacks();

			JArray packs = (JArray) Loader.data["EnemyPacks"];
			JArray layoutsByPack = (JArray) Loader.data["LayoutsByPack"];
            JArray packsByStyle = (JArray) Loader.data["PacksByStyle"];
            
			// These Add calls extend the arrays held in Loader.data, so the extra rows stay there
			// after loading.
			foreach (JToken d in (JArray) Loader.data["Game"]["EnemyTeam"]["Packs"])
			{
				packs.Add(d);
			}
			foreach (JToken d in (JArray) Loader.data["Game"]["EnemyTeam"]["LayoutsByPack"])
			{
				layoutsByPack.Add(d);
			}
			foreach (JToken d in (JArray) Loader.data["Game"]["EnemyTeam"]["PacksByStyle"])
			{
				packsByStyle.Add(d);
			}

			Dictionary<string, List<string>> packLayouts = new Dictionary<string, List<string>>();
			foreach (JToken pack in layoutsByPack)
			{
				string packID = pack.Value<string>("Pack");
                string pLayout = pack.Value<string>("Layout");
                List<string> packLayout;
                packLayouts.TryGetValue(packID, out packLayout);
				if (packLayout == null)
				{
                    packLayout = new List<string>();
					packLayouts.Add(packID, packLayout);
				}
                packLayout.Add(pLayout);
			}

			// This map is keyed by pack ID, with the styles that pack belongs to as its values.
			Dictionary<string, List<string>> stylePacks = new Dictionary<string, List<string>>();
			foreach (var entry in packsByStyle)
			{
				string packID = entry.Value<string>("Pack");
				string style = entry.Value<string>("Style");
                List<string> packStyles;
				stylePacks.TryGetValue(packID, out packStyles);
				if (packStyles == null)
				{
                    packStyles = new List<string>();
					stylePacks.Add(packID, packStyles);
				}
                packStyles.Add(style);
			}

			// Each row describes one zone of a pack. Rows sharing an ID fill the same pack, and
			// only the first row's Room and RoomType are used.
			foreach (JToken template in packs)
			{
				string id = template.Value<string>("ID");
                
				string room = template.Value<string>("Room");
				string zone = template.Value<string>("Zone");
				string roomType = template.Value<string>("RoomType");

				M_EnemyPack pack;
				data.packsByID.TryGetValue(id, out pack);
				if (pack == null)
				{
					pack = new M_EnemyPack();
					pack.ID = id;
					data.packsByID.Add(id, pack);
					if (!string.IsNullOrWhiteSpace(room))
					{
						// Dictionary.Add throws if two packs name the same room.
						data.packsByRoom.Add(room, pack);
					}
					if (!string.IsNullOrWhiteSpace(roomType))
					{
						RoomType rType = EnumUtils.ToEnum<RoomType>(roomType);
                        List<string> styles;
						stylePacks.TryGetValue(id, out styles);
						if (styles != null)
						{
                            foreach (var style in styles)
							{
								Dictionary<RoomType, List<M_EnemyPack>> packsByRoomType;
                                data.packsByType.TryGetValue(style, out packsByRoomType);
								if (packsByRoomType == null)
								{
									packsByRoomType = new Dictionary<RoomType, List<M_EnemyPack>>();
									data.packsByType.Add(style, packsByRoomType);
								}
								List<M_EnemyPack> styleRTypes;
								packsByRoomType.TryGetValue(rType, out styleRTypes);
								if (styleRTypes == null)
								{
									styleRTypes = new List<M_EnemyPack>();
									packsByRoomType.Add(rType, styleRTypes);
								}
								if (!styleRTypes.Contains(pack))
								{
									styleRTypes.Add(pack);
								}
							}
						        
						}
					}
                    List<string> layouts;
					packLayouts.TryGetValue(id, out layouts);
					// Packs with no layout rows get an empty list, so a pack built here always has
					// a non-null layouts list.
					if (layouts == null)
					{
                        layouts = new List<string>();
						packLayouts.Add(id, layouts);
					}
					pack.layouts = layouts;
				}

				// A repeated zone for the same pack is logged and skipped, so it adds no power.
				if (pack.enemiesByZone.ContainsKey(zone))
				{
					Debug.LogError("Duplicate zone " + zone + " in pack id=" + id);
					continue;
				}

				pack.enemiesByZone.Add(zone, template);

				string cls = template.Get<string>("Class");
				string itemName = template.Get<string>("Item");

				Class classEnum = EnumUtils.ToEnum<Class>(cls);
				int level = template.Get("Level", 1);
				JToken levelTemplate = unitData.templates[classEnum][level];
				// Player classes take their power from the Novice template of the same level.
				if (Const.PlayerClassValues.Contains(classEnum))
				{
					levelTemplate = unitData.templates[Class.Novice][level];
				}

				if (levelTemplate["Power"].Type != JTokenType.Null)
				{
					float power = levelTemplate.Value<float>("Power");
					if (!string.IsNullOrWhiteSpace(itemName))
					{
						power += itemData.templates[itemName].Value<float>("Power");
					}

					// Power is scaled by the row's enemy count range. For example, level power 10
					// plus item power 5, with Min 2 and Max 4, adds 30 to minPower and 60 to
					// maxPower. A null Power skips the row.
					pack.minPower += power * template.Value<int>("Min");
					pack.maxPower += power * template.Value<int>("Max");
				}
			}
		}

		/// <summary>
		/// Unlike Load, the pack is not registered and gets no layouts or power; a repeated Zone
		/// makes Add throw.
		/// </summary>
		public static M_EnemyPack Create(JToken packs)
		{
			M_EnemyPack pack = new M_EnemyPack();
			foreach (JToken zone in packs)
			{
				string zoneID = zone.Value<string>("Zone");

				pack.enemiesByZone.Add(zoneID, zone);
			}

			return pack;
		}
	}
}
