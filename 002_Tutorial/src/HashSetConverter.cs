using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Saves a hash set as a JSON array of its items, each through the calling serializer. Reading
/// fills the existing set, emptied first, or a new one.
/// </summary>
public class HashSetConverter<T> : JsonConverter<HashSet<T>>
{
    public override void WriteJson(JsonWriter writer, HashSet<T> value, JsonSerializer serializer)
    {
        writer.WriteStartArray();
        foreach (var item in value)
            serializer.Serialize(writer, item, typeof(T));
        writer.WriteEndArray();
    }

    public override HashSet<T> ReadJson(JsonReader reader, Type objectType, HashSet<T> existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        var set = existingValue ?? new HashSet<T>();
        set.Clear();
        while (reader.Read() && reader.TokenType != JsonToken.EndArray)
            set.Add(serializer.Deserialize<T>(reader));
        return set;
    }
}
