/*
 * Tutorial step under the Intro1 root that activates as soon as it starts and blocks unit
 * movement. When it finishes it calls Loader.Restart instead of moving on to another step.
 */
using MEC;
using Spine;

namespace Tutorial {
  public class C_AllMoneySpent : C_Tip<M_Tip> {
    protected override TutorialKey Key => TutorialKey.AllMoneySpent;
    protected override TutorialKey RootKey => TutorialKey.Intro1;
    protected override bool BlockUnitMovement => true;

    protected override void Start() {
      base.Start();
      Activate();
    }

    protected override void Finish() {
      base.Finish();
      Loader.Restart();
    }
  }
}
