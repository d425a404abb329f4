/*
 * Hunger-chain step that activates on start and blocks unit movement. When it finishes it moves on
 * to SacrificialPit.
 */
using Spine;

namespace Tutorial {
  public class C_HungerProgressBar : C_Tip<M_Tip> {
    protected override TutorialKey Key => TutorialKey.HungerProgressBar;
    protected override TutorialKey RootKey => TutorialKey.Hunger;
    protected override bool BlockUnitMovement => true;

    protected override void Start() {
      base.Start();
      Activate();
    }

    protected override void Finish() {
      base.Finish();
      Next(TutorialKey.SacrificialPit);
    }
  }
}
