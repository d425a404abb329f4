/*
 * Non-generic combined status controller bound to M_CombinedStatus; only subclasses can construct
 * it.
 */
using UnityEngine;

using Newtonsoft.Json.Linq;

public class C_CombinedStatus : C_CombinedStatus<M_CombinedStatus> {
	protected C_CombinedStatus() { }
}
