using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Saves a queue as a JSON array from its front to its back, and reads it back in that order, so
/// the next item to dequeue stays first. Reading fills the existing queue, emptied first, or a
/// new one.
/// </summary>
public class QueueConverter<T> : JsonConverter<Queue<T>>
{
    public override void WriteJson(JsonWriter writer, Queue<T> value, JsonSerializer serializer)
    {
        writer.WriteStartArray();
        foreach (var item in value)
            serializer.Serialize(writer, item, typeof(T));
        writer.WriteEndArray();
    }

    public override Queue<T> ReadJson(JsonReader reader, Type objectType, Queue<T> existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        var queue = existingValue ?? new Queue<T>();
        queue.Clear();
        while (reader.Read() && reader.TokenType != JsonToken.EndArray)
            queue.Enqueue(serializer.Deserialize<T>(reader));
        return queue;
    }
}
