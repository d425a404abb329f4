/*
 * Subtracts its amount of food on Apply. It inherits CheckFood's gate, so it is enabled only when
 * at least that much food is held.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Dialogs.Events {
    public class MinusFood : CheckFood {
        public MinusFood()
        {
        }

        public MinusFood(M_Session _session, int num, Dictionary<string, object> _internalData, JObject parameters) : base(_session, num, _internalData, parameters)
        {

        }

        public override void Apply()
        {
            session.food.controller.AddFood(-amount);
        }

        public override void Interpolate(Dictionary<string, object> vars)
        {
            // All four keys get the floored amount: an amount of 2.7 with num 1 sets loss, loss_1,
            // foodLoss and foodLoss_1 to 2.
            vars["loss"] = vars[$"loss_{num}"] = vars["foodLoss"] = vars[$"foodLoss_{num}"] = Mathf.Floor(amount);
        }
    }
}
