/*
 * Root of the intro chain that activates on start, blocks unit movement and hides the shop.
 * Finishing leads to Intro2.
 */
using Spine;

namespace Tutorial {
  public class C_Intro1 : C_Tip<M_Tip> {
    protected override TutorialKey Key => TutorialKey.Intro1;
    protected override bool IsRoot => true;
    protected override bool BlockUnitMovement => true;
    protected override bool HideShop => true;
    
    protected override void Start() {
      base.Start();
      Activate();
    }

    protected override void Finish() {
      base.Finish();
      Next(TutorialKey.Intro2);
    }
  }
}
