/*
 * Fills a room layout with enemies from per-zone JSON entries. Create gets a layout from
 * ChooseLayout and reads each zone's class, level, optional item and count range to fix a cell
 * size, a unit power and a starting count. It then either grows the counts toward a random power
 * target or draws them at random, places the enemies on random cells of the zone's size, and
 * returns the layout with the tracked power total.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class M_EnemyPack
{
	public string ID;

	public float minPower;
	public float maxPower;
	/// <summary>
	/// Maps a zone name to an enemy entry; Create reads Class, Level, Item, Min and Max from each
	/// entry.
	/// </summary>
	public Dictionary<string, JToken> enemiesByZone = new Dictionary<string, JToken>();

	/// <summary>
	/// Ids of the room layouts this pack may fill.
	/// </summary>
	public List<string> layouts = new List<string>();

    public (M_RoomLayout, float) Create(float minExpectedPower, float maxExpectedPower, bool generate, string layoutId = null)
    {
        // Drawn once per call, and only the generate branch compares against it.
        float expectedPower = Global.rnd.Next(minExpectedPower, maxExpectedPower);
        M_RoomLayout layout = ChooseLayout(layoutId);
        Dictionary<string, float> powers = new Dictionary<string, float>();
        // Per-zone minimum, capped maximum, chosen count and cell size; all four go back to the
        // pool before Create returns.
        Dictionary<string, int> min = DictionaryPool<string, int>.Claim(4);
        Dictionary<string, int> max = DictionaryPool<string, int>.Claim(4);
        Dictionary<string, int> usable = DictionaryPool<string, int>.Claim(4);
        Dictionary<string, int> sizes = DictionaryPool<string, int>.Claim(4);
        
        float powerSum = 0;
		foreach (string zone in enemiesByZone.Keys)
		{
            JToken enemy = enemiesByZone[zone];
            Class unitClass = EnumUtils.ToEnum<Class>(enemy.Value<string>("Class"));
            int size = Global.Root.session.data.units.classData[unitClass].Value<int>("Size");
            int level = enemy.Value<int>("Level");
            // A level of 0 counts as level 1.
            level = ((level == 0) ? 1 : level);
            float itemPower = 0f;
            // A non-empty item id adds the item's Power and replaces the class size with the
            // item's meta Size, which defaults to 1.
            if (enemy["Item"].Type != JTokenType.Null)
            {
                string itemId = enemy.Value<string>("Item");
                if (!string.IsNullOrWhiteSpace(itemId))
                {
                    JToken itemTemplate = Global.Root.session.data.items.templates[itemId];
                    itemPower = itemTemplate.Value<float>("Power");
                    size = SerializationUtils.Get<int>(itemTemplate["meta"], "Size", 1);
                }
            }
            if (!layout.zones.ContainsKey(zone))
			{
                Debug.LogWarning("There is no zone " + zone + " required for pack ID=" + ID + " in layout ID=" + layout.ID);
			}
            else if (layout.zones[zone].places.Length <= size - 1)
			{
                Debug.LogWarning($"There are no places of size {size} in layout ID={layout.ID}");
            }
            // Index size - 1 holds the cells for that size, so units of size 1 use index 0.
            List<Vector2Int> places = layout.zones[zone].places[size - 1];
            int minCount = enemy.Value<int>("Min");
            int maxCount = enemy.Value<int>("Max");
            // Caps the counts to the cells available, so Min 3 and Max 5 with 2 cells becomes Min
            // 2 and Max 2.
            if (places.Count < maxCount)
            {
                maxCount = places.Count;
                minCount = Mathf.Min(minCount, maxCount);
            }
            JToken template = Global.Root.session.data.units.templates[unitClass][level];
            if (Const.PlayerClassValues.Contains(unitClass))
            {
                template = Global.Root.session.data.units.templates[Class.Novice][level];
            }
            powers.Add(zone, 0f);
            if (template["Power"].Type != JTokenType.Null)
            {
                float power = Global.Root.session.data.units.templates[unitClass][level].Value<float>("Power") + itemPower;
                powers[zone] = power;
                // The starting total counts only each zone's minimum number of units.
                powerSum += power * minCount;
            }
            min.Add(zone, minCount);
            max.Add(zone, maxCount);
            usable.Add(zone, minCount);
            sizes.Add(zone, size);
        }
        if (generate)
		{
            // Counts only grow here, and only when the minimums fall short of the target.
            if ((powerSum < expectedPower))
			{
                // Zones are visited one after another, so an earlier zone can use up the budget
                // before a later zone is reached.
                foreach (string zone in enemiesByZone.Keys)
                {
                    if (min[zone] != max[zone])
					{
                        float power = powers[zone];
                        while (usable[zone] < max[zone])
						{
                            // Adds units while the total stays under target; at the crossing step
                            // it adds one more only if that lands closer. With target 100, sum 90
                            // and power 15, the total 105 is 5 away against 10, so it adds one and
                            // stops.
                            if (powerSum + power < expectedPower)
							{
                                usable[zone]++;
                                powerSum += power;
                            }
                            else
							{
                                float prev = powerSum;
                                if (Mathf.Abs(expectedPower - prev) > Mathf.Abs(expectedPower - prev - power))
                                {
                                    usable[zone]++;
                                    powerSum += power;
                                }
                                break;
                            }
						}
					}
				}
            }
        }
        else
		{
            foreach (string zone in enemiesByZone.Keys)
            {
                // Without generation, each zone's count is drawn between its min and max.
                usable[zone] = Global.rnd.NextInclusive(min[zone], max[zone]);
            }
        }

        foreach (string zone in enemiesByZone.Keys)
        {
            JToken value = enemiesByZone[zone];
            // Each pick is removed from this pooled list, so no cell is drawn twice within a zone.
            List<Vector2Int> list = ListPool<Vector2Int>.Claim(layout.zones[zone].places[sizes[zone] - 1]);
            for (int i = 0; i < usable[zone]; i++)
			{
                Vector2Int pos = Global.rnd.Element(list);
                list.Remove(pos);
                // A cell that already holds an enemy is skipped, so fewer units than usable may be
                // placed.
                if (!layout.enemies.ContainsKey(pos))
				{
                    layout.enemies.Add(pos, value);
                    layout.zones[zone].occupied.Add(pos, sizes[zone]);
                }
            }
            ListPool<Vector2Int>.Release(list);
        }
        DictionaryPool<string, int>.Release(min);
        DictionaryPool<string, int>.Release(max);
        DictionaryPool<string, int>.Release(usable);
        DictionaryPool<string, int>.Release(sizes);

        return (layout, powerSum);
    }

    /// <summary>
    /// With an id, keeps the pack layouts whose player cells match that layout and picks one at
    /// random, or uses that layout itself when the pack lists none. Without an id, picks any pack
    /// layout. Each call builds a new M_RoomLayout from the stored one.
    /// </summary>
    private M_RoomLayout ChooseLayout(string id = null)
    {
        if (id != null)
        {
            if (layouts.Count == 0)
            {
                return new M_RoomLayout(Global.Root.session.data.roomLayouts.layouts[id]);
            }
            List<M_RoomLayout> claim = ListPool<M_RoomLayout>.Claim(s => Global.Root.session.data.roomLayouts.layouts[s], layouts);
            M_RoomLayout arrangedLayout = Global.Root.session.data.roomLayouts.layouts[id];
            // Walking backwards lets RemoveAt drop an entry without skipping the next one.
            for (int i = claim.Count - 1; i >= 0; i--)
            {
                if (!arrangedLayout.ArePlayerCellsEqual(claim[i], true))
                {
                    claim.RemoveAt(i);
                }
            }
            M_RoomLayout result = Global.rnd.Element(claim);
            ListPool<M_RoomLayout>.Release(claim);
            return new M_RoomLayout(result);
        }
        if (layouts.Count == 0)
        {
            Debug.LogError("Pack id=" + ID + " does not have any associated layouts");
        }
        return new M_RoomLayout(Global.Root.session.data.roomLayouts.layouts[Global.rnd.Element(layouts)]);
    }
}
