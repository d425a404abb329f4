/*
 * Second intro step under Intro1 that activates on start, still blocks unit movement and hides the
 * shop. Finishing leads to BuyItemInShop.
 */
using Spine;

namespace Tutorial {
  public class C_Intro2 : C_Tip<M_Tip> {
    protected override TutorialKey Key => TutorialKey.Intro2;
    protected override TutorialKey RootKey => TutorialKey.Intro1;
    protected override bool BlockUnitMovement => true;
    protected override bool HideShop => true;

    protected override void Start() {
      base.Start();
      Activate();
    }

    protected override void Finish() {
      base.Finish();
      Next(TutorialKey.BuyItemInShop);
    }
  }
}
