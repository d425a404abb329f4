using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

/// <summary>
/// Saves only what can be loaded back: a computed, get-only property (M_Unit.dead, a target's
/// position) is skipped unless it is marked [JsonProperty].
/// </summary>
public class ShouldSerializeContractResolver : DefaultContractResolver
{
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var property = base.CreateProperty(member, memberSerialization);
        if (!property.Writable && !property.HasMemberAttribute)
            property.ShouldSerialize = _ => false;
        return property;
    }
}
