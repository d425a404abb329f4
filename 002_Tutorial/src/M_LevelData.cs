/*
 * Holds JSON template tokens keyed by an integer, one token per key.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class M_LevelData
{
	public Dictionary<int, JToken> templates = new Dictionary<int, JToken>();
}
