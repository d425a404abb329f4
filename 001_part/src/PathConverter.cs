using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pathfinding;
using UnityEngine;

/// <summary>
/// A* pathfinding paths (a unit's current path) are saved as the points a unit walks along,
/// [[x,y,z], ...], and load as a path through those points, so a restored unit walks on. A path
/// without points (not searched yet, failed) is saved as null and the unit searches again.
/// </summary>
public class PathConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => typeof(Path).IsAssignableFrom(objectType);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        var path = (Path)value;
        if (path.error || path.vectorPath == null || path.vectorPath.Count == 0)
        {
            writer.WriteNull();
            return;
        }
        writer.WriteStartArray();
        foreach (var point in path.vectorPath)
        {
            writer.WriteStartArray();
            writer.WriteValue(point.x);
            writer.WriteValue(point.y);
            writer.WriteValue(point.z);
            writer.WriteEndArray();
        }
        writer.WriteEndArray();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;
        var points = new List<Vector3>();
        foreach (var point in JArray.Load(reader))
            points.Add(new Vector3(point[0].Value<float>(), point[1].Value<float>(), point[2].Value<float>()));
        var path = ABPath.Construct(points[0], points[points.Count - 1]);
        path.vectorPath = points;
        return path;
    }
}
