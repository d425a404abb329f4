/*
 * Behaviour-tree nodes that drive the default attack cycle through attackState, which is kept on
 * the skill and mirrored in a blackboard parameter. StartExecution sets it to 1,
 * AfterAttackAnimation sets it to 2, and FinalizeAction resets it to 0 when its branch stops. The
 * readiness, cooldown and mana checks also pass whenever attackState is non-zero, so an attack
 * already started is not stopped by them. FollowPath moves the unit or starts path searches, and
 * StopIfRunning halts it.
 */
using System;
using Cysharp.Threading.Tasks;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BT.DefaultAttack
{
	[Category("Actions/DefaultAttack")]
	public class ReadyToAct : BTCondition
	{
		protected override bool OnCheck()
		{
			// For example, with state 1 this passes even when ReadyToAct is false.
			return action.controller.ReadyToAct() || action.attackState != 0;
		}
	}

	[Category("Actions/DefaultAttack")]
	public class FollowPath : BTAction
	{
		protected override void OnUpdate()
		{
			// After a move, control falls through to the search check below. With no move and a
			// search already running, the update ends here.
			if (model.hasNewPath && !C_Fight.delayed)
			{
				model.fightController.Move();
				view.animator.Play("run");
				model.isRunning = true;
			}
			else if (action.searching) return;
			// Until nextSearchTime no new search starts; the node fails only if there is no valid
			// path to follow.
			if (C_Fight.time < action.nextSearchTime)
			{
				if (!model.hasValidPath) EndAction(false);
				return;
			}
			if (!action.controller.Search()) EndAction(false);
		}

		protected override void OnStop(bool interrupted) => OnStop();

		/// <summary>
		/// A next-search time of negative infinity lets the next FollowPath run search at once.
		/// </summary>
		protected override void OnStop()
		{
			if (action == null || action.disposed) return;
			action.searching = false;
			action.nextSearchTime = float.NegativeInfinity;
		}
	}

	[Category("Actions/DefaultAttack")]
	public class StopIfRunning : BTAction
	{
		protected override void OnUpdate()
		{
			if (model.isRunning)
			{
				model.fightController.Stop();
				view.animator.Play("idle");
				model.isRunning = false;
			}
			// The path is cleared even when the unit was not running, and the node ends with
			// failure every time.
			model.path = null;
			model.hasNewPath = false;
			EndAction(false);
		}
	}

	[Category("Actions/DefaultAttack")]
	public class IsNotOnCooldown : BTCondition
	{
		protected override bool OnCheck()
		{
			return action.controller.IsNotOnCooldown() || action.attackState != 0;
		}
	}

	[Category("Actions/DefaultAttack")]
	public class IsNotOnCooldownContinuous : BTAction
	{
		protected override void OnUpdate()
		{
			if (action.controller.IsNotOnCooldown() || action.attackState != 0) EndAction(true);
		}
	}

	[Category("Actions/DefaultAttack")]
	public class IsEnoughMana : BTCondition
	{
		protected override bool OnCheck()
		{
			return action.controller.IsEnoughMana() || action.attackState != 0;
		}
	}

	[Category("Actions/DefaultAttack")]
	public class StartExecution : BTAction
	{
		public BBParameter<int> attackState;
		/// <summary>
		/// A shared zero-length array is passed as the sequence when speed adjustment is off, so no
		/// array is allocated per attack.
		/// </summary>
		private static readonly string[] emptySequence = new string[0];

		protected override void OnUpdate()
		{
			// While the fight is delayed, the node stays running and retries on the next update.
			if (C_Fight.delayed) return;
			action.controller.StartExecution();
			var sequence = action.controller.adjustAnimationSpeed ? action.controller.animationNames : emptySequence;
			// The skill's cooldown goes in as maxTime. With adjustAnimationSpeed set, the whole
			// animationNames list is passed as the sequence.
			var clipLength = view.animator.Play(action.controller.animationNames[0],
				maxTime: action.cooldown, sequence: sequence);
			model.animEndTime = C_Fight.time + clipLength;
			action.attackState = attackState.value = 1;
			EndAction(true);
		}
	}

	[Category("Actions/DefaultAttack")]
	public class IsStillApplicable : BTCondition
	{
		protected override bool OnCheck() => action.controller.IsStillApplicable();
	}

	[Category("Actions/DefaultAttack")]
	public class AfterAttackAnimation : BTAction
	{
		public BBParameter<int> attackState;

		protected override void OnUpdate()
		{
			var clipLength = view.animator.Play(action.controller.animationNames[1], view.animator.variantIndex,
				C_Fight.time - model.animEndTime, float.PositiveInfinity, null, true);
			action.controller.EndAttackAnimation();
			model.animEndTime = C_Fight.time + clipLength;
			action.attackState = attackState.value = 2;
			EndAction(true);
		}
	}

	[Category("Actions/DefaultAttack")]
	public class AfterRecoveryAnimation : BTAction
	{
		public BBParameter<int> attackState;

		protected override void OnUpdate()
		{
			// This step leaves attackState unchanged; FinalizeAction resets it.
			action.controller.OnFinish();
			model.tick = true;
			view.animator.Play("idle");
			EndAction(true);
		}
	}

	[Category("Actions/DefaultAttack")]
	public class FinalizeAction : BTAction
	{
		public BBParameter<int> attackState;
		/// <summary>
		/// The empty update keeps this node running until the tree stops it; its work happens in
		/// OnStop.
		/// </summary>
		protected override void OnUpdate() { }

		protected override void OnStop()
		{
			if (action == null || action.disposed) return;
			action.attackState = attackState.value = 0;
		}

		/// <summary>
		/// Resets the phase to 0 on any stop; an interrupt also aborts the controller, and both
		/// are skipped once the skill is disposed.
		/// </summary>
		protected override void OnStop(bool interrupted)
		{
			if (action != null && !action.disposed) action.attackState = attackState.value = 0;
			if (interrupted && action != null && !action.disposed) action.controller.OnAbort();
		}
	}
}
