using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Saves a collection as a JSON array of its items, each through the calling serializer, in the
/// order Saved gives; reading adds them back in that order to the existing collection, emptied
/// first, or to a new one.
/// </summary>
public abstract class CollectionConverter<TCollection, T> : JsonConverter<TCollection>
    where TCollection : class, IEnumerable<T>, new()
{
    protected abstract void Clear(TCollection collection);
    protected abstract void Add(TCollection collection, T item);
    protected virtual IEnumerable<T> Saved(TCollection collection) => collection;

    public override void WriteJson(JsonWriter writer, TCollection value, JsonSerializer serializer)
    {
        writer.WriteStartArray();
        foreach (var item in Saved(value))
            serializer.Serialize(writer, item, typeof(T));
        writer.WriteEndArray();
    }

    public override TCollection ReadJson(JsonReader reader, Type objectType, TCollection existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        var collection = existingValue ?? new TCollection();
        Clear(collection);
        while (reader.Read() && reader.TokenType != JsonToken.EndArray)
            Add(collection, serializer.Deserialize<T>(reader));
        return collection;
    }
}
