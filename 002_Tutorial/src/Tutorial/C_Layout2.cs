/*
 * Follow-up to Layout1 that activates as soon as it starts. It ends on the first unit move or
 * after 120 seconds, whichever comes first, and in both cases hands over to Layout3.
 */
using MEC;
using System.Collections.Generic;

namespace Tutorial {
    public class C_Layout2 : C_Tip<M_Tip> {
        private SubscriptionToken moveSub;

        private CoroutineHandle timerHandle;

        protected override TutorialKey Key => TutorialKey.Layout2;
        protected override TutorialKey RootKey => TutorialKey.Layout1;

        protected override bool BlockUnitMovement => false;

        protected override void Start()
        {
            base.Start();
            Activate();
        }

        protected override void OnActivation()
        {
            moveSub = session.triggers.Get(M_SessionTriggers._movedUnit)[OnMove];
            timerHandle = Timing.RunCoroutine(_Timer());
        }

        private void OnMove(bool a)
        {
            Finish();
        }

        private IEnumerator<float> _Timer()
        {
            yield return Timing.WaitForSeconds(120f);

            // A move does not stop the timer, so this check keeps a timeout that fires after the
            // tip has gone inactive from doing anything.
            if (model.active) {
                Finish();
            }
        }

        protected override void Finish()
        {
            base.Finish();
            moveSub.Unsubscribe();
            Next(TutorialKey.Layout3);
        }
    }
}
