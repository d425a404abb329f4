/*
 * Holds JSON skill templates, a list of them under each string key.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class M_ClassSkillData
{
	public Dictionary<string, List<JToken>> templates = new ();
}
