/*
 * Hunger-chain step that leaves feeding usable and waits for the feed click. It keeps the food
 * tooltip blocked until it finishes.
 */
using Spine;

namespace Tutorial {
  public class C_PressFeed : C_Tip<M_Tip> {
    SubscriptionToken feedSub;

    protected override TutorialKey Key => TutorialKey.PressFeed;
    protected override TutorialKey RootKey => TutorialKey.Hunger;
    protected override bool BlockFood => false;
    protected override bool BlockUnitMovement => true;

    protected override void Start() {
      base.Start();
      Activate();
    }

    protected override void OnActivation() {
      feedSub = session.triggers.Get(M_SessionTriggers._feedClicked).Subscribe(OnFeedClicked);
      tutorial.Set(M_Tutorial._blockFoodTooltip, true);
    }

    void OnFeedClicked(bool a) {
      Finish();
      // If feeding was possible, the flow moves to HungerProgressBar. Otherwise it moves to
      // Sacrifice1.
      if (session.food.canFeed)
        Next(TutorialKey.HungerProgressBar);
      else
        Next(TutorialKey.Sacrifice1);
    }

    protected override void Finish() {
      base.Finish();
      feedSub.Unsubscribe();     
      tutorial.Set(M_Tutorial._blockFoodTooltip, false);
    }
  }
}
