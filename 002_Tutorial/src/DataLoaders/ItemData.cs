/*
 * Indexes every item template three ways: by the unit class named in its meta entry, by Quality,
 * and by Name. Before indexing, each template gets its Meta.Items entry, looked up by name, under
 * a "meta" key.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace DataLoaders
{
  public static class ItemData
  {
    public static void Load()
    {
      M_ItemData data = Global.Root.data.items = new M_ItemData();

      JArray templates     = (JArray) Loader.data["Items"];
      JObject metaItemData = (JObject) Loader.data["Meta"]["Items"];
      for (int v = 0; v < templates.Count; v++)
      {
        var    template = (JObject) templates[v];
        string name     = template.Get<string>("Name");
        template["meta"] = metaItemData[name];
        Class cls = EnumUtils.ToEnum<Class>(
          template[ "meta" ].Get<string>( "UnitClass" )
        );
        List<JToken> classTemplates;
        data.templatesByClass.TryGetValue(cls, out classTemplates);
        if (classTemplates == null)
        {
          classTemplates = new List<JToken>();
          data.templatesByClass.Add(cls, classTemplates);
        }
        classTemplates.Add(template);

        // add templates to quality templates
        int quality = template.Value<int>("Quality");
        data.templatesByQuality.TryGetValue(quality, out var qualityTemplates);
        if (qualityTemplates == null)
        {
          qualityTemplates = new List<JToken>();
          data.templatesByQuality.Add(quality, qualityTemplates);
        }
        qualityTemplates.Add(template);

        // Names must be unique. A repeated name throws here, after the template was already added
        // to the class and quality lists.
        data.templates.Add(name, template);
      }
    }
  }
}
