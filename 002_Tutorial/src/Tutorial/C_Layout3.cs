/*
 * Last tip of the Layout chain: it shows on start, leaves fights and unit movement unblocked, and
 * ends as soon as the session stage becomes BeforeFight, without chaining another tip.
 */
using MEC;

namespace Tutorial {
    public class C_Layout3 : C_Tip<M_Tip> {
        private SubscriptionToken stageSub;

        protected override TutorialKey Key => TutorialKey.Layout3;
        protected override TutorialKey RootKey => TutorialKey.Layout1;

        protected override bool BlockFight => false;
        protected override bool BlockUnitMovement => false;

        protected override void Start()
        {
            base.Start();
            Activate();
        }

        protected override void OnActivation()
        {
            // The subscription is made only on activation, so stage changes before the tip shows
            // are ignored.
            stageSub = session.Get(M_Session._stage)[OnFight];
        }

        private void OnFight(SessionStage stage)
        {
            if (stage == SessionStage.BeforeFight) {
                Finish();
            }
        }

        protected override void Finish()
        {
            base.Finish();
            stageSub.Unsubscribe();
        }
    }
}
