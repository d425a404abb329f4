// Stand-in for Unity's UnityEngine.Rendering.SortingGroup: keeps its sorting layer and order; sorts nothing.
namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }
}
