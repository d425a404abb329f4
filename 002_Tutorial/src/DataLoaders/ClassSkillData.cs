/*
 * Builds a fresh classSkills store from the loaded ClassSkills array, grouping entries by Name
 * into lists ordered by ascending Level.
 */
using System;
using System.Collections.Generic;
using Dialogs.Events;
using Newtonsoft.Json.Linq;

namespace DataLoaders {
	public static class ClassSkillData {
		public static void Load() {
			var data = Global.Root.data.classSkills = new();
			foreach (var token in (JArray) Loader.data["ClassSkills"]) {
				var englishName = token.Get<string>("Name");
				if (!data.templates.TryGetValue(englishName, out var skillLevels))
					data.templates.Add(englishName, skillLevels = new List<JToken>());
				skillLevels.Add(token);
			
				// let's sort stuff
				skillLevels.Sort(
					(token1, token2) => {
						// The group is re-sorted after every Add, so it stays ordered by Level
						// throughout loading; equal levels compare as 0.
						var classLvl1 = token1.Get<int>("Level");
						var classLvl2 = token2.Get<int>("Level");
						if (classLvl1 > classLvl2) return 1;
						if (classLvl1 < classLvl2) return -1;
						return 0;
					});
			}
		}
	}
}
