/*
 * Holds JSON object templates keyed by integer, with one object per key.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class M_MutationData
{
	public Dictionary<int, JObject> templates = new ();
}
