/*
 * Tip view placed near the sacrificial pit of the current room. It hides an optional object when
 * the room's player cells or top-left corner differ from the session's standard layout. The object
 * is shown again at session end.
 */
using UnityEngine;

namespace Tutorial {
    public class V_SacrificialPitTip : V_Tip, ISessionEnd {
        [SerializeField]
        private GameObject objectToHide;

        protected override Vector2 Position {
            get {
                V_SacrificialPit sacrificialPit = Global.Root.session.rooms.current.view.GetComponentInChildren<V_SacrificialPit>();
                Transform posT = sacrificialPit.transform;
                // The offsets add up to 330 units right and 200 units down from the pit in
                // root-canvas space. The Vector3 sum loses its z when assigned to a Vector2.
                Vector2 pos = transform.GetRootCanvas().transform.InverseTransformPoint(posT.position) + Vector3.right * 320f + Vector3.down * 180f;
                pos += Vector2.right * 10f;
                pos += Vector2.down * 20f;
                return pos;
            }
        }

        protected override void OnShow()
        {
            if (objectToHide == null) {
                return;
            }

            M_RoomLayout roomLayout = Global.Root.session.rooms.current.roomLayout;
            M_RoomLayout standardRoomLayout = Global.Root.session.standardRoomLayout;

            if (!roomLayout.ArePlayerCellsEqual(standardRoomLayout, false) || roomLayout.topLeftCorner != standardRoomLayout.topLeftCorner) {
                objectToHide.SetActive(false);
            }
        }

        public void OnSessionEnd(M_Session _session)
        {
            if (objectToHide != null) {
                objectToHide.SetActive(true);
            }
        }
    }
}
