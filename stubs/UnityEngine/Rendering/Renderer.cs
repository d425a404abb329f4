// Stand-in for Unity's UnityEngine.Renderer, SpriteRenderer and MeshRenderer: keep the values set on them; draw nothing.
using System;

namespace UnityEngine
{
    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2,
    }

    public class Renderer : Component
    {
        static Material s_DefaultMaterial;

        readonly MaterialPropertyBlock m_Block = new MaterialPropertyBlock();
        Material[] m_SharedMaterials;
        bool m_Instanced;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        static Material DefaultMaterial => s_DefaultMaterial ??= new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };

        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? m_SharedMaterials[0] : null;
            set
            {
                sharedMaterials = new[] { value };
                m_Instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            // The getter hands back the stored array itself, so writes to it reach this renderer,
            // and the setter keeps the caller's array; Unity's sharedMaterials returns and takes
            // copies.
            get => m_SharedMaterials ??= new[] { DefaultMaterial };
            set => m_SharedMaterials = value ?? new Material[0];
        }

        // Reading material gives this renderer its own copy of the shared material, as in Unity.
        public Material material
        {
            get
            {
                if (!m_Instanced)
                {
                    var shared = sharedMaterials;
                    for (int i = 0; i < shared.Length; i++)
                        if (shared[i] != null)
                            shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
                    m_Instanced = true;
                }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_Block.CopyFrom(properties);
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(m_Block);
    }

    public class SpriteRenderer : Renderer
    {
        Sprite m_Sprite;
        Vector2 m_Size = Vector2.one;

        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public SpriteDrawMode drawMode { get; set; }

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Sprite = value;
                // Simple mode takes the sprite's own size.
                if (drawMode == SpriteDrawMode.Simple && value != null)
                    m_Size = (Vector2)value.bounds.size;
            }
        }

        public Vector2 size
        {
            get => m_Size;
            set => m_Size = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
