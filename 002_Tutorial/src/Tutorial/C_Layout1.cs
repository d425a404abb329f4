/*
 * Root tutorial tip that counts fights in M_Layout.fightCount and shows once six or more fights
 * have started without any unit being moved. Any unit move resets the count; if the tip is
 * showing, the move ends it and hands over to Layout3. If the tip stays up for 60 seconds, it ends
 * toward Layout2 instead. Activation sets progress to 1, so a loaded game with progress 1 shows
 * the tip again at start.
 */
using MEC;
using System.Collections.Generic;

namespace Tutorial {
    public class C_Layout1 : C_Tip<M_Layout> {
        private SubscriptionToken moveSub;
        private SubscriptionToken stageSub;

        private CoroutineHandle timerHandle;

        protected override TutorialKey[] KeysToSave => keysToSave;
        private static TutorialKey[] keysToSave = { TutorialKey.Layout1 };

        protected override TutorialKey Key => TutorialKey.Layout1;
        protected override bool IsRoot => true;
        protected override bool ActivateFromSave => false;

        protected override bool BlockUnitMovement => false;

        protected override void Start()
        {
            base.Start();

            moveSub = session.triggers.Get(M_SessionTriggers._movedUnit)[OnMove];
            stageSub = session.Get(M_Session._stage)[OnStage];
            if (model.progress == 1) {
                Activate();
            }
        }

        private void OnMove(bool a)
        {
            model.fightCount = 0;

            if (model.active) {
                moveSub.Unsubscribe();
                Finish();
            }
        }

        private void OnStage(SessionStage stage)
        {
            if (stage == SessionStage.BeforeFight) {
                model.fightCount++;
            } else if (stage == SessionStage.Dungeon && model.fightCount >= 6) {
                M_Room room = session.rooms?.current;
                if (room != null && room.fightResult == 0) {
                    stageSub.Unsubscribe();
                    Activate();
                }
            }
        }

        protected override void OnActivation()
        {
            timerHandle = Timing.RunCoroutine(_Timer());
            model.progress = 1;
        }

        private IEnumerator<float> _Timer()
        {
            yield return Timing.WaitForSeconds(60f);

            if (model.active) {
                // This calls base.Finish rather than the override, so Layout3 is not chained and
                // the coroutine does not kill itself.
                base.Finish();
                moveSub.Unsubscribe();
                Next(TutorialKey.Layout2);
            }
        }

        protected override void Finish()
        {
            base.Finish();

            moveSub.Unsubscribe();
            Timing.KillCoroutines(timerHandle);
            Next(TutorialKey.Layout3);
        }
    }
}
