// Stand-in for Unity's Canvas, RenderMode, TextAnchor, RectOffset (UnityEngine) and UnityEngine.UI's
// CanvasScaler, GraphicRaycaster, RectMask2D: keep the values set on them; nothing is drawn. A root canvas is
// placed on screen as Unity places it (Screen Space - Camera in front of its camera, Overlay in screen pixels),
// and the raycaster finds the graphics whose rect holds the pointer.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public float scaleFactor { get; set; } = 1f;
        public float planeDistance { get; set; } = 100f;

        static readonly List<Canvas> canvases = new List<Canvas>();

        // Canvases follow their cameras after LateUpdate, as Unity lays them out before rendering (a
        // disabled one too: the colliders of its objects stay where it put them).
        static Canvas()
        {
            UnityPlayer.OnLateUpdate += () =>
            {
                canvases.RemoveAll(c => c == null);
                foreach (var canvas in canvases.ToArray())
                {
                    if (canvas.gameObject.activeInHierarchy)
                    {
                        canvas.Place();
                    }
                }
            };
        }

        public Canvas()
        {
            canvases.Add(this);
        }

        // A root canvas on screen: in Screen Space - Camera planeDistance in front of its camera, one
        // canvas unit a screen pixel over scaleFactor; in Overlay the world is the screen in pixels.
        internal void Place()
        {
            if (!isRootCanvas || renderMode == RenderMode.WorldSpace)
            {
                return;
            }
            var camera = renderMode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
            float scale = scaleFactor * (camera != null && camera.pixelHeight > 0 ? 2f * camera.orthographicSize / camera.pixelHeight : 1f);
            transform.position = camera != null ? camera.transform.position + camera.transform.forward * planeDistance : new Vector3(Screen.width / 2f, Screen.height / 2f);
            transform.localScale = new Vector3(scale, scale, scale);
            if (transform is RectTransform rect)
            {
                rect.sizeDelta = new Vector2(Screen.width, Screen.height) / scaleFactor;
            }
        }

        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        root = c;
                    }
                }
                return root;
            }
        }
    }

    [System.Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] protected float m_ScaleFactor = 1f;

        // With a constant pixel size Unity hands the factor to the canvas.
        public float scaleFactor
        {
            get => m_ScaleFactor;
            set
            {
                m_ScaleFactor = System.Math.Max(0.01f, value);
                var canvas = GetComponent<Canvas>();
                if (canvas != null)
                {
                    canvas.scaleFactor = m_ScaleFactor;
                }
            }
        }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        private Canvas canvas => GetComponent<Canvas>();

        private Camera eventCamera
        {
            get
            {
                var c = canvas;
                // A World Space canvas without an event camera is raycast through the main camera.
                return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera ?? (c.renderMode == RenderMode.WorldSpace ? Camera.main : null);
            }
        }

        public override int sortOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority;

        // Every active raycast-target graphic of the canvas (and of its enabled sub-canvases) whose rect
        // holds the pointer; a later one in the hierarchy is drawn over an earlier one, so it is deeper.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null || !c.isActiveAndEnabled)
            {
                return;
            }
            c.Place();
            var camera = eventCamera;
            var graphics = GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                var graphic = graphics[i];
                var rect = graphic.rectTransform;
                if (!graphic.raycastTarget || !graphic.isActiveAndEnabled || rect == null || !graphic.canvas.isActiveAndEnabled)
                {
                    continue;
                }
                var r = rect.rect;
                Vector2 min = ToScreen(rect.TransformPoint(new Vector3(r.xMin, r.yMin)), camera), max = ToScreen(rect.TransformPoint(new Vector3(r.xMax, r.yMax)), camera);
                var p = eventData.position;
                if (p.x >= Mathf.Min(min.x, max.x) && p.x <= Mathf.Max(min.x, max.x) && p.y >= Mathf.Min(min.y, max.y) && p.y <= Mathf.Max(min.y, max.y))
                {
                    resultAppendList.Add(new RaycastResult { gameObject = graphic.gameObject, module = this, depth = i, sortingOrder = c.sortingOrder, worldPosition = rect.position, screenPosition = p });
                }
            }
        }

        static Vector2 ToScreen(Vector3 world, Camera camera) => camera != null ? (Vector2)camera.WorldToScreenPoint(world) : (Vector2)world;
    }

    public class RectMask2D : UIBehaviour
    {
    }
}
