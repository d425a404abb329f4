/*
 * Root tip that shows on entering the dungeon stage from a room with fightResult 1 whose type
 * includes Portal, provided at least one room in the session can be teleported to. Once shown, it
 * waits for the map to be displayed and finishes on that first showing.
 */
using Newtonsoft.Json;

namespace Tutorial {
    public class C_Portals : C_Tip<M_Tip> {
        private SubscriptionToken stageSub;
        private SubscriptionToken mapSub;

        protected override TutorialKey[] KeysToSave => keysToSave;
        private static TutorialKey[] keysToSave = { TutorialKey.Portals };

        protected override TutorialKey Key => TutorialKey.Portals;
        protected override bool IsRoot => true;

        protected override bool BlockUnitMovement => false;

        protected override void Start()
        {
            base.Start();
            stageSub = session.Get(M_Session._stage)[OnStage];
        }

        private void OnStage(SessionStage stage)
        {
            if (stage == SessionStage.Dungeon) {
                M_Room currentRoom = session.rooms.current;
                if (currentRoom != null && currentRoom.fightResult == 1 && currentRoom.type.Has(RoomType.Portal)) {
                    // One teleportable room is enough. The stage subscription is dropped before
                    // Activate, so later dungeon stages cannot activate the tip again.
                    foreach (var room in session.rooms.rooms.Values) {
                        if (room.controller.CanBeTeleportedTo()) {
                            stageSub.Unsubscribe();
                            Activate();
                            return;
                        }
                    }
                }
            }
        }

        protected override void OnActivation()
        {
            mapSub = session.triggers.Get(M_SessionTriggers._showMap)[OnMap];
        }

        private void OnMap(bool a)
        {
            mapSub.Unsubscribe();
            Finish();
        }
    }
}
