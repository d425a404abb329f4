/*
 * Give-item tip that first runs the base drag handling, then waits one Update, scrolls the item
 * list to the model's item and lays a hidden marker over that item's view before showing it.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial {
    public class V_GiveItemForClassSkillTip : V_GiveItemTip {
        [SerializeField]
        private RectTransform objectToAttach;

        private M_Item item;

        protected override void OnShow()
        {
            base.OnShow();

            item = ((M_GiveItemForClassSkill)model).item;

            objectToAttach.gameObject.SetActive(false);

            Attach().Forget();
        }

        private async UniTaskVoid Attach()
        {
            await UniTask.Yield(PlayerLoopTiming.Update);
            Global.Root.session.items.view.ScrollTo(item.view);

            // The forced rebuild puts the item's view at its scrolled position. Parenting with
            // worldPositionStays false places the marker at the item; reparenting with true then
            // keeps it there under the tip.
            LayoutRebuilder.ForceRebuildLayoutImmediate(Global.Root.session.items.view.transform.parent.parent.parent.GetComponent<RectTransform>());
            objectToAttach.SetParent(item.view.transform, false);

            objectToAttach.SetParent(transform, true);

            objectToAttach.gameObject.SetActive(true);
        }
    }
}
