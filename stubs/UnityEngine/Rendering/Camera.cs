// Stand-in for Unity's UnityEngine.Camera: an orthographic 2D camera looking along +z; the screen/viewport/world conversions are real.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float depth;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        // The enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                        return camera;
                return null;
            }
        }

        public int pixelWidth => Mathf.RoundToInt(Screen.width * rect.width);
        public int pixelHeight => Mathf.RoundToInt(Screen.height * rect.height);
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight);

        float UnitsPerPixel => pixelHeight > 0 ? 2f * orthographicSize / pixelHeight : 0f;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            // Camera rotation is ignored: screen x and y map straight onto world x and y, unlike
            // Unity, which converts through the camera's rotated view.
            Vector3 p = transform.position;
            float upp = UnitsPerPixel;
            return new Vector3(
                p.x + (position.x - pr.x - pr.width / 2f) * upp,
                p.y + (position.y - pr.y - pr.height / 2f) * upp,
                p.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            Vector3 p = transform.position;
            float upp = UnitsPerPixel;
            if (upp == 0f)
                return new Vector3(pr.x + pr.width / 2f, pr.y + pr.height / 2f, position.z - p.z);
            return new Vector3(
                (position.x - p.x) / upp + pr.x + pr.width / 2f,
                (position.y - p.y) / upp + pr.y + pr.height / 2f,
                position.z - p.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3(
                pr.width != 0f ? (position.x - pr.x) / pr.width : 0f,
                pr.height != 0f ? (position.y - pr.y) / pr.height : 0f,
                position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position) => ScreenToViewportPoint(WorldToScreenPoint(position));
        public Vector3 ViewportToWorldPoint(Vector3 position) => ScreenToWorldPoint(ViewportToScreenPoint(position));

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            // The ray always points along world +z from the near plane, whereas in Unity it
            // follows the camera's forward direction.
            return new Ray(origin, Vector3.forward);
        }
    }
}
