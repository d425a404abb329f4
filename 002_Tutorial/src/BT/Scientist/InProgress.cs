/*
 * Condition passing only when C_Fight.delayed is false and the controller's InProgress() returns
 * true.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;


namespace BT.Scientist {
	[Category("Actions/Scientist")]
	public class InProgress : BTCondition {
		protected override bool OnCheck() {
			return !C_Fight.delayed && ((IC_ClassSkill)action.controller).InProgress();
		}
	}
}
