/*
 * At recovery, a SciCast unit whose mana is at or below the skill's manaCost is flagged DeSpawning
 * with health 0. Any other unit goes back to idle. Either way the model ticks and the node
 * succeeds.
 */
using System;
using Cysharp.Threading.Tasks;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UniRx;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BT.SciCast
{
	[Category("Actions/SciCast")]
	public class AfterRecoveryAnimation : BTAction
	{
		public BBParameter<int> attackState;

		protected override void OnUpdate()
		{
			if (model.mana <= action.manaCost)
			{
				model.traits |= Traits.DeSpawning;
				model.health = 0f;
			}
			else view.animator.Play("idle");
			model.tick = true;
			EndAction(true);
		}
	}
}
