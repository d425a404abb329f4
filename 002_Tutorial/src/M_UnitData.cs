/*
 * Holds unit JSON templates per class and integer key, male and female name lists, surnames per
 * class, and class data.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class M_UnitData
{
	public Dictionary<Class, Dictionary<int, JToken>> templates = new ();
	public List<string> maleNames = new ();
	public List<string> femaleNames = new ();
	public Dictionary<Class, List<string>> surnames = new ();
	public Dictionary<Class, JToken> classData = new ();
}
