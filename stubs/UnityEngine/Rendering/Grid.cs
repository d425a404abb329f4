// Stand-in for Unity's UnityEngine.Grid: a layout of cells of cellSize (keeps its settings).
namespace UnityEngine
{
    public class Grid : Behaviour
    {
    }
}
