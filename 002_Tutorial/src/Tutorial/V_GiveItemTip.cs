/*
 * Tip view that hides its listed objects while an item is dragged and shows them again on drop.
 * The drag and drop subscriptions last only from OnShow to OnHide. At session end the objects are
 * shown again, so none stay hidden into the next session.
 */
using UnityEngine;

namespace Tutorial {
    public class V_GiveItemTip : V_Tip, ISessionEnd {
        [SerializeField]
        private GameObject[] objectsToHide;

        private SubscriptionToken dragSub;
        private SubscriptionToken dropSub;

        protected override void OnShow()
        {
            dragSub = Global.Root.session.triggers.Get(M_SessionTriggers._itemIsDragged)[_ => Show(false)];
            dropSub = Global.Root.session.triggers.Get(M_SessionTriggers._itemWasDropped)[_ => Show(true)];
        }

        protected override void OnHide()
        {
            dragSub.Unsubscribe();
            dropSub.Unsubscribe();
        }

        private void Show(bool value)
        {
            foreach (var ob in objectsToHide) {
                ob.SetActive(value);
            }
        }

        public void OnSessionEnd(M_Session _session)
        {
            Show(true);
        }
    }
}
