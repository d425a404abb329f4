// Stand-in for URP's UnityEngine.Experimental.Rendering.Universal.PixelPerfectCamera: keeps its settings; while enabled it sets the camera's orthographic size from the reference height.
namespace UnityEngine.Experimental.Rendering.Universal
{
    public class PixelPerfectCamera : MonoBehaviour
    {
        // This game's art is one pixel per world unit.
        public int assetsPPU = 1;
        public int refResolutionX = 320;
        public int refResolutionY = 180;

        void LateUpdate()
        {
            var camera = GetComponent<Camera>();
            if (camera != null && assetsPPU > 0)
                camera.orthographicSize = refResolutionY / (2f * assetsPPU);
        }
    }
}
