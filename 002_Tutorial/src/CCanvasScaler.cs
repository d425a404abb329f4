/*
 * Fits the sibling CanvasScaler to the screen in play and edit mode, recomputing only when the
 * screen size changes.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CCanvasScaler : MonoBehaviour {
    private CanvasScaler scaler;
    private int width;
    private int height;

    private void Awake() {
        scaler = GetComponent<CanvasScaler>();
    }

    private void Update() {
        if(Screen.width != width || Screen.height != height) {
            width = Screen.width;
            height = Screen.height;
            // The smaller ratio to 640×360 wins: 1920×1200 gives min(3, 3.33) = 3.
            scaler.scaleFactor = Mathf.Min(width / 640f, height / 360f);
        }
    }
}
