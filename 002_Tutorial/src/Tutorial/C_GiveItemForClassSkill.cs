/*
 * Step of the class-skill chain that asks the player to give the bought item, taken from the
 * model, to a unit. It blocks all shop items and marks other stash items as not givable. It
 * finishes when a unit joins holding an item of the same name, then restores the shop and moves on
 * to ClassSkillInfo1.
 */
using MEC;
using Spine;
using System.Collections.Generic;

namespace Tutorial {
  public class C_GiveItemForClassSkill : C_Tip<M_GiveItemForClassSkill> {
    SubscriptionToken unitInsertedSub;

    protected override TutorialKey Key => TutorialKey.GiveItemForClassSkill;
    protected override TutorialKey RootKey => TutorialKey.BuyItemForClassSkill;
    protected override bool BlockUnitMovement => true;
    protected override bool BlockStashScroll => true;

    protected override void Start() {
      base.Start();
      Activate();
    }

    protected override void OnActivation() {
      unitInsertedSub = session.team.Get(M_Team._units).Cast().SubscribeToInserted(OnUnitInserted);
      var items = session.itemShop.items;
      for (int i = 0; i < items.Count; i++) {
        items[i].Set(M_Item._blocked, true);
      }
      // The flagging is deferred with MECUtils.Delay. Only stash items whose name differs from the
      // model item get _cantBeGiven.
      MECUtils.Delay(() => {
        var supplyItems = session.items.items;
        for (int i = 0; i < supplyItems.Count; i++) {
          if (supplyItems[i].name != model.item.name) {
            supplyItems[i].Set(M_Item._cantBeGiven, true);
          }
        }
      });

    }

    /// <summary>
    /// Only a unit holding an item named like the model item ends the step.
    /// </summary>
    void OnUnitInserted(M_Unit unit) {
      if (unit.item == null)
        return;
      if (unit.item.name != model.item.name)
        return;
      unitInsertedSub.Unsubscribe();
      Finish();
    }

    protected override void Finish() {
      base.Finish();
      RestoreShopState();
      // The items service rechecks the team's units, because the delayed step set _cantBeGiven on
      // other items.
      Services.Items.CheckIfItemsCanBeGiven(session.team.units);
      Next(TutorialKey.ClassSkillInfo1);
      model.item = null;
    }

    void RestoreShopState() {
      var items = session.itemShop.items;
      for (int i = 0; i < items.Count; i++) {
        items[i].Set(M_Item._blocked, false);
      }
    }

    protected override Dictionary<string, object> GetVariables() {
      var vars = DictionaryPool<string, object>.Claim();
      vars["itemName"] = model.item.name;
      return vars;
    }
  }
}
