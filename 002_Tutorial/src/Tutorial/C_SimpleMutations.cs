/*
 * Root tip that waits for the UI state to become Mutations, then activates and at once finishes
 * through the base Finish overload that takes the MutationScreen key. Its own Finish override
 * chains UpgradableMutations, and the tip blocks unit movement.
 */
using Newtonsoft.Json;

namespace Tutorial {
    public class C_SimpleMutations : C_Tip<M_Tip> {
        private SubscriptionToken uiStateSub;

        protected override TutorialKey Key => TutorialKey.SimpleMutations;
        protected override bool IsRoot => true;
        protected override bool ActivateFromSave => false;
        protected override bool BlockUnitMovement => true;

        protected override void Start()
        {
            base.Start();

            uiStateSub = Global.Root.Get(M_Root._uiState)[OnUIState];
            // The dispose hook unsubscribes if the model goes away before the Mutations screen is
            // ever opened.
            model.OnDispose += () => {
                uiStateSub.Unsubscribe();
            };
        }

        private void OnUIState(string state)
        {
            if (state == "Mutations") {
                uiStateSub.Unsubscribe();
                Activate();
            }
        }

        protected override void OnActivation()
        {
            Finish(TutorialKey.MutationScreen);
        }

        protected override void Finish()
        {
            base.Finish();
            Next(TutorialKey.UpgradableMutations);
        }
    }
}
