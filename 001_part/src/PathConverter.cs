using System;
using Newtonsoft.Json;

/// <summary>
/// A* pathfinding objects (a unit's current path) are search state, not game state: they are saved
/// as null and load as null, and the unit searches again.
/// </summary>
public class PathConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => objectType.Namespace == "Pathfinding";

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteNull();

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        reader.Skip();
        return null;
    }
}
