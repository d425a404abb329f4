/*
 * Builds the unit data model from the loaded JSON: class metadata keyed by class enum, unit
 * templates indexed by class then level, and localization keys for male names, female names and
 * per-class surnames. Load needs Loader.data to hold "Units" and "Meta.Classes". It assigns a
 * fresh model to Global.Root.data.units, fills it, and then passes it to LoadNames.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DataLoaders
{
    public static class UnitData
    {
        public static void Load()
        {
            var data = Global.Root.data.units = new M_UnitData();

            var units = (JArray)Loader.data["Units"];
            var classes = (JObject)Loader.data["Meta"]["Classes"];
            foreach (var pair in classes)
            {
                data.classData.Add(EnumUtils.ToEnum<Class>(pair.Key), pair.Value);
            }

            Dictionary<int, JToken>? dict;
            foreach (JObject unit in units)
            {
                var className = SerializationUtils.Get(unit, "Class", (string?)null);
                // Each unit gets its class's metadata under "meta" before it is stored as a
                // template.
                unit["meta"] = classes[className];

                var cls = EnumUtils.ToEnum<Class>(className);
                data.templates.TryGetValue(cls, out dict);
                if (dict == null)
                {
                    dict = new Dictionary<int, JToken>();
                    data.templates.Add(cls, dict);
                }
                var level = SerializationUtils.Get(unit, "Level", 0);
                // Dictionary.Add throws on a repeated level, so each class and level pair must
                // appear once.
                dict.Add(level, unit);

                if (Const.PlayerClassValues.Contains(cls) && cls != Class.Novice)
                {
                    // The dictionary holds this same JObject, so the stored template is stripped
                    // as well. Player classes other than Novice keep only meta, Class and Level.
                    unit.RemoveAll();

                    unit["meta"] = classes[className];
                    unit[nameof(Class)] = className;
                    unit["Level"] = level;
                }
            }


            LoadNames(data);
        }

        static void LoadNames(M_UnitData data)
        {
            // Probing starts at 1 and stops at the first missing key. With Name.Male.1, .2 and .4
            // defined, only the first two are collected.
            int i = 1;
            string key;
            while (true)
            {
                key = $"Name.Male.{i}";
                
                if (!BaseServices.Language.HasKey(key))
                    break;
                
                data.maleNames.Add(key);
                i++;
            }
            
            i = 1;
            while (true)
            {
                key = $"Name.Female.{i}";
                
                if (!BaseServices.Language.HasKey(key))
                    break;
                
                data.femaleNames.Add(key);
                i++;
            }


            for (int j = 0; j < Const.UpgradedClassValues.Count; j++)
            {
                i = 1;
                while (true)
                {
                    var unitClass = Const.UpgradedClassValues[j];
                    key = $"Surname.{unitClass}.{i}";
                    
                    if (!BaseServices.Language.HasKey(key))
                        break;

                    // A class's surname list is created only when its first key exists, so classes
                    // without Surname.<class>.1 get no entry.
                    if (!data.surnames.TryGetValue(unitClass, out var classNames))
                    {
                        classNames = new List<string>();
                        data.surnames.Add(unitClass, classNames);
                    }
                    
                    classNames.Add(key);
                    i++;
                }
            }
        }
    }
}
