/*
 * Two behaviour-tree actions for a mage skill. AfterMageInAnimation switches to the second clip
 * and succeeds without touching attackState. OnChannel keeps running until the controller, cast to
 * IC_ClassSkill, reports channelling. It then plays the third clip with a start argument of 0,
 * records its end time and sets phase 2.
 */
using System;
using Cysharp.Threading.Tasks;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BT.Mage
{
	[Category("Actions/Mage")]
	public class AfterMageInAnimation : BTAction
	{
		public BBParameter<int> attackState;

		protected override void OnUpdate()
		{
			view.animator.Play(action.controller.animationNames[1], view.animator.variantIndex,
				C_Fight.time - model.animEndTime, float.PositiveInfinity, null, true);
			EndAction(true);
		}
	}

	[Category("Actions/Mage")]
	public class OnChannel : BTAction
	{
		public BBParameter<int> attackState;

		protected override void OnUpdate()
		{
			if (!((IC_ClassSkill) action.controller).OnChanneling()) return;
			var clipLength = view.animator.Play(action.controller.animationNames[2], view.animator.variantIndex, 0,
				float.PositiveInfinity, null, true);
			model.animEndTime = C_Fight.time + clipLength;
			action.attackState = attackState.value = 2;
			EndAction(true);
		}
	}
}
