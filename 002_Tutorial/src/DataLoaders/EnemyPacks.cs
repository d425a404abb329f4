using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace DataLoaders
{
	public static class EnemyPacks
	{
		/// <summary>
		/// Unit and item templates have to be loaded first, because pack power is read from them.
		/// </summary>
		public static void Load(M_UnitData unitData, M_ItemData itemData)
		{
			M_EnemyPacks data = Global.Root.data.enemyPacks = new M_EnemyPacks();

			JArray packs = (JArray) Loader.data["EnemyPacks"];
			JArray layoutsByPack = (JArray) Loader.data["LayoutsByPack"];
            JArray packsByStyle = (JArray) Loader.data["PacksByStyle"];
            
			foreach (JToken d in (JArray) Loader.data["Game"]["EnemyTeam"]["Packs"])
			{
				// Packs from Game.EnemyTeam are appended into the loaded arrays themselves, so the
				// source JArrays grow.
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

			Dictionary<string, List<string>> stylePacks = new Dictionary<string, List<string>>();
			foreach (var add in packsByStyle)
			{
				string packID = add.Value<string>("Pack");
				string style = add.Value<string>("Style");
                List<string> pStyle;
				stylePacks.TryGetValue(packID, out pStyle);
				if (pStyle == null)
				{
                    pStyle = new List<string>();
					stylePacks.Add(packID, pStyle);
				}
                pStyle.Add(style);
			}

			foreach (JToken template in packs)
			{
				string id = template.Value<string>("ID");
                
				string room = template.Value<string>("Room");
				string zone = template.Value<string>("Zone");
				string roomType = template.Value<string>("RoomType");

				M_EnemyPack pack;
				// A pack can span several rows, one per zone; only the first row creates the pack
				// and registers it by room, by style and type, and by layouts.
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
                            foreach (var sPack in styles)
							{
								Dictionary<RoomType, List<M_EnemyPack>> pStyle;
                                data.packsByType.TryGetValue(sPack, out pStyle);
								if (pStyle == null)
								{
									pStyle = new Dictionary<RoomType, List<M_EnemyPack>>();
									data.packsByType.Add(sPack, pStyle);
								}
								List<M_EnemyPack> styleRTypes;
								pStyle.TryGetValue(rType, out styleRTypes);
								if (styleRTypes == null)
								{
									styleRTypes = new List<M_EnemyPack>();
									pStyle.Add(rType, styleRTypes);
								}
								if (!styleRTypes.Contains(pack))
								{
									styleRTypes.Add(pack);
								}
							}
						        
						}
					}
                    List<string> roomPacks;
					packLayouts.TryGetValue(id, out roomPacks);
					if (roomPacks == null)
					{
                        roomPacks = new List<string>();
						packLayouts.Add(id, roomPacks);
					}
					// A pack with no rows in LayoutsByPack still receives an empty layout list,
					// never null.
					pack.layouts = roomPacks;
				}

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
				JToken unitData2 = unitData.templates[classEnum][level];
				if (Const.PlayerClassValues.Contains(classEnum))
				{
					// Player classes take their stats from the Novice template at the same level.
					unitData2 = unitData.templates[Class.Novice][level];
				}

				if (unitData2["Power"].Type != JTokenType.Null)
				{
					float power = unitData2.Value<float>("Power");
					if (!string.IsNullOrWhiteSpace(itemName))
					{
						power += itemData.templates[itemName].Value<float>("Power");
					}

					// Power range adds up over all zones: power 10 with Min 2, Max 4 adds 20 to
					// minPower and 40 to maxPower.
					pack.minPower += power * template.Value<int>("Min");
					pack.maxPower += power * template.Value<int>("Max");
				}
			}
		}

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
