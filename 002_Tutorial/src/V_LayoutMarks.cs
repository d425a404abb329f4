/*
 * Registers itself as Services.LayoutMarks and spawns square cell markers under its transform,
 * which Clear removes.
 */
using UnityEngine;

public class V_LayoutMarks : MonoBehaviour {
    public GameObject prefab;
    public Sprite[] sprites;

    private void Awake() {
        Services.LayoutMarks = this;
    }

    public void Show(Vector3 pos, int size) {
        SpriteRenderer sr = GameObject.Instantiate(prefab, pos, Quaternion.identity, transform).GetComponent<SpriteRenderer>();
        // The size picks sprites[size - 1], so it must be between 1 and sprites.Length. For
        // example, size 2 uses sprites[1] and is 2 × CELL_SIZE on each side.
        sr.sprite = sprites[size - 1];
        sr.size = new Vector2(size * V_UnitLayout.CELL_SIZE, size * V_UnitLayout.CELL_SIZE);
    }

    public void Clear() {
        foreach(Transform child in transform) {
            GameObject.Destroy(child.gameObject);
        }
    }
}
