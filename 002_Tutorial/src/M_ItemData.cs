/*
 * Stores item JSON templates three ways: lists per class, lists per integer quality, and one per
 * string key.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class M_ItemData
{
	public Dictionary<Class, List<JToken>> templatesByClass = new ();
	public Dictionary<int, List<JToken>> templatesByQuality = new ();
	public Dictionary<string, JToken> templates = new ();
}
