/*
 * Base controllers for tutorial tips. Each C_Tip<T> constructor finds or creates its M_Tip model
 * under Key, binds itself as that model's controller, and then resumes an active tip or starts a
 * root one. Activation shows the tip, sets the tutorial's block flags and pushes any other active
 * tip onto the tutorial stack. Deactivation clears every flag and restores the tip popped from the
 * stack. Finishing records progress in settings and saves, unless AlwaysShow is set.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace Tutorial
{
	public abstract class C_Tip
	{
		protected M_Session session;
		protected M_Settings settings;

		protected M_Tutorial tutorial;
		protected SubscriptionToken doorClickSub;

		// Override

		protected abstract TutorialKey Key { get; }

		protected abstract void Start();
		protected abstract void Activate();
		protected abstract void Deactivate();
		protected abstract void Finish();

		public abstract void Restore();
		
		protected virtual TutorialKey RootKey => Key;
		protected virtual bool IsRoot => false;

		protected virtual bool AlwaysShow => false;
		protected virtual bool ActivateFromSave => true;

		protected virtual bool BlockFight => true;
		protected virtual bool BlockShop => true;
		protected virtual bool BlockFood => true;
		protected virtual bool BlockMutations => true;

		protected virtual bool BlockUnitMovement => true;
		protected virtual bool HideShop => false;

		protected virtual bool BlockPortal => true;
		protected virtual bool BlockStashScroll => false;

		protected virtual TutorialKey[] KeysToSave => null;

		// Decide

		protected bool ShouldActivate => AlwaysShow || settings.tutorial ||
		                                 !settings.tutorialProgress.ContainsKey(Key) || !settings.tutorialProgress[Key] ||
		                                 !settings.tutorialProgress.ContainsKey(RootKey) || !settings.tutorialProgress[RootKey];

		public void Close()
		{
			Finish();
		}

		/// <summary>
		/// Another tip starts only if it has a bound controller that passes ShouldActivate. That
		/// test holds when AlwaysShow or settings.tutorial is set, or when Key or RootKey lacks a
		/// true entry in tutorialProgress.
		/// </summary>
		protected void Next(TutorialKey key)
		{
			if (tutorial.tips.TryGetValue(key, out var model) && model.controller is {ShouldActivate: true})
				model.controller.Start();
		}

		protected void Finish(TutorialKey key)
		{
			// Nothing happens if the tip is missing or has no controller, for example when it was
			// already finished at construction.
			if (tutorial.tips.TryGetValue(key, out var model))
				model.controller?.Finish();
		}

		protected virtual Dictionary<string, object> GetVariables() => null;

		public string GetText(string key)
		{
			var variables = GetVariables();
			var text = TextUtils.HandleText(BaseServices.Language.Get(key), out _, variables);

			// The dictionary returned by an override is released to DictionaryPool once the text
			// is built, so the override must not keep it.
			if (variables != null)
				DictionaryPool.Release(variables);

			return text;
		}
	}

	public abstract class C_Tip<T> : C_Tip where T : M_Tip, new()
	{
		protected T model;

		#region Init

		public C_Tip()
		{
			session = Global.Root.session;
			settings = Global.Root.settings;

			if (!session.tutorial.tips.TryGetValue(Key, out var tip))
			{
				tip = new T();
				session.tutorial.tips.Add(Key, tip);
			}

			// A finished tip leaves model and tutorial unset, and this controller is never bound
			// to it.
			if (tip.finished) return;

			model = (T) tip;
			tip.controller = this;
			tutorial = session.tutorial;

			// A saved active tip is deactivated first when ActivateFromSave is false; this clears
			// the flags and pops the stack.
			if (tip.active && !ActivateFromSave) Deactivate();
			if (tip.active) Activate();
			else if (IsRoot) Start();
		}

		#endregion

		#region Handling

		protected override void Start() { }

		protected sealed override void Activate()
		{
			// A tip that no longer qualifies is finished instead of shown.
			if (!ShouldActivate)
			{
				Finish();
				return;
			}

			// When Global.Width differs from Const.Width, activation waits: WaitForUnzoom yields
			// every frame and calls Activate again once they match.
			if (Global.Width != Const.Width)
			{
				WaitForUnzoom().Forget();
				return;
			}

			OnBeforeActivation();

			// Push marks the other tip inactive and stacks it, so this tip's Deactivate can
			// restore it.
			if (tutorial.activeTip != null && tutorial.activeTip != model)
			{
				tutorial.controller.Push(tutorial.activeTip);
			}

			model.Set(M_Tip._active, true);
			tutorial.Set(M_Tutorial._activeTip, model);
			Show();

			OnActivation();
		}

		async UniTask WaitForUnzoom()
		{
			while (Global.Width != Const.Width)
				await UniTask.Yield();
			Activate();
		}

		protected virtual void OnBeforeActivation() { }

		protected virtual void OnActivation() { }

		protected void Show()
		{
			// Unsubscribing first means repeated Show calls keep only one door-click subscription.
			doorClickSub.Unsubscribe();
			doorClickSub = session.triggers.Get(M_SessionTriggers._allowMove).Cast<ConfirmationObservable>()
				.Subscribe(OnDoorClick);

			if (BlockFight) tutorial.Set(M_Tutorial._blockFight, true);
			if (BlockShop) tutorial.Set(M_Tutorial._blockShop, true);
			if (HideShop) tutorial.Set(M_Tutorial._hideShop, true);
			if (BlockFood) tutorial.Set(M_Tutorial._blockFood, true);
			if (BlockMutations) tutorial.Set(M_Tutorial._blockMutations, true);
			if (BlockPortal) tutorial.Set(M_Tutorial._blockPortal, true);
			if (BlockStashScroll) tutorial.Set(M_Tutorial._blockStashScroll, true);

			if (BlockUnitMovement)
			{
				tutorial.Set(M_Tutorial._blockUnitMovement, true);
				session.rooms?.current?.unitLayout?.view?.ResetCells();
			}
		}

		#endregion

		#region Finish

		protected override void Finish()
		{
			// With AlwaysShow set, nothing is recorded or saved, so the tip can appear again.
			if (!AlwaysShow)
			{
				model.Set(M_Tip._finished, true);

				if (KeysToSave != null)
				{
					foreach (var key in KeysToSave)
						settings.tutorialProgress[key] = true;
				}

				// A root tip records its own Key only if its KeysToSave lists it.
				if (!IsRoot) settings.tutorialProgress[Key] = true;
				settings.controller.Save();
			}

			doorClickSub.Unsubscribe();

			// Flags and the stack are touched only if the tip is still active.
			if (!model.active) return;
			Deactivate();
		}

		protected sealed override void Deactivate()
		{
			model.Set(M_Tip._active, false);

			if (tutorial.activeTip == model)
				tutorial.Set(M_Tutorial._activeTip, null);

			// Every flag is cleared, whatever this tip's Show set.
			tutorial.Set(M_Tutorial._blockFight, false);
			tutorial.Set(M_Tutorial._blockShop, false);
			tutorial.Set(M_Tutorial._hideShop, false);
			tutorial.Set(M_Tutorial._blockFood, false);
			tutorial.Set(M_Tutorial._blockMutations, false);
			tutorial.Set(M_Tutorial._blockPortal, false);
			tutorial.Set(M_Tutorial._blockUnitMovement, false);
			tutorial.Set(M_Tutorial._blockStashScroll, false);

			M_Tip tip = tutorial.controller.Pop();
			// Restore marks the popped tip active again without calling Show, so its block flags
			// are not set again.
			if (tip != null) tip.controller.Restore();
		}

		#endregion

		#region Restore

		public sealed override void Restore()
		{
			if (!ShouldActivate)
			{
				Finish();
				return;
			}

			model.Set(M_Tip._active, true);
			tutorial.Set(M_Tutorial._activeTip, model);
		}

		#endregion

		#region Event handlers

		protected virtual void OnDoorClick(ref bool confirm)
		{
			// By default confirm is set to false, which declines the allowMove trigger while this
			// tip is subscribed.
			confirm = false;
		}

		#endregion
	}
}
