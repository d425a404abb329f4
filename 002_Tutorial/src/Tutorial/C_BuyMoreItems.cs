/*
 * Tutorial step under Intro1 that activates on start and leaves unit movement free. It lists
 * Intro1 in KeysToSave and names no following step.
 */
namespace Tutorial {
  public class C_BuyMoreItems : C_Tip<M_Tip> {
    static TutorialKey[] keysToSave = new [] {
      TutorialKey.Intro1
    };

    protected override TutorialKey[] KeysToSave => keysToSave;
    protected override TutorialKey Key => TutorialKey.BuyMoreItems;
    protected override TutorialKey RootKey => TutorialKey.Intro1;
    protected override bool BlockUnitMovement => false;

    protected override void Start() {
      base.Start();
      Activate();
    }
  }
}
