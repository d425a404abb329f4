// Stand-in for Unity's UnityEngine.Grid: a layout of cells of cellSize (keeps its settings).
namespace UnityEngine
{
    public class Grid : Behaviour
    {
        public Vector3 cellSize = Vector3.one;
        public Vector3 cellGap = Vector3.zero;
    }
}
