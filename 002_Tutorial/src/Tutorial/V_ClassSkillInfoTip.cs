/*
 * Tip view placed beside the unit group of the model's class. Its x is that group's position in
 * root-canvas space plus 328 units, and its y comes from the base position. Showing the tip
 * toggles the class panel when class numbers are hidden in the settings.
 */
using UnityEngine;

namespace Tutorial {
    public class V_ClassSkillInfoTip : V_Tip {
        [SerializeField]
        private V_UnitGroups groups;

        protected override Vector2 Position {
            get {
                Transform positionT = groups.GetGroup(((M_ClassSkillInfo)model).classValue).transform;

                Vector3 pos = positionT.GetRootCanvas().transform.InverseTransformPoint(positionT.position) + Vector3.right * 328f;

                return new Vector2(pos.x, base.Position.y);
            }
        }

        protected override void OnShow()
        {
            if (Global.Root.settings.hideClassNumbers) {
                UIInput.Instance.ToggleClassPanel();
            }
        }
    }
}
