/*
 * Root step that waits for the hunger level to reach 2. If the session is in the dungeon it
 * activates at once. Otherwise it waits for a stage change into the dungeon while hunger is still
 * 2. Activation blocks the food tooltip and stops hunger listening, and finishing moves on to
 * PressFeed.
 */
using Spine;

namespace Tutorial {
  public class C_Hunger : C_Tip<M_Tip> {
    SubscriptionToken hungerSub;
    SubscriptionToken stageSub;

    protected override TutorialKey Key => TutorialKey.Hunger;
    protected override bool IsRoot => true;
    protected override bool BlockUnitMovement => true;

    protected override void Start() {
      base.Start();
      hungerSub = session.food.Get(M_Food._hungerLevel).Subscribe(OnHungerLevel);
    }

    void OnHungerLevel(int value) {
      if (value != 2)
        return;
      if (session.stage == SessionStage.Dungeon) {
        Activate();
      }
      else {
        stageSub = session.Get(M_Session._stage).Subscribe(OnStage);
      }
    }

    void OnStage(SessionStage stage) {
      if (stage != SessionStage.Dungeon)
        return;
      // Hunger may have changed while the session was outside the dungeon.
      if (session.food.hungerLevel != 2)
        return;

      stageSub.Unsubscribe();
      Activate();
    }

    protected override void OnActivation() {
      tutorial.Set(M_Tutorial._blockFoodTooltip, true);
      hungerSub.Unsubscribe();
    }

    protected override void Finish() {
      base.Finish();
      Next(TutorialKey.PressFeed);
    }
  }
}
