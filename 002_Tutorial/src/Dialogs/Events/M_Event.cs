/*
 * Plain data pairing an event's class name with its JSON parameters; it has no behavior of its
 * own.
 */
namespace Dialogs.Events {
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using UnityEngine;
	using System.Diagnostics;
	using Debug = UnityEngine.Debug;
	using Object = UnityEngine.Object;
	using Math = System.Math;
	using Func = System.Func<object, string>;
	using System;
	using MEC;

	public class M_Event {
		public string className;
		public JObject parameters;
	}
}
