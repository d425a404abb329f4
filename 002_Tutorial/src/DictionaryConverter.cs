using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Saves a dictionary whose keys cannot be JSON property names (models, Vector2Int ...) as a list
/// of {"Key": ..., "Value": ...} pairs. Keys and values go through the calling serializer, so
/// their $type and $id/$ref handling is that of the save: a model key that is saved elsewhere in
/// the session comes back as the same instance. Reading fills the existing dictionary, emptied
/// first, or a new one.
/// </summary>
public class DictionaryConverter<TKey, TValue> : JsonConverter<Dictionary<TKey, TValue>>
{
    public override void WriteJson(JsonWriter writer, Dictionary<TKey, TValue> value, JsonSerializer serializer)
    {
        writer.WriteStartArray();
        foreach (var pair in value)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("Key");
            serializer.Serialize(writer, pair.Key, typeof(TKey));
            writer.WritePropertyName("Value");
            serializer.Serialize(writer, pair.Value, typeof(TValue));
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    public override Dictionary<TKey, TValue> ReadJson(JsonReader reader, Type objectType, Dictionary<TKey, TValue> existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        var dictionary = existingValue ?? new Dictionary<TKey, TValue>();
        dictionary.Clear();

        // [ { "Key": k, "Value": v }, ... ]
        while (reader.Read() && reader.TokenType != JsonToken.EndArray)
        {
            TKey key = default;
            TValue value = default;
            while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
            {
                var name = (string)reader.Value;
                reader.Read();
                if (name == "Key")
                    key = serializer.Deserialize<TKey>(reader);
                else if (name == "Value")
                    value = serializer.Deserialize<TValue>(reader);
                else
                    reader.Skip();
            }
            dictionary[key] = value;
        }
        return dictionary;
    }
}
