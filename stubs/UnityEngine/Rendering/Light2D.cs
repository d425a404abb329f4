// Stand-in for URP's UnityEngine.Experimental.Rendering.Universal.Light2D: keeps intensity and color; lights nothing.
namespace UnityEngine.Experimental.Rendering.Universal
{
    public class Light2D : MonoBehaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
    }
}
