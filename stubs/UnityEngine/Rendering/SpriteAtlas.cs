// Stand-in for Unity's UnityEngine.U2D.SpriteAtlas: the game imports the namespace but calls nothing in it, so only the type stands here.
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
    }
}
