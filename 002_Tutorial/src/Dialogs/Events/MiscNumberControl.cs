/*
 * Dialog events that treat internalData as a store of named float variables. DefineVariables seeds
 * values without overwriting, AddToVariable and MultiplyVariable change one named value, and
 * CompareVariable enables an option by comparing one to a constant. Utils.GetFloatValue reads a
 * stored value whether it was boxed as double or float.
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

	internal static class Utils {
		public static float GetFloatValue(object o) {
			// A boxed double has to be unboxed as double before narrowing; any other stored type
			// must already be a float or the cast throws.
			if (o.GetType() == typeof(double)) return (float)(double)o;
			return (float)o;
		}
	}
	
	public class DefineVariables : C_Event {
		public DefineVariables() { }

		public DefineVariables(M_Session _session, int num, Dictionary<string, object> _internalData,
			JObject parameters) : base(_session, num, _internalData, parameters) {
			foreach (var pair in parameters) {
				// Existing keys keep their values, so building the event again does not reset a
				// variable.
				if (!internalData.ContainsKey(pair.Key)) internalData[pair.Key] = pair.Value.Value<float>();
			}
		}

		public override void Interpolate(Dictionary<string, object> vars) {
			foreach (var key in ((IDictionary<string, JToken>)aog).Keys) {
				vars[key] = internalData[key];
			}
		}
	}

	public class AddToVariable : C_Event {
		public AddToVariable() { }

		public AddToVariable(M_Session _session, int num, Dictionary<string, object> _internalData,
			JObject parameters) : base(_session, num, _internalData, parameters) {
			
		}

		public override void Apply() {
			var name = aog.Value<string>("name");
			var v = Utils.GetFloatValue(internalData[name]);

			// With x = 3 and value 2, x becomes 5, stored as a float.
			internalData[name] = v + aog.Value<float>("value");
		}

		public override void Interpolate(Dictionary<string, object> vars) {
			var name = aog.Value<string>("name");
			if (!internalData.ContainsKey(name)) return;
			vars[name] = internalData[name];
		}
	}

	public class MultiplyVariable : C_Event {
		[JsonProperty] private bool applyOnCreation;

		public MultiplyVariable() { }

		public MultiplyVariable(M_Session _session, int num, Dictionary<string, object> _internalData,
			JObject parameters) : base(_session, num, _internalData, parameters) {
			applyOnCreation = parameters.Get("applyOnCreation", false);
			// With applyOnCreation the multiply happens once at construction and Apply skips it;
			// for example 4 times 1.5 gives 6.
			if (applyOnCreation) ApplyInternal();
		}

		public override void Apply() {
			if (applyOnCreation) return;
			ApplyInternal();
		}

		private void ApplyInternal() {
			var name = aog.Value<string>("name");
			var v = Utils.GetFloatValue(internalData[name]);

			internalData[name] = v * aog.Value<float>("value");
		}

		public override void Interpolate(Dictionary<string, object> vars) {
			var name = aog.Value<string>("name");
			if (!internalData.ContainsKey(name)) return;
			vars[name] = internalData[name];
		}
	}

	public class CompareVariable : C_Event {
		public CompareVariable() { }

		public CompareVariable(M_Session _session, int num, Dictionary<string, object> _internalData,
			JObject parameters) : base(_session, num, _internalData, parameters) {
			
		}

		/// <summary>
		/// op is one of &gt;, &lt;, &gt;=, &lt;=, == or !=, checked against aog's value.
		/// </summary>
		protected override bool IsEnabled() {
			var name = aog.Value<string>("name");
			var op = aog.Value<string>("op");

			var v = Utils.GetFloatValue(internalData[name]);

			switch (op) {
				case ">":
					return v > aog.Value<float>("value");
				case "<":
					return v < aog.Value<float>("value");
				case ">=":
					return v >= aog.Value<float>("value");
				case "<=":
					return v <= aog.Value<float>("value");
				case "==":
					return v == aog.Value<float>("value");
				case "!=":
					return v != aog.Value<float>("value");
				default:
					// An unknown operator is logged and the option stays enabled.
					Debug.LogError($"Unknown comparison operation {op}");
					return true;
			}
		}
	}
}
