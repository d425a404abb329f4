/*
 * Item and unit dialog events. DejaVu loads the game data saved in a DejaVu mutation, CheckItem is
 * enabled when an inventory item or a unit's item exists, and RemoveUnit zeroes the health of
 * units stored under "units" in internalData, such as those GetNames picks. RemoveItem picks its
 * target once, in the constructor, records its cost in internalData, and Apply later removes it
 * from the inventory or downgrades the unit holding it.
 */
using DataLoaders;

namespace Dialogs.Events {
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using UnityEngine;
	using System.Collections.Generic;
	using System.Diagnostics;
	using Debug = UnityEngine.Debug;
	using Object = UnityEngine.Object;
	using Math = System.Math;
	using Func = System.Func<object, string>;
	using System;
	using MEC;

	public class DejaVu : C_Event {
		public DejaVu() { }

		public DejaVu(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters) : base(_session, num, _internalData, parameters) {
			
		}

		public override void Apply() {
			var mutations = Global.Root.session.team.mutations.simpleMutations;
			for (var i = 0; i < mutations.Count; i += 1) {
				// Only the first DejaVu mutation is used; with none the game is left as it is.
				if (mutations[i] is not M_DejaVuMutation m) continue;
				Loader.LoadGameFromData(m.savedData);
				break;
			}
		}
	}

	public class RemoveItem : C_Event {
		[JsonProperty] private M_Item item;
		/// <summary>
		/// Non-null only when the item is held by this unit, which switches Apply to a downgrade.
		/// </summary>
		[JsonProperty] private M_Unit unit;

		public RemoveItem() { }

		public RemoveItem(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters) : base(_session, num, _internalData, parameters) {
			// Tries, in order: an inventory item with the given name, one of the given class, a
			// unit holding an item of that name, a unit of that class that holds an item, any
			// inventory item, then any unit holding an item. The first hit stores its cost and
			// stops; if nothing is found, item stays null.
			var prioritizeName = parameters.Get<string>("prioritizeName");
			var prioritizeClass = parameters.Get<string>("prioritizeClass")?.ToEnum<Class>();

			if (prioritizeName != null)
				item = GetRandomItemWithName(prioritizeName);

			if (item != null) {
				SetCost();
				return;
			}

			if (prioritizeClass != null)
				item = GetRandomItemWithClass(prioritizeClass.Value);

			if (item != null) {
				SetCost();
				return;
			}

			if (prioritizeName != null) {
				unit = GetRandomUnitWithItemName(prioritizeName);
				item = unit?.item;
			}

			if (item != null) {
				SetCost();
				return;
			}

			if (prioritizeClass != null) {
				unit = GetRandomUnitWithClass(prioritizeClass.Value);
				item = unit?.item;
				// A unit of the class without an item is dropped, so the search goes on and Apply
				// will not downgrade it.
				if (item == null) unit = null;
			}

			if (item != null) {
				SetCost();
				return;
			}

			item = GetRandomItem();

			if (item != null) {
				SetCost();
				return;
			}

			unit = GetRandomUnitWithItem();
			item = unit?.item;

			if (item != null) {
				SetCost();
				return;
			}
		}

		private void SetCost() {
			// Stored under "itemCost" so other events in the dialog can read the price.
			internalData["itemCost"] = item.cost;
		}

		public override void Apply() {
			if (unit == null) {
				Services.Items.RemoveItem(item);
			}
			else {
				// The item belongs to a unit, so the unit becomes a Novice instead of the item
				// being removed from the inventory.
				Services.Player.DownGradeUnit(unit, Class.Novice);
			}
		}

		public override void Interpolate(Dictionary<string, object> vars) {
			// Once the item is disposed the variables are left unset.
			if (item.disposed) return;

			vars["itemName"] = item.name;
			vars["itemCost"] = item.cost;
		}

		private M_Item GetRandomItemWithName(string name) {
			var items = session.items.items;
			
			// Each helper claims a pooled list and hands it to RandomOrNull, which releases it.
			var candidates = ListPool<M_Item>.Claim();
			for (var i = 0; i < items.Count; i += 1) {
				if (items[i].name == name)
					candidates.Add(items[i]);
			}
			return RandomOrNull(candidates);
		}

		private M_Item GetRandomItemWithClass(Class classValue) {
			var items = session.items.items;
			
			var candidates = ListPool<M_Item>.Claim();
			for (var i = 0; i < items.Count; i += 1) {
				if (items[i].classValue == classValue)
					candidates.Add(items[i]);
			}
			return RandomOrNull(candidates);
		}

		private M_Item GetRandomItem() {
			return session.items.items.Count > 0 ? Global.rnd.Element(session.items.items) : null;
		}

		private M_Unit GetRandomUnitWithItemName(string name) {
			var units = session.team.units;
			
			var candidates = ListPool<M_Unit>.Claim();
			for (var i = 0; i < units.Count; i += 1) {
				if (units[i].item != null && units[i].item.name == name)
					candidates.Add(units[i]);
			}
			return RandomOrNull(candidates);
		}

		private M_Unit GetRandomUnitWithClass(Class classValue) {
			var units = session.team.units;
			
			var candidates = ListPool<M_Unit>.Claim();
			for (var i = 0; i < units.Count; i += 1) {
				if (units[i].classValue == classValue)
					candidates.Add(units[i]);
			}
			return RandomOrNull(candidates);
		}

		private M_Unit GetRandomUnitWithItem() {
			var units = session.team.units;
			
			var candidates = ListPool<M_Unit>.Claim();
			for (var i = 0; i < units.Count; i += 1) {
				if (units[i].item != null)
					candidates.Add(units[i]);
			}
			return RandomOrNull(candidates);
		}

		private T RandomOrNull<T>(List<T> candidates) where T : class {
			T result = null;
			if (candidates.Count > 0)
				result = Global.rnd.Element(candidates);
			
			// The pick is made before the list goes back to the pool.
			ListPool<T>.Release(candidates);
			return result;
		}
	}

	public class CheckItem : C_Event {
		public CheckItem() { }

		public CheckItem(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters)
			: base(_session, num, _internalData, parameters) { }

		protected override bool IsEnabled() {
			if (session.items.items.Count > 0) return true;
			
			var units = session.team.units;
			for (var i = 0; i < units.Count; i += 1) {
				if (units[i].item != null) return true;
			}
			return false;
		}
	}

	public class RemoveUnit : C_Event {
		[JsonProperty] protected int[] ids;

		public RemoveUnit() { }

		public RemoveUnit(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters) : base(_session, num, _internalData, parameters) {
			if (parameters != null) {
				// Keys are checked in order id, ids, number; "number": 3 gives ids [1,2,3], and no
				// usable key or no parameters gives [1].
				if (parameters.ContainsKey("id"))
					ids = new[] { parameters.Value<int>("id") };
				else if (parameters.ContainsKey("ids"))
					ids = parameters["ids"].ToObject<int[]>();
				else if (parameters.ContainsKey("number")) {
					ids = new int[parameters.Value<int>("number")];
					for (var i = 0; i < ids.Length; i += 1) ids[i] = i + 1;
				}
				else
					ids = new[] { 1 };
			}
			else ids = new[] { 1 };
		}

		public override void Apply() {
			internalData.TryGetValue("units", out var arr);
			var units = arr as M_Unit[];

			if (units == null || units.Length == 0)
				return;
			// Ids are 1-based indices into the stored units array; id 2 sets the health of
			// units[1] to 0.
			for (var i = 0; i < ids.Length; i += 1) 
				units[ids[i] - 1].Set(M_Unit._health, 0.0f);
		}
	}
}
