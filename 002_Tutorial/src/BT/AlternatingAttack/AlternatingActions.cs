/*
 * Two behaviour-tree actions that move an alternating attack through its animation phases. Each
 * one plays the next clip named in the skill controller's animationNames and stores that clip's
 * end time on model.animEndTime. It then writes the new phase into both the skill and the
 * blackboard parameter, and succeeds on its first update.
 */
using System;
using Cysharp.Threading.Tasks;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BT.AlternatingAttack
{
	[Category("Actions/AlternatingAttack")]
	public class AfterAttackAnimation : BTAction
	{
		public BBParameter<int> attackState;
		private M_AlternatingAttack alternatingAttack;

		protected override string OnInit()
		{
			base.OnInit();
			// Cached once at init so each frame avoids the cast; it stays unset if action is null.
			if (action != null) alternatingAttack = (M_AlternatingAttack) action;
			return null;
		}

		protected override void OnUpdate()
		{
			// The returned clip length is doubled, so a 0.5 s clip puts animEndTime 1 s after
			// C_Fight.time.
			var clipLength = view.animator.Play(alternatingAttack.controller.animationNames[1], view.animator.variantIndex, 0,
				                 float.PositiveInfinity, null, true) *
			                 2f;
			model.animEndTime = C_Fight.time + clipLength;
			alternatingAttack.attackState = attackState.value = 2;
			EndAction(true);
		}
	}

	[Category("Actions/AlternatingAttack")]
	public class AfterAltAttackAnimation : BTAction
	{
		public BBParameter<int> attackState;
		private M_AlternatingAttack alternatingAttack;

		protected override string OnInit()
		{
			base.OnInit();
			if (action != null) alternatingAttack = (M_AlternatingAttack) action;
			return null;
		}

		protected override void OnUpdate()
		{
			// The third argument is how far C_Fight.time has run past the previous clip's end. For
			// example, time 3.1 and animEndTime 3.0 give 0.1.
			var clipLength = view.animator.Play(alternatingAttack.controller.animationNames[2], view.animator.variantIndex,
				C_Fight.time - model.animEndTime, float.PositiveInfinity, null, true);
			model.animEndTime = C_Fight.time + clipLength;
			alternatingAttack.attackState = attackState.value = 3;
			EndAction(true);
		}
	}
}
