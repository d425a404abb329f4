/*
 * Dialog event that creates one unit per entry in "classes" through Services.Player, taking the
 * item, name and gender for each unit from the arrays at the same index.
 */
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

	public class GiveUnit : C_Event {
		[JsonProperty("classes")] private string[] classNames;
		[JsonProperty("items")] private string[] itemNames;
		[JsonProperty] private string[] names;
		[JsonProperty] private bool[] genders;

		public GiveUnit() { }

		public GiveUnit(M_Session _session, int num, Dictionary<string, object> _internalData, JObject _parameters) : base(_session, num, _internalData, _parameters) {
			Model.Populate(this, _parameters);
		}

		public override void Apply() {
			// classNames sets the count; items, names and genders are optional and may be shorter,
			// so with classes [A,B] and names [X] the second unit gets a null name.
			for (var i = 0; i < classNames.Length; i += 1) {
				var classValue = classNames[i].ToEnum<Class>();

				M_Item item = null;
				// A null entry in items also means the unit gets no item.
				if (itemNames != null && itemNames.Length > i && itemNames[i] != null)
					item = Services.Items.CreateItem(itemNames[i]);

				string name = null;
				if (names != null && names.Length > i) {
					name = names[i];
				}

				bool? gender = null;
				if (genders != null && genders.Length > i) {
					gender = genders[i];
				}

				Services.Player.CreateUnit(classValue, item, 1, null, name, null, gender);
			}
		}
	}
}
