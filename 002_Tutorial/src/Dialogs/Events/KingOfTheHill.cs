/*
 * Dialog events that drive King of the Hill mode through Services.KingOfTheHill and the session's
 * kothStage. Start runs the next fight in that mode, and otherwise picks Init, FirstFight or
 * Resume by stage. PlaceUnits returns to formation and marks the stage PlacingUnits, while
 * OldSeason and End expose season and result values to dialog text, with End deleting the
 * savegame.
 */
using UnityEngine.UI;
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

	public class KingOfTheHill_Start : C_Event {
		public KingOfTheHill_Start() { }

		public KingOfTheHill_Start(M_Session _session, int num, Dictionary<string, object> _internalData,
			JObject parameters) : base(_session, num, _internalData, parameters) { }

		public override void Apply() {
			if (session.mode == GameMode.KingOfTheHill) {
				// Forget starts the task without awaiting it, so Apply returns before the fight
				// finishes.
				Services.KingOfTheHill.NextFight().Forget();
			}
			else {
				// Relies on the enum's declared order: every stage before PlacedUnits
				// re-initializes, and any stage not named in these branches does nothing.
				if (session.kothStage < KOTHStage.PlacedUnits) {
					Services.KingOfTheHill.Init();
				}
				else if (session.kothStage == KOTHStage.PlacedUnits || session.kothStage == KOTHStage.RequestedGuid) {
					Services.KingOfTheHill.FirstFight().Forget();
				}
				else if (session.kothStage == KOTHStage.GotGuid) {
					Services.KingOfTheHill.Resume().Forget();
				}
			}
		}
	}

	public class KingOfTheHill_PlaceUnits : C_Event {
		public KingOfTheHill_PlaceUnits() { }

		public KingOfTheHill_PlaceUnits(M_Session _session, int num, Dictionary<string, object> _internalData,
			JObject parameters) : base(_session, num, _internalData, parameters) { }

		public override void Apply() {
			Services.Session.ReturnToFormation().Forget();
			// The stage is set right away, without waiting for the formation task.
			session.kothStage = KOTHStage.PlacingUnits;
		}
	}
	
	public class KingOfTheHill_OldSeason : C_Event {
		public KingOfTheHill_OldSeason() { }

		public KingOfTheHill_OldSeason(M_Session _session, int num, Dictionary<string, object> _internalData,
			JObject parameters) : base(_session, num, _internalData, parameters) { }

		public override void Apply() {
			// Navigation and the leaderboard commit are deferred to MEC's Update segment rather
			// than run inside Apply.
			MECUtils.Delay(() => {
				Services.Navigator.Command("koth");
				Global.Root.kingOfTheHill.Commit(M_KingOfTheHill._leaderboard);
			}, Segment.Update, null);
		}

		public override void Interpolate(Dictionary<string, object> vars) {
			vars["clientSeason"] = session.version.Season();
			vars["serverSeason"] = Global.Root.kingOfTheHill.serverSeason;
		}
	}
	
	public class KingOfTheHill_End : C_Event {
		public KingOfTheHill_End() { }

		public KingOfTheHill_End(M_Session _session, int num, Dictionary<string, object> _internalData,
			JObject parameters) : base(_session, num, _internalData, parameters) { }

		public override void Apply() {
			Savegame.Delete();
		}

		public override void Interpolate(Dictionary<string, object> vars) {
			vars["first"] = Global.Root.kingOfTheHill.firstEntry;
			vars["place"] = Global.Root.kingOfTheHill.place;
			// True when the client and server seasons differ.
			vars["oldSeason"] = Global.Root.kingOfTheHill.clientSeason != Global.Root.kingOfTheHill.serverSeason;
		}
	}
}
