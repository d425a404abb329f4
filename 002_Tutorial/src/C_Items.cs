/*
 * Manages the item stash: items are built from JSON templates, kept in a list and handed to units.
 * GiveItem gives an item only to a Novice unit that has no item. When the item's footprint is
 * larger than the unit's, it checks a team-wide capacity rule and looks for a free cell of the new
 * size. It then reserves that cell, takes the item off the stash and passes it to the unit's
 * dungeon controller. The same capacity rule drives the cantBeGiven flag on size-2 items.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class C_Items {
    private M_Session session;
    private M_Items model;
    private M_ItemData itemData;

    public C_Items(M_Items _items) {
        model = _items;
        model.controller = this;
        session = Global.Root.session;
        itemData = Global.Root.session.data.items;
    }
    
    /// <summary>
    /// For saves: after the base constructor wires up, tooltips are recreated for loaded items and
    /// the cantBeGiven flags are refreshed.
    /// </summary>
    public C_Items(M_Items _items, bool fromSave) : this(_items) {
        for (var i = 0; i < model.items.Count; ++i) {
            new C_ItemTooltip(model.items[i]);
        }
        CheckIfItemsCanBeGiven(session.team.units);
    }

    public void AddItem(string name) {
        var item = CreateItem(name);
        AddItem(item);
    }
    
    public M_Item AddItem(JToken template, bool addToStash) {
        var item = CreateItem(template);
        if (addToStash) {
            AddItem(item);
        }
        return item;
    }
    
    public void AddItem(M_Item item) {
        model.items.Add(item);
        model.Commit(M_Items._items);
        // Only items larger than one cell can be blocked by the capacity rule, so only they
        // trigger a refresh of the flags.
        if (item.cellSize > 1) {
            CheckIfItemsCanBeGiven(session.team.units);
        }
    }

    public M_Item CreateItem(string name) {
        return CreateItem(itemData.templates[name]);
    }

    public M_Item CreateItem(JToken tpl) {
        var item = new M_Item();
        item.classValue = SerializationUtils.Get<string>(tpl["meta"], "UnitClass", null).ToEnum<Class>();
        item.unitPrefabName = SerializationUtils.Get<string>(tpl["meta"], "UnitPrefab", null);
        item.avatar = SerializationUtils.Get<string>(tpl["meta"], "Avatar", null);
        // Attrs is parsed with '|' as the separator between attribute names.
        item.attributes = (Attributes) tpl["meta"].Value<string>("Attrs").ToEnum<Attributes>('|');
        // Size is read only when present; otherwise cellSize keeps the M_Item default.
        if (((JObject)tpl["meta"]).ContainsKey("Size")) {
            item.cellSize = SerializationUtils.Get<int>(tpl["meta"], "Size", 0);
        }
        // The remaining fields are filled from the template after the meta values are read.
        Model.Populate(item, tpl);
        new C_ItemTooltip(item);
        return item;
    }
    
    public bool GiveItem(M_Item item, M_Unit unit) {
        // Only a Novice unit with no item can take one.
        if (unit.item != null || unit.classValue != Class.Novice) {
            return false;
        }
        var unitLayout = session.rooms.current.unitLayout.controller;
        // cell.Value below assumes the unit occupies a layout cell.
        Vector2Int? cell = unitLayout.GetCellByUnit(unit);
        var targetSize = unit.cellSize;
        if (item.cellSize > unit.cellSize) {
            var (size1Count, size2Count) = CountUnitsBySize(session.team.units);
            if (!AllowSize2(size1Count, size2Count)) {
                session.triggers.Set(M_SessionTriggers._unitTooBig, true);
                return false;
            }
            targetSize = item.cellSize;
            var prevCell = cell.Value;
            // The unit is lifted out of the layout so its own cells don't count as occupied while
            // testing whether the larger footprint fits at its current position; otherwise any
            // empty cell of the item's size is taken.
            unitLayout.RemoveUnit(unit);
            cell = !unitLayout.IsCellEmpty(cell.Value.x, cell.Value.y, item.cellSize) ? null : cell;
            if (!cell.HasValue) {
                cell = unitLayout.GetEmptyCell(item.cellSize);
            }
            // The unit goes back to its previous cell and size before any return, so a failed give
            // leaves the layout unchanged.
            unitLayout.RegisterUnit(unit, prevCell, unit.cellSize, true);
            if (!cell.HasValue) {
                session.triggers.Set(M_SessionTriggers._notEnoughSpace, true);
                return false;
            }
        }
        // Reserves the item's footprint when the item grows the unit, otherwise the unit's current
        // size.
        unitLayout.ReserveCell(cell.Value, targetSize, true);
        item.reservedCell = cell.Value;
        model.items.Remove(item);
        model.Commit(M_Items._items);
        unit.dungeonController.AssignItem(item);
        return true;
    }

    public bool GiveItemToSelected(M_Item item) {
        if (session.player.selected == null) {
            return false;
        }
        return GiveItem(item, session.player.selected);
    }
    
    public void RemoveItem(M_Item item) {
        model.items.Remove(item);
        model.Commit(M_Items._items);
    }

    public void CheckIfItemsCanBeGiven(IList<M_Unit> units) {
        var (size1Count, size2Count) = CountUnitsBySize(units);
        var allowSize2 = AllowSize2(size1Count, size2Count);
        var items = model.items;
        for (var i = 0; i < items.Count; i++) {
            var item = items[i];
            // Only size-2 items can be blocked; every other item has a leftover flag cleared.
            if (item.cellSize == 2) {
                item.Set(M_Item._cantBeGiven, !allowSize2);
            }
            else if (item.cantBeGiven) {
                item.Set(M_Item._cantBeGiven, false);
            }
        }
    }

    private (int, int) CountUnitsBySize(IList<M_Unit> units) {
        int size1Count = 0;
        int size2Count = 0;
        for (int i = 0; i < units.Count; ++i) {
            // Units of any other size are not counted.
            if (units[i].cellSize == 1) {
                size1Count++;
            } else if (units[i].cellSize == 2) {
                size2Count++;
            }
        }
        return (size1Count, size2Count);
    }

    private bool AllowSize2(int size1Count, int size2Count) {
        // A size-2 unit weighs as four size-1 units: 8 size-2 and 14 size-1 units give 14 + 32 =
        // 46 and pass, while 15 size-1 units or 9 size-2 units fail.
        return size2Count < 9 && size1Count + size2Count * 4 <= 46;
    }
}
