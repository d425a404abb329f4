/*
 * Adds its amount of food on Apply. It keeps the base IsEnabled, so it is always enabled.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Dialogs.Events {
    public class PlusFood : C_Event {
        [JsonProperty]
        private float amount;

        public PlusFood()
        {
        }

        public PlusFood(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters) : base(_session, num, _internalData, parameters)
        {
            amount = parameters.Value<float>("amount");
        }

        public override void Apply()
        {
            session.food.controller.AddFood(amount);
        }

        public override void Interpolate(Dictionary<string, object> vars)
        {
            // Unlike MinusFood, the amount is not floored, so 1.5 stays 1.5. The _num keys keep
            // separate events apart, while the plain keys hold whichever event interpolated last.
            vars["gain"] = vars[$"gain_{num}"] = vars["foodGain"] = vars[$"foodGain_{num}"] = amount;
        }
    }
}
