// Stand-in for Unity's UnityEngine.U2D.SpriteAtlas: a named set of sprites looked up by name.
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        public readonly List<Sprite> sprites = new List<Sprite>();

        public int spriteCount => sprites.Count;

        public Sprite GetSprite(string name)
        {
            foreach (var sprite in sprites)
                if (sprite != null && sprite.name == name)
                    return sprite;
            return null;
        }
    }
}
