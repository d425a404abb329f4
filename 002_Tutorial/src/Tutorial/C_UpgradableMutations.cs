/*
 * Follow-up in the SimpleMutations chain that shows as soon as it starts and blocks unit movement.
 * It saves both the SimpleMutations and MutationScreen keys.
 */
using Newtonsoft.Json;

namespace Tutorial {
    public class C_UpgradableMutations : C_Tip<M_Tip> {
        private SubscriptionToken uiStateSub;

        protected override TutorialKey[] KeysToSave => keysToSave;   
        private static TutorialKey[] keysToSave = { TutorialKey.SimpleMutations, TutorialKey.MutationScreen };

        protected override TutorialKey Key => TutorialKey.UpgradableMutations;
        protected override TutorialKey RootKey => TutorialKey.SimpleMutations;

        protected override bool ActivateFromSave => false;
        protected override bool BlockUnitMovement => true;

        protected override void Start()
        {
            base.Start();
            Activate();
        }
    }
}
