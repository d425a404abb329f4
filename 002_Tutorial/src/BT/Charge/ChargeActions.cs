/*
 * Behaviour-tree actions for a charge skill. AfterChargeInAnimation switches to the second clip
 * without changing the phase. OnChannel then waits until the controller reports channelling, plays
 * the third clip and sets phase 2.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using Object = UnityEngine.Object;
using Path = System.IO.Path;

namespace BT.Charge
{
	[Category("Actions/Charge")]
	public class AfterChargeInAnimation : BTAction
	{
		public BBParameter<int> attackState;

		protected override void OnUpdate()
		{
			view.animator.Play(action.controller.animationNames[1], view.animator.variantIndex,
				C_Fight.time - model.animEndTime, float.PositiveInfinity, null, true);
			EndAction(true);
		}
	}

	[Category("Actions/Charge")]
	public class OnChannel : BTAction
	{
		public BBParameter<int> attackState;

		protected override void OnUpdate()
		{
			// Returning without EndAction keeps the node running, so this check repeats on every
			// update until it passes.
			if (!action.controller.OnChanneling()) return;
			var clipLength = view.animator.Play(action.controller.animationNames[2], view.animator.variantIndex, 0,
				float.PositiveInfinity, null, true);
			model.animEndTime = C_Fight.time + clipLength;
			action.attackState = attackState.value = 2;
			EndAction(true);
		}

		protected override void OnStop(bool interrupted)
		{
			// Only an interrupted stop halts the view; a normal finish leaves the view as it is.
			if (!interrupted) return;
			view.Stop();
		}
	}
}
