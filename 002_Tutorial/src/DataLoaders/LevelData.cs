/*
 * Stores level templates by ID. Each non-blank Quest name is replaced with its Meta.Quests entry,
 * and the name is written back into that entry as Name.
 */
using Newtonsoft.Json.Linq;

namespace DataLoaders
{
	public static class LevelData
	{
		public static void Load()
		{
			M_LevelData data = Global.Root.data.levels = new M_LevelData();

			foreach (JToken template in (JArray) Loader.data["Levels"])
			{
				int id = template.Value<int>("ID");
				string quest = template.Get<string>("Quest");
				if (!string.IsNullOrWhiteSpace(quest))
				{
					template["Quest"] = Loader.data["Meta"]["Quests"][quest];
					((JObject) template["Quest"])["Name"] = quest;
				}

				data.templates.Add(id, template);
			}
		}
	}
}
