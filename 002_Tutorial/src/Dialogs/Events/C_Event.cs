/*
 * Base of the dialog events, each built from a session, an index, shared internal data and JSON
 * parameters. Subclasses override Apply for the effect, Interpolate to publish text variables and
 * IsEnabled to gate the option. The fields are JSON-serialized, and the parameterless constructors
 * let deserialization create events without those arguments.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Dialogs.Events {
    public abstract class C_Event {
        [JsonProperty]
        protected M_Session session;
        [JsonProperty]
        protected int num;
        [JsonProperty]
        protected Dictionary<string, object> internalData;
        [JsonProperty]
        protected JObject aog;

        public virtual bool delayInterpolation => false;
        
        public C_Event()
        {
        }

        public C_Event(M_Session _session, int _num, Dictionary<string, object> _internalData, JObject _parameters)
        {
            session = _session;
            // The index is stored one-based: an index of 0 becomes 1, so subclasses write keys
            // such as loss_1.
            num = _num + 1;
            internalData = _internalData;
            aog = _parameters;
        }

        public virtual void Apply()
        {

        }

        public virtual void Interpolate(Dictionary<string, object> vars)
        {

        }

        public (bool, bool) GetEnabledState()
        {
            // The second value is always true here; only the first varies, through IsEnabled.
            return (IsEnabled(), true);
        }

        protected virtual bool IsEnabled()
        {
            return true;
        }
    }
}
