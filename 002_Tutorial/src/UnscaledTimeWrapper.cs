/*
 * Feeds Time.unscaledTime into this sprite's material as _UnscaledTime every frame, independent of
 * time scale.
 */
using UnityEngine;

public class UnscaledTimeWrapper : MonoBehaviour {
    private Material mat;

    private void Start() {
        mat = GetComponent<SpriteRenderer>().material;
    }

    private void Update() {
        mat.SetFloat("_UnscaledTime", Time.unscaledTime);
    }
}
