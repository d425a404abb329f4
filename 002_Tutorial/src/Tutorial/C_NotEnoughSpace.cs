/*
 * Standalone root tip shown each time the not-enough-space trigger fires. It is not re-activated
 * from a save.
 */
using Spine;

namespace Tutorial {
  public class C_NotEnoughSpace : C_Tip<M_Tip> {
    SubscriptionToken sub;

    protected override TutorialKey Key => TutorialKey.NotEnoughSpace;
    protected override bool IsRoot => true;
    protected override bool AlwaysShow => true;
    protected override bool ActivateFromSave => false;
    protected override bool BlockUnitMovement => false;

    protected override void Start() {
      base.Start();
      sub = session.triggers.Get(M_SessionTriggers._notEnoughSpace).Subscribe(OnTrigger);
    }

    void OnTrigger(bool a) {
      // A repeat trigger while the tip is showing is ignored.
      if (!model.active)
        Activate();
    }
  }
}
