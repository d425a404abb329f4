/*
 * Builds skill templates from the Skills rows in two passes: first against Meta.ActiveSkills, then
 * against Meta.PassiveSkills, with the second pass marked passive.
 */
using Newtonsoft.Json.Linq;

namespace DataLoaders
{
	public static class SkillData
	{
		public static void Load()
		{
			M_SkillData data = Global.Root.data.skills = new M_SkillData();

			JArray skills = (JArray) Loader.data["Skills"];
			JObject metaActives = (JObject) Loader.data["Meta"]["ActiveSkills"];
			Load(data, skills, metaActives, false); // ids should not collide;
			JObject metaPassives = (JObject) Loader.data["Meta"]["PassiveSkills"];
			Load(data, skills, metaPassives, true);
		}

		private static void Load(M_SkillData data, JArray skills, JObject meta, bool passive)
		{
			for ( int v = 0; v < skills.Count; v++ )
			{
				var template = (JObject) skills[ v ];

				int key = template.Get<int>("ID");

				string csClass = template.Get<string>("CSClass");
				// A row is taken in a pass only when its CSClass has a meta entry there. A CSClass
				// present in both meta objects adds its ID twice and makes Add throw.
				if ((meta[csClass]) == null)
				{
					continue;
				}

				string subType = template.Get<string>("SubType");

				M_SkillTemplate skillTemplate = new M_SkillTemplate
				{
					csClass = csClass,
					subType = subType,
					passive = passive,
				};
                skillTemplate.parameters = new JObject();
                
				data.skills.Add(key, skillTemplate);

				for (int i = 1; i <= 9; i++)
				{
					string pNameString = string.Format("Param{0}Name", i);
					string pValueString = string.Format("Param{0}Value", i);

					JToken pName = template[pNameString];
					JToken pValue = template[pValueString];

					if (pName.Type == JTokenType.String && pValue.Type != JTokenType.Null)
					{
						string name = template.Get<string>(pNameString);
                        // Names are lowercased and the raw value token is stored unconverted; for
                        // example, Damage with 5 gives damage: 5.
                        skillTemplate.parameters.Add(name.ToLowerInvariant(), pValue);
					}
				}
			}
		}
	}
}
