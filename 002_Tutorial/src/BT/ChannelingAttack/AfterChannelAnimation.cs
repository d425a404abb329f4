/*
 * A single behaviour-tree action plays the channelling attack's third clip (animationNames[2])
 * with a start argument of 0. It sets animEndTime to now plus the clip length, records phase 3 on
 * both the skill and the blackboard, and succeeds at once.
 */
using System;
using Cysharp.Threading.Tasks;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BT.ChannelingAttack
{
	[Category("Actions/ChannelingAttack")]
	public class AfterChannelAnimation : BTAction
	{
		public BBParameter<int> attackState;

		protected override void OnUpdate()
		{
			var clipLength = view.animator.Play(action.controller.animationNames[2], view.animator.variantIndex, 0,
				float.PositiveInfinity, null, true);
			model.animEndTime = C_Fight.time + clipLength;
			action.attackState = attackState.value = 3;
			EndAction(true);
		}
	}
}
