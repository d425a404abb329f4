/*
 * Keeps this camera's orthographic size at 180 divided by the main camera's viewport height,
 * recomputing only when that height changes.
 */
using UnityEngine;

public class BackgroundCamera : MonoBehaviour
{
    private Transform tReference;
    private Camera cReference;
    private new Camera camera;
    float height;

    void Start()
    {
        cReference = MainCamera.Instance.camera;
        camera = GetComponent<Camera>();
    }

    void Update()
    {
        if (cReference.rect.height != height) {
            height = cReference.rect.height;
            camera.orthographicSize = 180f / height;
        }
    }
}
