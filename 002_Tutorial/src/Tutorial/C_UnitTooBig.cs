/*
 * Standalone root tip shown each time the unit-too-big trigger fires. It does not activate from a
 * save and does nothing while already showing.
 */
using Spine;

namespace Tutorial {
  public class C_UnitTooBig : C_Tip<M_Tip> {
    SubscriptionToken sub;

    protected override TutorialKey Key => TutorialKey.UnitTooBig;
    protected override bool IsRoot => true;
    protected override bool AlwaysShow => true;
    protected override bool ActivateFromSave => false;
    protected override bool BlockUnitMovement => false;

    protected override void Start() {
      base.Start();
      sub = session.triggers.Get(M_SessionTriggers._unitTooBig).Subscribe(OnTrigger);
    }

    void OnTrigger(bool a) {
      if (!model.active)
        Activate();
    }
  }
}
