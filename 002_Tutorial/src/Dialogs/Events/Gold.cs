/*
 * Gold dialog events: CheckGold is enabled only while the session holds at least amount gold,
 * MinusGold inherits that check and subtracts amount, and PlusGold adds a fixed amount or one read
 * from an internalData variable.
 */
using Newtonsoft.Json.Linq;

namespace Dialogs.Events {
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using UnityEngine;
	using System.Collections.Generic;
	using System.Diagnostics;
	using Debug = UnityEngine.Debug;
	using Object = UnityEngine.Object;
	using Func = System.Func<object, string>;
	using System;
	using MEC;

	public class CheckGold : C_Event {
		[JsonProperty] protected float amount;
		
		public CheckGold() { }

		public CheckGold(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters) : base(_session, num, _internalData, parameters) {
			amount = parameters.Value<float>("amount");
		}

		protected override bool IsEnabled() {
			return session.gold >= amount;
		}
	}

	/// <summary>
	/// Inheriting IsEnabled means a loss is offered only when the player can pay it.
	/// </summary>
	public class MinusGold : CheckGold {
		public MinusGold() { }

		public MinusGold(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters)
			: base(_session, num, _internalData, parameters) { }

		public override void Apply() {
			session.Set(M_Session._gold, session.gold - amount);
		}

		public override void Interpolate(Dictionary<string, object> vars) {
			// All four keys get the floored amount, so 12.7 shows as 12; the num suffix keeps
			// values of several events in one dialog apart.
			vars[$"loss_{num}"] = vars[$"goldLoss_{num}"] = vars["loss"] = vars["goldLoss"] = Mathf.Floor(amount);
		}
	}

	public class PlusGold : C_Event {
		[JsonProperty] private float amount;

		public PlusGold() { }

		public PlusGold(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters) : base(_session, num, _internalData, parameters) {
			if (parameters.ContainsKey("amount")) {
				amount = parameters.Value<float>("amount");
			}
			else {
				// The unboxing cast needs the stored value to be a boxed float, as the variable
				// events in MiscNumberControl write.
				amount = (float) internalData[parameters.Value<string>("fromVariable")];
			}
		}

		public override void Apply() {
			session.Set(M_Session._gold, session.gold + amount);
		}

		public override void Interpolate(Dictionary<string, object> vars) {
			// Unlike the loss, the gain is not floored.
			vars[$"gain_{num}"] = vars[$"goldGain_{num}"] = vars["gain"] = vars["goldGain"] = amount;
		}
	}
}
