
/*
 * Last step of the Hunger chain. It activates on start, leaves unit movement free and names no
 * next step.
 */
namespace Tutorial {
  public class C_FeedingEnd : C_Tip<M_Tip> {
    protected override TutorialKey Key => TutorialKey.FeedingEnd;
    protected override TutorialKey RootKey => TutorialKey.Hunger;
    protected override bool BlockUnitMovement => false;

    protected override void Start() {
      base.Start();
      Activate();
    }
  }
}
