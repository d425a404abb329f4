/*
 * Chooses units, either from the team or from the previous event's internalData["units"] array, by
 * 1-based ids, by exact names, or at random. It stores the choice back under "units" for later
 * events such as RemoveUnit. Interpolate turns that array into numbered name and gender variables
 * for dialog text, and IsEnabled checks that the team can supply the requested names or count.
 */
namespace Dialogs.Events {
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using UnityEngine;
	using System.Collections.Generic;
	using System.Linq;
	using System.Diagnostics;
	using Debug = UnityEngine.Debug;
	using Object = UnityEngine.Object;
	using Math = System.Math;
	using Func = System.Func<object, string>;
	using System;
	using MEC;

	public class GetNames : C_Event {
		[JsonProperty] protected string[] names;

		[JsonProperty]
		protected int originalNumber = 1;
		[JsonProperty]
		protected int numberToRemove = 1;

		public override bool delayInterpolation => true;

		public GetNames() { }

		/// <summary>
		/// Only the first present key among number, name and names is used; {"names":["A","B"]}
		/// sets originalNumber to 2.
		/// </summary>
		public GetNames(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters) : base(_session, num, _internalData, parameters) {
			if (parameters != null) {
				if (parameters.ContainsKey("number"))
					originalNumber = parameters.Value<int>("number");
				else if (parameters.ContainsKey("name"))
					names = new string[] { parameters.Value<string>("name") }; 
				else if (parameters.ContainsKey("names")) {
					names = parameters["names"].ToObject<string[]>();
					if (names != null) originalNumber = names.Length;
				}
			}
		}

		public override void Apply() {
			var fromPrevious = false;
			if (aog != null && aog.ContainsKey("fromPrevious")) fromPrevious = aog.Value<bool>("fromPrevious");

			int[] ids = null;
			if (aog != null) {
				if (aog.ContainsKey("id")) ids = new int[] { aog.Value<int>("id") };
				else if (aog.ContainsKey("ids")) ids = aog["ids"].ToObject<int[]>();
			}
			// Ids index the previous event's units array, so their presence forces fromPrevious
			// and sets the count: ids [2,3] select two units.
			if (ids != null) {
				originalNumber = ids.Length;
				fromPrevious = true;
			}

			var units = fromPrevious
				? ListPool<M_Unit>.Claim((M_Unit[])internalData["units"])
				: ListPool<M_Unit>.Claim(session.team.units);

			// There are never more slots than available units: asking for 5 from 3 units gives 3
			// slots.
			numberToRemove = Mathf.Min(units.Count, originalNumber);
			var resultUnits = new M_Unit[numberToRemove];

			if (ids != null) {
				for (var i = 0; i < numberToRemove; i += 1)
					resultUnits[i] = units[ids[i] - 1];
			}
			else if (names != null) {
				if (names != null && names.Length > 0) {
					// The first unit with a matching name wins; a name with no match leaves its
					// slot null.
					for (var i = 0; i < names.Length; i += 1) {
						for (var unitIndex = 0; unitIndex < units.Count; unitIndex += 1) {
							if (units[unitIndex].name == names[i]) {
								resultUnits[i] = units[unitIndex];
								break;
							}
						}
					}
				}
			}
			else {
				// Each pick is removed from the pooled list, so no unit is chosen twice.
				for (var i = 0; i < numberToRemove; i += 1) {
					var u = Global.rnd.Element(units);
					units.Remove(u);
					resultUnits[i] = u;
				}
			}

			internalData["units"] = resultUnits;

			ListPool<M_Unit>.Release(units);
		}

		public override void Interpolate(Dictionary<string, object> vars) {
			internalData.TryGetValue("units", out var arr);
			var units = arr as M_Unit[];

			if (units == null || units.Length == 0)
				return;
			var unitNames  = new string[units.Length];
			for (var kk = 0; kk < units.Length; kk += 1) {
				// Variables are 1-based (name_1, gender_1), and plain name and gender also hold
				// the first unit's values.
				unitNames[kk] = "{:loc:" + units[kk].name + "}";
				vars[$"name_{(kk + 1)}"] = unitNames[kk];
				if (kk == 0) vars["name"] = unitNames[kk];
				var gender = units[kk].gender;
				vars[$"gender_{(kk + 1)}"] = gender;
				if (kk == 0) vars["gender"] = gender;
			}
			vars["names"] = unitNames;
		}
		
		/// <summary>
		/// Checks the current team, not the previous units array; with names, every name must match
		/// some unit, otherwise the team needs at least originalNumber units.
		/// </summary>
		protected override bool IsEnabled() {
			if (names != null && names.Length > 0) {
				var units = session.team.units;
				for (var i = 0; i < names.Length; i += 1) {
					var found = false;
					for (var unitIndex = 0; unitIndex < units.Count; unitIndex += 1) {
						if (units[unitIndex].name == names[i]) {
							found = true;
							break;
						}
					}
					if (!found) return false;
				}
				return true;
			}
			return originalNumber <= session.team.units.Count;
		}
	}
}
