/*
 * Root step that waits for a stage change into the dungeon. It needs a current room that has no
 * fight result yet and whose layout has at least one enemy. It then activates and finishes on the
 * first moved-unit trigger, leading to PressFight.
 */
using Spine;
using UnityEngine;

namespace Tutorial {
  public class C_MoveUnit : C_Tip<M_Tip> {
    SubscriptionToken stageSub;
    SubscriptionToken moveSub;

    protected override TutorialKey Key => TutorialKey.MoveUnit;
    protected override bool IsRoot => true;
    protected override bool BlockUnitMovement => false;

    protected override void Start() {
      base.Start();
      stageSub = session.Get(M_Session._stage).Subscribe(OnStageChanged);
    }

    void OnStageChanged(SessionStage stage) {
      if (stage != SessionStage.Dungeon)
        return;
      if (session.rooms?.current == null)
        return;
      // A nonzero fightResult means the room's fight is already settled, so no tip is shown.
      if (session.rooms.current.fightResult != 0)
        return;
      if (session.rooms.current.roomLayout.enemies.Count == 0)
        return;
      stageSub.Unsubscribe();
      Activate();
    }

    protected override void OnActivation() {
      moveSub = session.triggers.Get(M_SessionTriggers._movedUnit).Subscribe(OnMove);
    }

    void OnMove(bool a) {
      moveSub.Unsubscribe();
      Finish();
      Next(TutorialKey.PressFight);
    }
  }
}
