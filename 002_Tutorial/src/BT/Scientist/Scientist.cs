/*
 * Behaviour-tree actions that forward to the acting controller. SetTarget calls the controller and
 * succeeds at once; ReadyToAct and OnChannel stay running and re-ask their query on every update,
 * succeeding only on the first update it returns true.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace BT.Scientist {
	/// <summary>
	/// Common base for the Scientist actions; it adds no members of its own.
	/// </summary>
	public abstract class BTScientistAction : BTAction {}

	[Category("Actions/Scientist")]
	public class SetTarget : BTScientistAction {
		protected override void OnUpdate() {
			action.controller.SetTarget();
			EndAction(true);
		}
	}

	[Category("Actions/Scientist")]
	public class ReadyToAct : BTScientistAction {
		protected override void OnUpdate() {
			if(action.controller.ReadyToAct()) {
				EndAction(true);
			}
		}
	}

	[Category("Actions/Scientist")]
	public class OnChannel : BTScientistAction {
		public BBParameter<int> attackState;

		protected override void OnUpdate() {
			if(action.controller.OnChanneling()) {
				EndAction(true);
			}
		}
	}
}
