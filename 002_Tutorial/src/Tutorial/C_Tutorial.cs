/*
 * Binds itself as the tutorial model's controller and keeps a stack of tips that were set aside
 * when another tip activated.
 */
using UniRx;

namespace Tutorial
{
	public class C_Tutorial
	{
		M_Tutorial model;

		public C_Tutorial(M_Tutorial _model)
		{
			model = _model;
			model.controller = this;

			// Tips are only made in the Prologue; each constructor registers itself with the
			// session.
			if (Global.Root.session.mode != GameMode.Prologue) return;

			new C_Intro1();
			new C_Intro2();
			new C_BuyItemInShop();
			new C_AllMoneySpent();
			new C_ItemDragAndDrop();
			new C_BuyMoreItems();
			new C_MoveUnit();
			new C_PressFight();
			new C_Win();
			new C_MutationScreen();
			new C_SimpleMutations();
			new C_UpgradableMutations();
			new C_Layout1();
			new C_Layout2();
			new C_Layout3();
			new C_BuyItemForClassSkill();
			new C_BuyNoviceForClassSkill();
			new C_GiveItemForClassSkill();
			new C_ClassSkillInfo1();
			new C_ClassSkillInfo2();
			new C_ClassSkillInfo3();
			new C_Hunger();
			new C_PressFeed();
			new C_HungerProgressBar();
			new C_SacrificialPit();
			new C_FeedingEnd();
			new C_Sacrifice1();
			new C_Sacrifice2();
			new C_Portals();
			new C_UnitTooBig();
			new C_NotEnoughSpace();
		}

		public void Push(M_Tip tip)
		{
			// A stacked tip stays inactive until Pop hands it back to be restored.
			tip.Set(M_Tip._active, false);
			model.stack.Push(tip);
		}

		public M_Tip Pop()
		{
			if (model.stack.Count > 0)
			{
				M_Tip tip = model.stack.Pop();
				// A tip finished while on the stack is dropped, and null is returned without
				// trying the entry below it.
				if (tip.finished) return null;
				return tip;
			}

			return null;
		}

		public bool TryCancel()
		{
			if (model.activeTip == null) return false;
			// The active tip's view decides whether a click closes it; with no active tip, nothing
			// is cancelled.
			return model.activeTip.view.CloseOnClick();
		}
	}
}
