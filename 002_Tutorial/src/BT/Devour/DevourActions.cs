/*
 * Behaviour-tree actions for the devour skill. AfterGrabStartAnimation plays the second clip, runs
 * the M_DevourSkill's AfterGrabStart, commits the cast and sets phase 2. AfterGrabEndAnimation
 * plays the third clip and sets phase 3. OnChannel waits until animEndTime, then plays the fourth
 * clip and sets phase 4 once channelling is reported.
 */
using System;
using Cysharp.Threading.Tasks;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using Pathfinding;
using Random = UnityEngine.Random;

namespace BT.Devour
{
	[Category("Actions/Devour")]
	public class AfterGrabStartAnimation : BTAction<M_DevourSkill>
	{
		public BBParameter<int> attackState;

		protected override void OnUpdate()
		{
			var clipLength = view.animator.Play(action.controller.animationNames[1], view.animator.variantIndex,
				C_Fight.time - model.animEndTime, float.PositiveInfinity, null, true);
			action.AfterGrabStart();
			action.controller.CommitCast();
			model.animEndTime = C_Fight.time + clipLength;
			action.attackState = attackState.value = 2;
			EndAction(true);
		}
	}

	[Category("Actions/Devour")]
	public class AfterGrabEndAnimation : BTAction
	{
		public BBParameter<int> attackState;

		protected override void OnUpdate()
		{
			view.animator.Play(action.controller.animationNames[2], view.animator.variantIndex,
				C_Fight.time - model.animEndTime, float.PositiveInfinity, null, true);
			// animEndTime moves one unit of C_Fight.time past the previous clip's end instead of
			// using this clip's length. OnChannel's first check waits for that time.
			model.animEndTime++;
			action.attackState = attackState.value = 3;
			EndAction(true);
		}
	}

	[Category("Actions/Devour")]
	public class OnChannel : BTAction
	{
		public BBParameter<int> attackState;

		protected override void OnUpdate()
		{
			// The node keeps running without polling the controller until fight time reaches
			// animEndTime.
			if (C_Fight.time < model.animEndTime) return;
			if (action.controller.OnChanneling())
			{
				var clipLength = view.animator.Play(action.controller.animationNames[3], view.animator.variantIndex, 0,
					float.PositiveInfinity, null, true);
				model.animEndTime = C_Fight.time + clipLength;
				action.attackState = attackState.value = 4;
				EndAction(true);
			}
			else model.animEndTime++;
		}
	}
}
