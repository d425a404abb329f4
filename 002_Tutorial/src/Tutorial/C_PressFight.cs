/*
 * Step under MoveUnit that leaves the fight button and unit movement free and saves MoveUnit. It
 * waits for the stage to become BeforeFight, then finishes and moves on to Win.
 */
using Spine;

namespace Tutorial {
  public class C_PressFight : C_Tip<M_Tip> {
    static TutorialKey[] keysToSave = new [] {
      TutorialKey.MoveUnit,
    };

    SubscriptionToken stageSub;

    protected override TutorialKey[] KeysToSave => keysToSave;
    protected override TutorialKey Key => TutorialKey.PressFight;
    protected override TutorialKey RootKey => TutorialKey.MoveUnit;
    protected override bool BlockFight => false;
    protected override bool BlockUnitMovement => false;

    protected override void Start() {
      base.Start();
      Activate();
    }

    protected override void OnActivation() {
      stageSub = session.Get(M_Session._stage).Subscribe(OnFight);
    }

    void OnFight(SessionStage stage) {      
      // Other stage changes keep the subscription alive.
      if (stage != SessionStage.BeforeFight)
        return;
      stageSub.Unsubscribe();
      Finish();
      Next(TutorialKey.Win);
    }
  }
}
