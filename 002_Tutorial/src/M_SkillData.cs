/*
 * Maps integer keys to skill templates, each with a class name, subtype, passive flag and JSON
 * parameters.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class M_SkillData
{
	public Dictionary<int, M_SkillTemplate> skills = new();
}

public class M_SkillTemplate
{
	public string csClass;
	public string subType;
	public bool passive;
	public JObject parameters = new();
}
