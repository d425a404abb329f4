/*
 * Tutorial step under Intro1 that leaves the shop usable and waits for the player's first
 * purchase. An item reaching the stash leads to ItemDragAndDrop, and a non-novice unit joining
 * leads to BuyMoreItems. If gold changes and nothing useful can be afforded, it switches to
 * AllMoneySpent.
 */
using MEC;
using Spine;
using System.Linq;

namespace Tutorial {
  public class C_BuyItemInShop : C_Tip<M_Tip> {
    SubscriptionToken itemInsertedSub;
    SubscriptionToken unitInsertedSub;
    SubscriptionToken goldSub;

    protected override TutorialKey Key => TutorialKey.BuyItemInShop;
    protected override TutorialKey RootKey => TutorialKey.Intro1;
    protected override bool BlockShop => false;
    protected override bool BlockUnitMovement => true;

    protected override void Start() {
      base.Start();
      Activate();
    }

    protected override void OnActivation() {
      itemInsertedSub = session.items.Get(M_Items._items).Cast().SubscribeToInserted(OnItemInserted);
      unitInsertedSub = session.team.Get(M_Team._units).Cast().SubscribeToInserted(OnUnitInserted);
      goldSub = session.Get(M_Session._gold).Subscribe(OnGold);
    }

    void OnItemInserted(M_Item item) {
      Finish();
      Next(TutorialKey.ItemDragAndDrop);
    }

    void OnUnitInserted(M_Unit unit) {
      if (unit.classValue == Class.Novice)
        return;
      Finish();
      Next(TutorialKey.BuyMoreItems);
    }

    void OnGold(float gold) {
      // The check is deferred, so the tip may already have finished. That is why model.active is
      // tested again inside.
      MECUtils.Delay(() => {
        if (!model.active)
          return;
        var units = session.team.units;
        for (int u = 0; u < units.Count; u++) {
          if (units[u].item != null)
            return;
        }
        var itemShop = session.itemShop;
        // cost starts at rollCost and drops to the cheapest named item. canAfford records whether
        // any item was at or below the reroll price.
        var cost = itemShop.rollCost;
        var items = itemShop.items;
        var canAfford = false;
        for (int i = 0; i < items.Count; i++) {
          if (items[i].name != null && items[i].cost <= cost) {
            cost = items[i].cost;
            canAfford = true;
          }
        }
        // With rollCost 2 and items costing 3 and 1, gold 0 gives cost 1, so the check fails and
        // AllMoneySpent follows. With items costing 3 and 5 and gold 2, cost stays 2 and canAfford
        // is false, so the step also fails.
        if (gold < cost || (gold == cost && !canAfford)) {
          Finish();
          Next(TutorialKey.AllMoneySpent);
        }
      });     
    }

    protected override void Finish() {
      base.Finish();
      goldSub.Unsubscribe();
      itemInsertedSub.Unsubscribe();
      unitInsertedSub.Unsubscribe();
    }
  }
}
