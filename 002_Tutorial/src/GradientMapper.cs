/*
 * Toggles a gradient effect on this object's Image and/or SpriteRenderer. Each renderer gets its
 * own copy of mat in Awake. The Image path sets _LerpPercent on its material to
 * interpolationPercent or 0. The SpriteRenderer path uses a property block, switching _Gradient
 * between 1 and 0 while always setting _LerpPercent.
 */
using UnityEngine;
using UnityEngine.UI;

public class GradientMapper : MonoBehaviour, IActivatable {
    public Material mat;
    public float interpolationPercent = 1f;

    private Image img;
    private SpriteRenderer sr;
    private MaterialPropertyBlock propBlock;
    private bool active;

    private void Awake() {
        propBlock = new MaterialPropertyBlock();

        img = GetComponent<Image>();
        if(img != null) {
            // With a per-instance copy, SetFloat in Activate changes only this Image and not every
            // user of mat.
            img.material = new Material(mat);
        }

        sr = GetComponent<SpriteRenderer>();
        if(sr != null) {
            sr.material = new Material(mat);
        }
    }

    public void Activate(bool _active) {
        active = _active;

        if(img != null) {
            img.material.SetFloat("_LerpPercent", _active ? interpolationPercent : 0);
        }

        if(sr != null) {
            sr.GetPropertyBlock(propBlock);
            propBlock.SetFloat("_Gradient", active ? 1 : 0);
            propBlock.SetFloat("_LerpPercent", interpolationPercent);
            sr.SetPropertyBlock(propBlock);
        }
    }
}
