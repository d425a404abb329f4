using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Saves a stack as a JSON array from its bottom to its top and pushes the items back in that
/// order, so the top stays on top (a plain array would come back reversed). Reading fills the
/// existing stack, emptied first, or a new one.
/// </summary>
public class StackConverter<T> : JsonConverter<Stack<T>>
{
    public override void WriteJson(JsonWriter writer, Stack<T> value, JsonSerializer serializer)
    {
        // ToArray lists the top first.
        var items = value.ToArray();
        writer.WriteStartArray();
        for (int i = items.Length - 1; i >= 0; i--)
            serializer.Serialize(writer, items[i], typeof(T));
        writer.WriteEndArray();
    }

    public override Stack<T> ReadJson(JsonReader reader, Type objectType, Stack<T> existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        var stack = existingValue ?? new Stack<T>();
        stack.Clear();
        while (reader.Read() && reader.TokenType != JsonToken.EndArray)
            stack.Push(serializer.Deserialize<T>(reader));
        return stack;
    }
}
