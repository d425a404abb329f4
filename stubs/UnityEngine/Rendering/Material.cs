// Stand-in for Unity's UnityEngine.Material: keeps the properties set on it; renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Shader shader;
        public int renderQueue = -1;

        // For blank placeholder assets.
        internal Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var kv in source.m_Values)
                m_Values[kv.Key] = kv.Value;
            m_Keywords.UnionWith(source.m_Keywords);
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        /// <summary>
        /// A property never set reads as the type's default, such as a Color of all zeros, whereas
        /// in Unity it reads as the shader's default value.
        /// </summary>
        T Get<T>(int id) => m_Values.TryGetValue(id, out var v) && v is T t ? t : default;

        public void SetFloat(string name, float value) => m_Values[Shader.PropertyToID(name)] = value;
        public void SetColor(string name, Color value) => m_Values[Shader.PropertyToID(name)] = value;
        public Color GetColor(string name) => Get<Color>(Shader.PropertyToID(name));
        public void SetTexture(string name, Texture value) => m_Values[Shader.PropertyToID(name)] = value;
    }
}
