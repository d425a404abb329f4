/*
 * An event that is enabled only while the session holds at least its amount of food, read from the
 * parameters' "amount" key. For example, 5 food against an amount of 3 passes. Its Apply does
 * nothing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Dialogs.Events {
    public class CheckFood : C_Event {
        [JsonProperty]
        protected float amount;

        public CheckFood()
        {
        }

        public CheckFood(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters) : base(_session, num, _internalData, parameters)
        {
            amount = parameters.Value<float>("amount");
        }

        protected override bool IsEnabled()
        {
            return session.food.amount >= amount;
        }
    }
}
