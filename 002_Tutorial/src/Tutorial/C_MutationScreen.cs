/*
 * Root tip that steps through three progress values. At 0 it waits for a simple mutation to be
 * inserted; at 1 the next door click shows the tip; at 2 the tip has shown. On insertion it swaps
 * the door-click handler for one on a confirmation observable, whose handler can refuse the click,
 * and starts listening to the UI state. Opening the Mutations screen then finishes the tip. A save
 * with progress 1 or more skips the wait and rebuilds these subscriptions at start.
 */
using Newtonsoft.Json;

namespace Tutorial {
    public class C_MutationScreen : C_Tip<M_Tip> {
        private SubscriptionToken mutationInsertionSub;
        private SubscriptionToken uiStateSub;

        protected override TutorialKey[] KeysToSave => keysToSave;
        private static TutorialKey[] keysToSave = { TutorialKey.MutationScreen };

        protected override TutorialKey Key => TutorialKey.MutationScreen;
        protected override bool IsRoot => true;
        protected override bool ActivateFromSave => false;

        protected override bool BlockMutations => false;
        protected override bool BlockUnitMovement => false;

        protected override void Start()
        {
            base.Start();

            if (model.progress == 0) {

                MECUtils.Delay(() => {
                    mutationInsertionSub = session.team.mutations.Get(M_Mutations._simpleMutations).Cast<ListObservable<M_Mutation>>().SubscribeToInserted(OnMutationInserted);
                });
            } else if (model.progress >= 1) {
                OnMutationInserted(null);
            }
        }

        private void OnMutationInserted(M_Mutation mutation)
        {
            // Inserting an M_GetItemBackMutation does not count. The null passed at start from a
            // save does count.
            if (mutation is M_GetItemBackMutation) {
                return;
            }

            mutationInsertionSub.Unsubscribe();

            uiStateSub = Global.Root.Get(M_Root._uiState)[OnUIState];
            model.OnDispose += () => {
                uiStateSub.Unsubscribe();
            };

            doorClickSub.Unsubscribe();
            // This replaces the inherited door-click subscription with one on _allowMove cast to
            // ConfirmationObservable, so the handler receives confirm by reference.
            doorClickSub = session.triggers.Get(M_SessionTriggers._allowMove).Cast<ConfirmationObservable>()[OnDoorClick];

            model.progress = 1;
        }

        protected override void OnDoorClick(ref bool confirm)
        {
            // The click is refused only when the tip is to show.
            if (ShouldActivate) base.OnDoorClick(ref confirm);

            // Progress 2 keeps later door clicks from activating the tip again.
            if (model.progress == 2) {
                return;
            }

            Activate();
            model.progress = 2;
        }

        private void OnUIState(string state)
        {
            if (state == "Mutations") {
                Finish();
            }
        }

        protected override void Finish()
        {
            base.Finish();

            mutationInsertionSub.Unsubscribe();
            uiStateSub.Unsubscribe();
        }
    }
}
