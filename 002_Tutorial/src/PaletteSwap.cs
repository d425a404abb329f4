/*
 * Recolours a sprite by building a 256×1 lookup texture. Each opaque source pixel's red byte is
 * used as a column, and that column takes the colour found at the same position in the swap
 * sprite. Lookups are cached statically per (source, swap) pair and shared across all instances.
 * The result is handed to the shader as _SwapTex with _Swap = 1. This goes through a property
 * block for SpriteRenderers, or through a material copied once per instance for UI Images.
 * Activate switches between Swap and Unswap.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PaletteSwap : MonoBehaviour, IActivatable {
    public Sprite source;
    public Sprite swap;
    public int borderTop;
    public int borderLeft;
    public int borderBottom;
    public int borderRight;
    public bool rejectTransparentSwapPixels = true;

    private List<Sprite> bases;
    
    public bool uiImage;
    private SpriteRenderer sr;
    private Image img;
    public Material material;
    
    private bool changedMaterial;
    
    private MaterialPropertyBlock propBlock;

    /// <summary>
    /// Border and rejection settings are not part of the key, so the texture first built for a pair
    /// is reused for every later request of that pair.
    /// </summary>
    private static Dictionary<KeyValuePair<Sprite, Sprite>, Texture2D> textures = new Dictionary<KeyValuePair<Sprite, Sprite>, Texture2D>();

    public void Awake() {
        sr = GetComponent<SpriteRenderer>();
        img = GetComponent<Image>();

        if(propBlock == null) {
            propBlock = new MaterialPropertyBlock();
        }
    }

    public void AddBase(Sprite sprite) {
        bases = bases ?? new List<Sprite>();
        bases.Add(sprite);
    }

    /// <summary>
    /// Pairs a base stored by AddBase with the current swap sprite; the index must be within the
    /// bases added so far.
    /// </summary>
    public void Swap(int index) {
        Swap(bases[index], swap);
    }

    public void Swap(Sprite _source, Sprite _swap) {
        source = _source;
        swap = _swap;

        Swap();
    }

    public void Swap() {
        KeyValuePair<Sprite, Sprite> key = new KeyValuePair<Sprite, Sprite>(source, swap);
        Texture2D swapTexture;
        // On a miss, TryGetValue leaves swapTexture null, which triggers the build below.
        textures.TryGetValue(key, out swapTexture);

        if(swapTexture == null) {
            swapTexture = new Texture2D(256, 1, TextureFormat.RGBA32, false, false);
            swapTexture.filterMode = FilterMode.Point;

            // Every column starts fully transparent, so any index that no source pixel maps to
            // stays transparent.
            for(int i = 0; i < swapTexture.width; i++) {
                swapTexture.SetPixel(i, 0, new Color(0, 0, 0, 0));
            }

            Color[] sourcePixels = source.texture.GetPixels(
                (int)source.textureRect.x,
                (int)source.textureRect.y,
                (int)source.textureRect.width,
                (int)source.textureRect.height
            );

            // The swap region is inset by the borders and is read at the same index i as the
            // source, so it needs at least as many pixels as the source rect. For example, a 16×16
            // source pairs with an 18×18 swap when every border is 1.
            Color[] swapPixels = swap.texture.GetPixels(
                (int)swap.textureRect.x + borderLeft,
                (int)swap.textureRect.y + borderBottom,
                (int)swap.textureRect.width - borderLeft - borderRight,
                (int)swap.textureRect.height - borderTop - borderBottom
            );

            for(int i = 0; i < sourcePixels.Length; i++) {
                Color32 sourcePixel = sourcePixels[i];
                Color swapPixel = swapPixels[i];

                // Only opaque source pixels write a column. With rejection on, transparent swap
                // pixels are skipped too. Example: a source pixel with red byte 37 sets column 37
                // to the swap pixel at the same position. A later pixel with the same red byte
                // overwrites that column.
                if(sourcePixel.a != 0 && (swapPixel.a != 0 || !rejectTransparentSwapPixels)) {
                    swapTexture.SetPixel(sourcePixel.r, 0, swapPixel);
                }
            }

            // Uploads the SetPixel changes to the GPU before the texture is cached and used.
            swapTexture.Apply();

            textures.Add(key, swapTexture);
        }

        if(uiImage) {
            SwapUIImage(swapTexture);
        } else {
            SwapSpriteRenderer(swapTexture);
        }
    }

    private void SwapSpriteRenderer(Texture2D swapTexture) {
        sr.GetPropertyBlock(propBlock);
        propBlock.SetFloat("_Swap", 1);
        propBlock.SetTexture("_SwapTex", swapTexture);
        sr.SetPropertyBlock(propBlock);
    }

    private void SwapUIImage(Texture2D swapTexture) {
        // The material is copied only on the first swap, and later swaps reuse the same copy.
        if(!changedMaterial) {
            img.material = new Material(material);
            changedMaterial = true;
        }
        img.material.SetFloat("_Swap", 1);

        img.material.SetTexture("_SwapTex", swapTexture);
    }

    /// <summary>
    /// Only the _Swap flag is cleared; the lookup texture stays assigned, so Swap can re-enable it.
    /// </summary>
    public void Unswap() {
        if(uiImage) {
            img.material.SetFloat("_Swap", 0);
        } else {
            sr.GetPropertyBlock(propBlock);
            propBlock.SetFloat("_Swap", 0);
            sr.SetPropertyBlock(propBlock);
        }
    }

    public void Activate(bool active) {
        if(active) {
            Swap();
        } else {
            Unswap();
        }
    }
}
