/*
 * Step under MoveUnit that records the team size on start. It listens to the current room's fight
 * result and activates only on a result of 1.
 */
using Spine;
using System.Collections.Generic;

namespace Tutorial {
  public class C_Win : C_Tip<M_Win> {
    SubscriptionToken resultSub;

    protected override TutorialKey Key => TutorialKey.Win;
    protected override TutorialKey RootKey => TutorialKey.MoveUnit;
    protected override bool BlockUnitMovement => false;

    protected override void Start() {
      base.Start();
      resultSub = session.rooms.current.Get(M_Room._fightResult).Subscribe(OnResult);
      model.unitCount = session.team.unitCount;
    }

    void OnResult(int result) {
      // The first result change ends the listening, even when the result is not 1.
      resultSub.Unsubscribe();
      if (result != 1)
        return;
      Activate();
    }

    protected override Dictionary<string, object> GetVariables() {
      var vars = DictionaryPool<string, object>.Claim();
      // losses is true when the team is smaller than at start. For example, 4 units at start and 3
      // now gives true.
      vars["losses"] = session.team.unitCount < model.unitCount;
      return vars;
    }
  }
}
