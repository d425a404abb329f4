/*
 * Dialog event that gives the team a mutation described by its JSON parameters, reserves it
 * through Services.Mutations, and exposes the mutation's name, class, bonus and percent to dialog
 * text.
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

	public class GiveMutation : C_Event {
		[JsonProperty] private JObject parameters;

		public GiveMutation() { }

		public GiveMutation(M_Session _session, int num, Dictionary<string, object> _internalData,
			JObject _parameters) : base(_session, num, _internalData, _parameters) {
			parameters = _parameters;

			// The ref call may rewrite parameters; when it reports failure the error is logged but
			// the event is still built.
			if (!_session.team.mutations.controller.TryGetUniqueMutation(ref parameters)) {
				Debug.LogError($"Mutation is not unique: {parameters}");
			}
		}

		public override void Apply() {
			try {
				var mutation = Services.Mutations.AddSimpleMutation(parameters);
				Services.Mutations.ReserveUnrelatedMutation(mutation);
			}
			catch {
				// Any exception is caught and logged with both the current and the original
				// parameters, so a failed grant does not escape Apply.
				Debug.LogError($"Error when trying to give a mutation with following parameters:\n" +
					$"{parameters}\nOriginal parameters:\n{aog}");
			}
		}

		public override void Interpolate(Dictionary<string, object> vars) {
			vars["mutation"] = parameters.Value<string>("name");
			vars["class"] = parameters.Value<string>("class");
			// Absolute values, so a bonus of -5 is shown as 5.
			vars["bonus"] = Mathf.Abs(parameters.Value<float>("bonus"));
			vars["percent"] = Mathf.Abs(parameters.Value<float>("percent"));
		}
	}
}
