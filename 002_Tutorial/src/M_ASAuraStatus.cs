/*
 * Declares an empty subclass that inherits all its state from M_ASBonusStatus.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class M_ASAuraStatus : M_ASBonusStatus
{
}
