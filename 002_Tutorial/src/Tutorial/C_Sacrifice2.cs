/*
 * Hunger-chain step that activates on start, leaves unit movement free and saves Hunger. No next
 * step is named.
 */
namespace Tutorial {
  public class C_Sacrifice2 : C_Tip<M_Tip> {
    static TutorialKey[] keysToSave = new [] {
      TutorialKey.Hunger
    };

    protected override TutorialKey[] KeysToSave => keysToSave;
    protected override TutorialKey Key => TutorialKey.Sacrifice2;
    protected override TutorialKey RootKey => TutorialKey.Hunger;
    protected override bool BlockUnitMovement => false;

    protected override void Start() {
      base.Start();
      Activate();
    }
  }
}
