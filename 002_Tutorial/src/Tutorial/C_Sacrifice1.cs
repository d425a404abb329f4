/*
 * Hunger-chain step reached when feeding was not possible. It activates on start and leads to
 * Sacrifice2 when finished.
 */
using Spine;

namespace Tutorial {
  public class C_Sacrifice1 : C_Tip<M_Tip> {
    protected override TutorialKey Key => TutorialKey.Sacrifice1;
    protected override TutorialKey RootKey => TutorialKey.Hunger;
    protected override bool BlockUnitMovement => false;

    protected override void Start() {
      base.Start();
      Activate();
    }

    protected override void Finish() {
      base.Finish();
      Next(TutorialKey.Sacrifice2);
    }
  }
}
