/*
 * Sets an Image's sprite and its Selectable's sprite-state from a value of type T, using two
 * dictionaries from the subclass. Null or unknown values fall back to defaultSprite or hide the
 * image.
 */
using PribeTor;
using UnityEngine;
using UnityEngine.UI;

public abstract class ReactiveSpriteStateBase<T> : ReactiveBase<T>, IReactiveRenderer
{
    [SerializeField]
    private Sprite defaultSprite;
    [SerializeField]
    private Image img;
    private Selectable selectable;
    protected abstract TSpriteDictionary<T> spriteDict { get; }
    protected abstract TSpriteStateDictionary<T> spriteStateDict { get; }

    private void Awake()
    {
        if (img == null)
        {
            img = GetComponent<Image>();
        }
        selectable = GetComponent<Selectable>();
    }

    public override void Render(T value)
    {
        if (img != null)
        {
            // Only spriteStateDict is checked, so any key in it must also be in spriteDict, and a
            // sibling Selectable must exist.
            if (value == null || !spriteStateDict.ContainsKey(value))
            {
                if (defaultSprite == null)
                    img.enabled = false;
                else
                    img.sprite = defaultSprite;
                return;
            }
            img.sprite = spriteDict[value];
            img.enabled = true;
            selectable.spriteState = spriteStateDict[value];
        }
    }
}
