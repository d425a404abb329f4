// Stand-in for SuperTiled2Unity's SuperMap: the imported Tiled map's component, with the map size in cells and the tile size in pixels.
using UnityEngine;

namespace SuperTiled2Unity
{
    public class SuperMap : MonoBehaviour
    {
        public int m_Width;
        public int m_Height;
        public int m_TileWidth;
    }
}
