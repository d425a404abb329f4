/*
 * Dialog events that leave the current game: Restart reloads in a chosen mode, MainMenu navigates
 * to the main menu and finishes the game, and Quit closes the application.
 */
using Cysharp.Threading.Tasks;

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

	public class Restart : C_Event {
		[JsonProperty] private string sMode;
		
		public Restart() { }

		public Restart(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters)
			: base(_session, num, _internalData, parameters) {
			if (parameters != null && parameters.ContainsKey("mode")) {
				sMode = parameters.Value<string>("mode");
			}
		}

		public override void Apply() {
			// Without a "mode" parameter the current mode is reused, except that King of the Hill
			// restarts into kingOfTheHill.lastMode.
			var mode = sMode == null ? 
				Global.Root.session.mode == GameMode.KingOfTheHill ? Global.Root.kingOfTheHill.lastMode : Global.Root.session.mode : 
				sMode.ToEnum<GameMode>();
			Loader.Restart(mode);
		}
	}

	public class MainMenu : C_Event {
		public MainMenu() { }

		public MainMenu(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters)
			: base(_session, num, _internalData, parameters) { }

		public override void Apply() {
			// Both commands are sent in this order before FinishGame starts, and FinishGame is not
			// awaited.
			Services.Navigator.Command("game-menu");
			Services.Navigator.Command("main-menu");
			Loader.FinishGame().Forget();
		}
	}
	
	public class Quit : C_Event {
		public Quit() { }

		public Quit(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters)
			: base(_session, num, _internalData, parameters) { }

		public override void Apply() {
			// Unity ignores this call in the editor.
			Application.Quit();
		}
	}
}
