// Stand-in for Unity's UnityEngine.RaycastHit2D: one hit of a Physics2D ray query; true when it hit a collider.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Vector2 centroid { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }

        public Transform transform => collider != null ? collider.transform : null;
    }
}
