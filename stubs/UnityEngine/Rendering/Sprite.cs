// Stand-in for Unity's UnityEngine.Sprite: a rectangle of a texture with a pivot and pixels-per-unit; draws nothing.
namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1,
    }

    public sealed class Sprite : Object
    {
        Texture2D m_Texture;

        // A blank placeholder sprite gets a blank texture of its rect's size.
        public Texture2D texture
        {
            get => m_Texture ??= new Texture2D((int)rect.width, (int)rect.height) { name = name };
            private set => m_Texture = value;
        }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }

        // Local bounds in world units, centered by the pivot.
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size / 2f - pivot) / pixelsPerUnit;
                return new Bounds(center, new Vector3(size.x, size.y, 0f));
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                border = border,
                name = texture != null ? texture.name : "",
            };
        }
    }
}
