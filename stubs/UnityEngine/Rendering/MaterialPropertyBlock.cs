// Stand-in for Unity's UnityEngine.MaterialPropertyBlock: per-renderer property values, kept and copied.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public bool isEmpty => values.Count == 0;

        public void Clear() => values.Clear();

        T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;

        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Get<float>(nameID);
        public void SetInt(string name, int value) => values[Shader.PropertyToID(name)] = (float)value;
        public int GetInt(string name) => (int)Get<float>(Shader.PropertyToID(name));
        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public Color GetColor(string name) => Get<Color>(Shader.PropertyToID(name));
        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
        public Vector4 GetVector(string name) => Get<Vector4>(Shader.PropertyToID(name));
        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => values[nameID] = value;
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name));

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            foreach (var kv in other.values)
                values[kv.Key] = kv.Value;
        }
    }
}
