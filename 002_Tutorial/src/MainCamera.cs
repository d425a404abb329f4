/*
 * Drives the main camera as a singleton, easing its position and its pixel-perfect reference
 * resolution over time with an in-out circular curve. Move and Zoom only record a start value, a
 * target and a duration, then raise a flag. Update advances each tween by frame time, clamps it at
 * the duration, and clears the flag when done. During a zoom the pixel-perfect component is
 * disabled and the orthographic size is set by hand, and the component is re-enabled at the end.
 * The camera stays off while the root reports loading and turns on after a delay once loading
 * ends.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using System;
using MEC;

public class MainCamera : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. BackgroundCamera reads its camera field in Start.
    /// </summary>
    public static MainCamera Instance { get; private set; }

    [NonSerialized] new public Camera camera;
    [SerializeField] V_Cursor cursor;
    PixelPerfectCamera ppc;

    #region MOVE
    Vector3 targetPosition;
    Vector3 positionBefore;
    bool moving = false;
    float moveTime;
    float moveDuration;
    Action onMoveAction;
    #endregion
    #region ZOOM
    Vector3 targetResolution;
    Vector3 resolutionBefore;
    bool zooming = false;
    float zoomTime;
    float zoomDuration;
    #endregion

    void Awake()
    {
        // An object whose name contains "dummy", in any case, destroys itself and never claims
        // Instance.
        if (gameObject.name.ToLowerInvariant().Contains("dummy")) {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        this.Components(ref camera, ref ppc);
        targetPosition = transform.position;

        // The camera stays off until OnLoading turns it on.
        camera.enabled = false;
        Global.Root.Get(M_Root._isLoading).Subscribe(OnLoading);
    }

    void OnLoading(bool loading)
    {
        if (loading) {
            camera.enabled = false;
        } else {
            MECUtils.Delay(() => camera.enabled = true, 2);
        }
    }

    void Update()
    {
        if (moving) {
            // moveTime is clamped to moveDuration, so the last eased step uses the full duration.
            // For example, duration 1, moveTime 0.98 and deltaTime 0.05 give 1.
            moveTime = Mathf.Min(moveTime + Time.deltaTime, moveDuration);
            transform.position = EasingUtils.Apply(Easing.InOutCirc, moveTime, positionBefore, targetPosition - positionBefore, moveDuration);
            
            // The callback runs on every frame of the move, including the last, and is then
            // dropped.
            if (onMoveAction != null)
                onMoveAction();

            if (moveTime >= moveDuration) {
                moving = false;
                onMoveAction = null;
            } 
            // Physics2D.SyncTransforms pushes the new position to 2D physics immediately instead
            // of waiting for the next simulation step.
            Physics2D.SyncTransforms();
        }

        if (zooming) {
            zoomTime = Mathf.Min(zoomTime + Time.deltaTime, zoomDuration);
            Vector3 result = EasingUtils.Apply(Easing.InOutCirc, zoomTime, resolutionBefore, targetResolution - resolutionBefore, zoomDuration);
            // A reference resolution must be whole numbers, so the eased value is rounded, and
            // Global.Width and Global.Height mirror it.
            Vector2Int rounded = new Vector2Int(Mathf.RoundToInt(result.x), Mathf.RoundToInt(result.y));
            ppc.refResolutionX = Global.Width = rounded.x;
            ppc.refResolutionY = Global.Height = rounded.y;
            // Orthographic size is half the reference height; for example, 360 gives 180.
            camera.orthographicSize = rounded.y / 2f;
            cursor.ReapplyPosition();
            if (zoomTime >= zoomDuration) {
                zooming = false;
                // Pixel-perfect scaling resumes only once the target resolution is reached.
                ppc.enabled = true;
            }
        }
    }

    public void MoveToRoom(V_Room room, float time = 1f, bool instant = false)
    {
        // Room centre is x plus half the width and y minus half the height, with the camera's own
        // z, plus the room's cameraOffset. For example, a room at (100, 50) that is 320 by 180
        // gives (260, -40) before the offset.
        Vector3 center = new Vector3(room.transform.position.x + room.width / 2f, room.transform.position.y - room.height / 2f, transform.position.z) + room.cameraOffset;
        Move(center, time, instant);
    }

    public void Move(Vector3 center, float time = 1f, bool instant = false, Action onMoveAction = null)
    {
        // z is always taken from the camera, so only x and y of the target matter.
        center.z = transform.position.z;
        if (instant) {
            // An instant move sets targetPosition but leaves moving as it is, so a tween already
            // running keeps easing from its old start toward this new target.
            targetPosition = transform.position = center;
            return;
        }
        targetPosition = center;
        positionBefore = transform.position;
        moving = true;
        moveTime = 0;
        moveDuration = time;
        // This replaces any callback left from a move that is still running.
        this.onMoveAction = onMoveAction;
    }

    public void Zoom(Vector2Int resolution, float time = 1f, bool instant = false)
    {
        // An instant zoom writes the resolution straight to the pixel-perfect camera and Global,
        // leaving zooming and the orthographic size unchanged.
        if (instant) {
            ppc.refResolutionX = Global.Width = resolution.x;
            ppc.refResolutionY = Global.Height = resolution.y;
            targetResolution = new Vector3(resolution.x, resolution.y);
            return;
        }
        resolutionBefore = new Vector3(ppc.refResolutionX, ppc.refResolutionY);
        targetResolution = new Vector3(resolution.x, resolution.y);
        zooming = true;
        zoomTime = 0f;
        zoomDuration = time;
        // Disabled so the orthographicSize set by hand in Update takes effect while the resolution
        // changes.
        ppc.enabled = false;
        camera.orthographicSize = ppc.refResolutionY / 2f;
    }
}
