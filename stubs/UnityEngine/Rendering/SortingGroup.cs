// Stand-in for Unity's UnityEngine.Rendering.SortingGroup: the game imports the namespace but calls nothing in it, so only the type stands here.
namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
    }
}
