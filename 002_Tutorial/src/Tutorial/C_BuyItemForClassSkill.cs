/*
 * Root tutorial step that points the player to a shop item which would add one more variant to its
 * class skill group. It rechecks the shop whenever the stage changes, a reroll fires or a
 * non-novice unit joins. Once it finds an item, it blocks every other shop item and the shop
 * human, then waits for an item to reach the stash or a unit to join. It hands the item and its
 * class to the GiveItemForClassSkill and ClassSkillInfo tips, then branches on whether a Novice is
 * already on the team.
 */
using MEC;
using Spine;
using System.Collections.Generic;

namespace Tutorial {
  public class C_BuyItemForClassSkill : C_Tip<M_BuyItemForClassSkill> {
    SubscriptionToken stageSub;
    SubscriptionToken rerollSub;
    SubscriptionToken itemInsertedSub;
    SubscriptionToken unitInsertedSub;

    protected override TutorialKey Key => TutorialKey.BuyItemForClassSkill;
    protected override bool IsRoot => true;
    protected override bool BlockUnitMovement => true;

    protected override void Start() {
      base.Start();
      stageSub = session.Get(M_Session._stage).Subscribe(OnStage);
      unitInsertedSub = session.team.Get(M_Team._units).Cast().SubscribeToInserted(OnUnitInserted);
      rerollSub = session.triggers.Get(M_SessionTriggers._reroll).Subscribe(OnReroll);
    }

    void OnStage(SessionStage stage) {
      if (ShouldWorkInCurrentRoom())
        CheckShop();
    }

    void OnReroll(bool a) {
      if (ShouldWorkInCurrentRoom())
        CheckShop();
    }

    /// <summary>
    /// The shop is only checked in the dungeon, in a current room typed ItemShop, while the shop is
    /// open. The start room is skipped only on level 1.
    /// </summary>
    bool ShouldWorkInCurrentRoom() {
      var room = session.rooms?.current;
      return session.stage == SessionStage.Dungeon &&
        room != null &&
        room.type.Has(RoomType.ItemShop) &&
        session.itemShop.open &&
        (!room.type.Has(RoomType.Start) || session.levels.currentLevel != 1);
    }

    /// <summary>
    /// Picks the first shop item that is named, not yet bought and affordable, and whose class
    /// group would gain one variant from it. If no item passes, nothing is activated.
    /// </summary>
    void CheckShop() {
      var items = session.itemShop.items;
      var gold = session.gold;
      var hasNovice = HasNovice();
      var itemToOfferIndex = -1;
      for (int i = 0; i < items.Count; i++) {
        var item = items[i];
        if (item.name == null)
          continue;
        if (item.bought)
          continue;
        if (hasNovice && gold < item.cost)
          continue;
        // Without a Novice the player must also pay for a shop human. For example, with cost 3,
        // humanCost 2 and gold 4, the item is skipped.
        if (!hasNovice && gold < item.cost + session.itemShop.humanCost)
          continue;
        // csGroup stays null when no class group matches the item's class, and the check below
        // skips the item then.
        M_CSGroup csGroup=null;
        var csGroups= session.team.classSkills;
        for (int cg = 0; cg < csGroups.Count; cg++) {
          if (csGroups[cg].classValue == item.classValue) {
            csGroup = (M_CSGroup)csGroups[cg];
            break;
          }
        }
        // Items without a class group, and groups with no variants yet, are skipped.
        if (csGroup == null || csGroup.variants == 0)
          continue;
        if (csGroup.itemNames.Contains(item.name))
          continue;
        // The loop accepts the item when the variant count plus one reaches some humansRequired
        // threshold. With humansRequired [2,4] and variants 1, h=0 gives 1>=0 and 2>=2, so the
        // item is offered. With [3,5] and variants 1, neither h passes.
        var oneMore = false;
        for (int h = 0; h < csGroup.humansRequired.Count; h++) {
          if (csGroup.variants >= (h == 0 ? 0 : csGroup.humansRequired[h - 1]) && csGroup.variants + 1 >= csGroup.humansRequired[h]) {
            oneMore = true;
            break;
          }
        }
        if (!oneMore)
          continue;
        itemToOfferIndex = i;
        break;
      }
      if (itemToOfferIndex == -1)
        return;
      model.item = items[itemToOfferIndex];
      Activate();
    }

    /// <summary>
    /// progress 1 tells OnUnitInserted that the offer has been made. Every shop item except the
    /// chosen one is blocked, and buying a shop human is blocked too.
    /// </summary>
    protected override void OnActivation() {
      var items = session.itemShop.items;
      for (int i = 0; i < items.Count; i++) {
        items[i].Set(M_Item._blocked, items[i] != model.item);
      }
      tutorial.Set(M_Tutorial._blockShopHuman, true);
      itemInsertedSub = session.items.Get(M_Items._items).Cast().SubscribeToInserted(OnItemInserted);
      model.progress = 1;
    }

    /// <summary>
    /// Finish runs before Next, so the subscriptions and the shop-human block are cleared first.
    /// The three info tips all receive the bought item's class.
    /// </summary>
    void OnItemInserted(M_Item item) {
      Finish();
      ((M_GiveItemForClassSkill)tutorial.tips[TutorialKey.GiveItemForClassSkill]).item = item;
      ((M_ClassSkillInfo)tutorial.tips[TutorialKey.ClassSkillInfo1]).classValue = item.classValue;
      ((M_ClassSkillInfo)tutorial.tips[TutorialKey.ClassSkillInfo2]).classValue = item.classValue;
      ((M_ClassSkillInfo)tutorial.tips[TutorialKey.ClassSkillInfo3]).classValue = item.classValue;
      if (HasNovice())
        Next(TutorialKey.GiveItemForClassSkill);
      else
        Next(TutorialKey.BuyNoviceForClassSkill);
    }

    void OnUnitInserted(M_Unit unit) {
      // Novice units never count here, because buying one is part of the flow.
      if (unit.classValue == Class.Novice)
        return;
      // Before the offer, a new unit may change the class groups, so the shop is re-evaluated.
      if (model.progress == 0) {
        OnStage(session.stage);
        return;
      }
      // If a non-novice unit joins after the offer, the give step is skipped and the flow goes
      // straight to ClassSkillInfo1. The shop blocks are also lifted here.
      Finish();
      ((M_ClassSkillInfo)tutorial.tips[TutorialKey.ClassSkillInfo1]).classValue = model.item.classValue;
      ((M_ClassSkillInfo)tutorial.tips[TutorialKey.ClassSkillInfo2]).classValue = model.item.classValue;
      ((M_ClassSkillInfo)tutorial.tips[TutorialKey.ClassSkillInfo3]).classValue = model.item.classValue;
      Next(TutorialKey.ClassSkillInfo1);
      RestoreShopState();
      model.item = null;
    }

    protected override void Finish() {
      base.Finish();
      itemInsertedSub.Unsubscribe();
      unitInsertedSub.Unsubscribe();
      rerollSub.Unsubscribe();
      stageSub.Unsubscribe();
      tutorial.Set(M_Tutorial._blockShopHuman, false);
    }

    bool HasNovice() {
      var units = session.team.units;
      for (int i = 0; i < units.Count; i++) {
        if (units[i].classValue == Class.Novice)
          return true;
      }
      return false;
    }

    void RestoreShopState() {
      var items = session.itemShop.items;
      for (int i = 0; i < items.Count; i++) {
        items[i].Set(M_Item._blocked, false);
      }
    }

    /// <summary>
    /// The pooled dictionary feeds the tip text. model.item must be set, which CheckShop ensures
    /// before Activate.
    /// </summary>
    protected override Dictionary<string, object> GetVariables() {
      var vars = DictionaryPool<string, object>.Claim();
      vars["itemName"] = model.item.name;
      return vars;
    }
  }
}
