/*
 * Branch of BuyItemForClassSkill taken when the team has no Novice. On activation it blocks every
 * shop item and waits for a Novice unit to join. Any other unit is ignored.
 */
using Spine;
using System.Linq;

namespace Tutorial {
  public class C_BuyNoviceForClassSkill : C_Tip<M_Tip> {
    SubscriptionToken unitInsertedSub;

    protected override TutorialKey Key => TutorialKey.BuyNoviceForClassSkill;
    protected override TutorialKey RootKey => TutorialKey.BuyItemForClassSkill;
    protected override bool BlockUnitMovement => true;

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
    }

    void OnUnitInserted(M_Unit unit) {
      if (unit.classValue != Class.Novice)
        return;
      unitInsertedSub.Unsubscribe();
      Finish();
    }

    /// <summary>
    /// Every way of finishing leads to GiveItemForClassSkill.
    /// </summary>
    protected override void Finish() {
      base.Finish();
      Next(TutorialKey.GiveItemForClassSkill);
    }
  }
}
