/*
 * Turns SimpleMutations rows into parameter objects keyed by ID. Rows whose Name has no entry in
 * Meta.Mutations are skipped. The rest get name, class, subType, icon and id fields, plus up to
 * nine named parameters.
 */
using Newtonsoft.Json.Linq;

namespace DataLoaders
{
  public static class MutationsData
  {
    public static void Load()
    {
      M_MutationData data = Global.Root.data.mutations = new M_MutationData();
      JArray         mutations = (JArray) Loader.data["SimpleMutations"];
      JObject        metaMutations = (JObject) Loader.data["Meta"]["Mutations"];

      for ( int v = 0; v < mutations.Count; v++ )
      {
        var mutation = (JObject) mutations[v];

        int id = mutation.Value<int>("ID");

        string name = mutation.Value<string>("Name");

        JToken meta = metaMutations[name];

        if (meta != null)
        {
          JObject parameters = new JObject();
          parameters["name"] = mutation.Value<string>("Name");
          parameters["class"] = mutation.Value<string>("Class");
          string subType;
          parameters["subType"] = subType = mutation.Get<string>("SubType");
          if (!parameters.ContainsKey("icon"))
          {
            // With a SubType, the icon comes from that sub-entry of the meta data; otherwise it is
            // the entry's Icon, falling back to Default.Icon.
            parameters["icon"] = subType != null ? metaMutations[name][subType].Value<string>("Icon") : metaMutations[name].Get<string>("Icon") ?? metaMutations[name].Get<string>("Default.Icon");
          }

          data.templates.Add(id, parameters);
          // The object was already added to templates, so setting id after the Add still reaches
          // the stored template.
          parameters["id"] = id;

          for (int i = 1; i <= 9; i++)
          {
            string pNameString = string.Format("Param{0}Name", i);
            string pValueString = string.Format("Param{0}Value", i);

            if ((mutation[pNameString].Type == JTokenType.String)
                && (mutation[pValueString].Type != JTokenType.Null))
            {
              // Parameter names are lowercased. A value of "true" or "false" in any case becomes a
              // bool, other text stays a string, and other values become floats; for example,
              // Param2Name "Duration" with value 3 gives duration: 3.0. A name that already
              // exists, such as "name", makes Add throw.
              string parameter = mutation.Value<string>(pNameString).ToLowerInvariant();
              if (mutation[pValueString].Type == JTokenType.String)
              {
                if (mutation[pValueString].Value<string>().ToLowerInvariant() == "true")
                {
                  parameters.Add(parameter, true);
                }
                else if (mutation[pValueString].Value<string>().ToLowerInvariant() == "false")
                {
                  parameters.Add(parameter, false);
                }
                else
                {
                  parameters.Add(parameter, mutation[pValueString].Value<string>());
                }
              }
              else
              {
                parameters.Add(parameter, mutation[pValueString].Value<float>());
              }
            }
          }
        }
      }
    }
  }
}
