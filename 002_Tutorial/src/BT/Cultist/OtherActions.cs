/*
 * Behaviour-tree nodes for the cultist skill. InProgress passes only while the fight is not
 * delayed and the controller reports InProgress. SetTarget and ReadyToAct prepare the attack.
 * AfterRecoveryAnimation calls Channel, plays the third clip and sets phase 3. OnChannel then
 * polls until channelling is reported, plays the fourth clip and sets phase 4.
 */
using System;
using Cysharp.Threading.Tasks;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using Newtonsoft.Json;
using ParadoxNotion.Design;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BT.Cultist
{
	[Category("Actions/Cultist")]
	public class InProgress : BTCondition
	{
		/// <summary>
		/// The explicit cast requires the controller to implement IC_ClassSkill.
		/// </summary>
		protected override bool OnCheck() => !C_Fight.delayed && ((IC_ClassSkill) action.controller).InProgress();
	}

	public abstract class BTCultistAction : BTAction
	{
		protected BTCultistAction() { }
	}

	[Category("Actions/Cultist")]
	public class SetTarget : BTCultistAction
	{
		protected override void OnUpdate()
		{
			action.controller.SetTarget();
			EndAction(true);
		}
	}

	[Category("Actions/Cultist")]
	public class ReadyToAct : BTCultistAction
	{
		protected override void OnUpdate()
		{
			// With no EndAction on false, the node stays running and succeeds on the first update
			// where ReadyToAct returns true.
			if (action.controller.ReadyToAct()) EndAction(true);
		}
	}

	[Category("Actions/Cultist")]
	public class AfterRecoveryAnimation : BTCultistAction
	{
		public BBParameter<int> attackState;

		protected override void OnUpdate()
		{
			((IC_ClassSkill) action.controller).Channel();
			var clipLength = view.animator.Play(action.controller.animationNames[2], view.animator.variantIndex,
				C_Fight.time - model.animEndTime, float.PositiveInfinity, null, true);
			model.animEndTime = C_Fight.time + clipLength;
			action.attackState = attackState.value = 3;
			EndAction(true);
		}
	}

	[Category("Actions/Cultist")]
	public class OnChannel : BTCultistAction
	{
		public BBParameter<int> attackState;

		protected override void OnUpdate()
		{
			if (!action.controller.OnChanneling()) return;
			var clipLength = view.animator.Play(action.controller.animationNames[3], view.animator.variantIndex, 0,
				float.PositiveInfinity, null, true);
			model.animEndTime = C_Fight.time + clipLength;
			action.attackState = attackState.value = 4;
			EndAction(true);
		}
	}
}
