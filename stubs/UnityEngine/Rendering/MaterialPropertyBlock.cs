// Stand-in for Unity's UnityEngine.MaterialPropertyBlock: per-renderer property values, kept and copied.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void Clear() => values.Clear();

        T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;

        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            foreach (var kv in other.values)
                values[kv.Key] = kv.Value;
        }
    }
}
