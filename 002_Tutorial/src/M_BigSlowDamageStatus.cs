/*
 * Empty subtype of M_CombinedStatus; its child statuses are held and disposed by the base.
 */
using Newtonsoft.Json;
using UnityEngine;

public class M_BigSlowDamageStatus : M_CombinedStatus
{
}
