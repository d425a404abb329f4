/*
 * Base for image renderers that look up the sprite for a value of type T in a subclass's
 * dictionary. A sibling Image takes precedence over a SpriteRenderer.
 */
using PribeTor;
using UnityEngine;
using UnityEngine.UI;

public abstract class ReactiveImageBase<T> : ReactiveBase<T>
{
    [SerializeField]
    private Sprite defaultSprite;
    protected abstract TSpriteDictionary<T> dictionary { get; }
    private Image img;
    private SpriteRenderer sr;

    private void Awake()
    {
        img = GetComponent<Image>();
        sr = GetComponent<SpriteRenderer>();
    }

    public override void Render(T value)
    {
        if (img != null)
        {
            // A null or unmapped value falls back to defaultSprite, or hides the image when none
            // is set.
            if (value == null || !dictionary.ContainsKey(value))
            {
                if (defaultSprite == null)
                    img.enabled = false;
                else
                    img.sprite = defaultSprite;
                return;
            }
            // The image is turned back on because an earlier unmapped value may have hidden it.
            img.sprite = dictionary[value];
            img.enabled = true;
        }
        else if (sr != null)
        {
            if (value == null || !dictionary.ContainsKey(value))
            {
                if (defaultSprite == null)
                    sr.enabled = false;
                else
                    sr.sprite = defaultSprite;
                return;
            }
            sr.sprite = dictionary[value];
            sr.enabled = true;
        }

    }
}
