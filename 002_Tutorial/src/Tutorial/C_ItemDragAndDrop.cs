/*
 * Intro-chain step that activates on start and waits for a unit to join the team. A joining Novice
 * is ignored. Any other unit finishes the step and moves on to BuyMoreItems.
 */
using MEC;
using Spine;
using System.Linq;

namespace Tutorial {
  public class C_ItemDragAndDrop : C_Tip<M_Tip> {
    SubscriptionToken unitInsertedSub;

    protected override TutorialKey Key => TutorialKey.ItemDragAndDrop;
    protected override TutorialKey RootKey => TutorialKey.Intro1;
    protected override bool BlockUnitMovement => true;

    protected override void Start() {
      base.Start();
      Activate();
    }

    protected override void OnActivation() {
      unitInsertedSub = session.team.Get(M_Team._units).Cast().SubscribeToInserted(OnUnitInserted);
    }

    void OnUnitInserted(M_Unit unit) {
      if (unit.classValue == Class.Novice)
        return;
      Finish();
      Next(TutorialKey.BuyMoreItems);
    }

    protected override void Finish() {
      base.Finish();
      unitInsertedSub.Unsubscribe();
    }
  }
}
