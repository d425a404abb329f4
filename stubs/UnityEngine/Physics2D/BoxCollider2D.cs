// Stand-in for Unity's UnityEngine.BoxCollider2D: an axis-aligned box of size (rotation ignored).
namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public float edgeRadius;

        internal override Vector2 HalfExtents()
        {
            Vector2 s = WorldScale;
            return new Vector2(size.x * s.x / 2f + edgeRadius, size.y * s.y / 2f + edgeRadius);
        }
    }
}
