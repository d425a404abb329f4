/*
 * Hunger-chain step after HungerProgressBar that activates on start and saves Hunger. When
 * finished it moves on to FeedingEnd.
 */
namespace Tutorial {
  public class C_SacrificialPit : C_Tip<M_Tip> {
    static TutorialKey[] keysToSave = new [] {
      TutorialKey.Hunger
    };

    protected override TutorialKey[] KeysToSave => keysToSave;
    protected override TutorialKey Key => TutorialKey.SacrificialPit;
    protected override TutorialKey RootKey => TutorialKey.Hunger;
    protected override bool BlockUnitMovement => false;

    protected override void Start() {
      base.Start();
      Activate();
    }

    protected override void Finish() {
      base.Finish();
      Next(TutorialKey.FeedingEnd);
    }
  }
}
