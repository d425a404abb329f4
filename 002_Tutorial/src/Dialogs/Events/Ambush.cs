/*
 * A dialog event whose Apply makes the current room's controller reset its fight. It reads no
 * parameters beyond the ones the base stores.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Dialogs.Events {
    public class Ambush : C_Event {
        public Ambush()
        {
        }

        public Ambush(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters) : base(_session, num, _internalData, parameters)
        {
        }

        public override void Apply()
        {
            session.rooms.current.controller.ResetFight();
        }
    }
}
