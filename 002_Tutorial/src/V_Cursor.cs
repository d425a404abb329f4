/*
 * Software cursor drawn as a sprite. It hides the OS cursor while the app has focus, places the
 * sprite from a viewport position, and swaps the sprite only when the requested Cursor kind
 * changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class V_Cursor : MonoBehaviour
{
    public CursorSpriteDictionary sprites;
    private Dictionary<Cursor, Sprite> _sprites;

    [System.NonSerialized]
    private Cursor prevCursor;
    private SpriteRenderer sr;

    [SerializeField]
    private Camera camera;

    Vector2 oldPosition;

    void Start() 
    {
        _sprites = new Dictionary<Cursor, Sprite>(sprites.Count);
        foreach (var entry in sprites)
        {
            _sprites.Add(entry.Key, entry.Value);
        }
        // The serialized dictionary is copied once into a plain Dictionary and then released.
        sprites = null;
        sr = GetComponentInChildren<SpriteRenderer>();
        UnityEngine.Cursor.visible = false;
        sr.sprite = _sprites[Cursor.Default];
        // Passing prevCursor makes Set return before the sprite lookup, so only the position is
        // applied; the default sprite was set just above.
        Set(prevCursor, camera.ScreenToViewportPoint(Mouse.current.position.ReadValue()));
    }

    public void Set(Cursor cursor, Vector2 viewportPosition)
    {
        if (viewportPosition != oldPosition)
        {
            // Viewport 0..1 maps onto a span centred on zero; for example, x 0.75 lands a quarter
            // of Global.Width right of centre.
            sr.transform.localPosition = new Vector3((viewportPosition.x - 0.5f) * Global.Width, (viewportPosition.y - 0.5f) * Global.Height, 0);
        }
        oldPosition = viewportPosition;

        if (cursor == prevCursor)
        {
            return;
        }
        prevCursor = cursor;
        sr.sprite = _sprites[cursor];
    }

    public void ReapplyPosition()
    {
        // Recomputes from the stored viewport position with the current Global.Width and Height,
        // which Set skips when the position is unchanged.
        sr.transform.localPosition = new Vector3((oldPosition.x - 0.5f) * Global.Width, (oldPosition.y - 0.5f) * Global.Height, 0);
    }

    public void Hide()
    {
        sr.enabled = false;
    }

    public void Show()
    {
        sr.enabled = true;
    }

	private void OnApplicationFocus(bool value)
	{
        UnityEngine.Cursor.visible = !value;
	}
}
