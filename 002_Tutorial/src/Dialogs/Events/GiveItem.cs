/*
 * Dialog event that, when applied, adds the item named by the "item" parameter through
 * Services.Items; it sets no text variables.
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

	public class GiveItem : C_Event {
		/// <summary>
		/// Serialized with the event, so a restored event still gives the same item.
		/// </summary>
		[JsonProperty] private string name;

		public GiveItem() { }

		public GiveItem(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters) : base(_session, num, _internalData, parameters) {
			name = parameters.Value<string>("item");
		}

		public override void Apply() {
			Services.Items.AddItem(name);
		}

		public override void Interpolate(Dictionary<string, object> vars) { }
	}
}
