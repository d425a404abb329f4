/*
 * Assorted helpers: priority comparers for statuses and actions, slash-separated value text with
 * muted markup, grid direction math, reactive id assignment, test-unit palette display, stat icon
 * names, version seasons and a reference swap.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using System.Text;
using System.Collections.Generic;
using JetBrains.Annotations;

using System;
using System.Linq;

public static class Utils {
    /// <summary>
    /// A shared builder, cleared at the start of each RenderSlashedList call; the returned string
    /// is a separate copy.
    /// </summary>
    private static StringBuilder slashedBuilder = new StringBuilder(64);

    /// <summary>
    /// Higher priority sorts first, so passing this to a Sort gives descending order.
    /// </summary>
    public static Comparison<M_Status> statusPriorityComparison = (first, second) =>
        (int)first.priority > (int)second.priority ? -1 : (int)first.priority < (int)second.priority ? 1 : 0;

    public static Comparison<M_Action> actionPriorityComparison = (first, second) =>
        first.controller.priority > second.controller.priority ? -1 : first.controller.priority < second.controller.priority ? 1 : 0;

    /// <summary>
    /// Mutes every entry except the one at level. Example: [10, 20, 30] with level 1 gives
    /// "&lt;muted&gt;10%/&lt;/muted&gt;20%&lt;muted&gt;/30%&lt;/muted&gt;", and level 0 gives
    /// "10%&lt;muted&gt;/20%/30%&lt;/muted&gt;". A negative level mutes nothing. If all entries are
    /// equal, the output collapses to the first one, for example "5%".
    /// </summary>
    public static string RenderSlashedList<T>(CList<T> list, int level, bool percent = true) where T : struct {
        slashedBuilder.Clear();

        if (level > 0) {
            slashedBuilder.Append("<muted>");
        }

        bool eq = true;

        for (int i = 0; i < list.Count; i++) {
            if (i > 0 && !EqualityComparer<T>.Default.Equals(list[i], list[i - 1])) {
                eq = false;
            }

            if (i == level && i > 0) {
                slashedBuilder.Append("</muted>");
            }

            slashedBuilder.Append(list[i].ToString());

            if (percent) {
                slashedBuilder.Append("%");
            }

            if (i == level && i < list.Count - 1) {
                slashedBuilder.Append("<muted>");
            }

            if (i < list.Count - 1) {
                slashedBuilder.Append("/");
            }
        }

        if (level > -1 && level < list.Count - 1) {
            slashedBuilder.Append("</muted>");
        }

        if (eq) {
            slashedBuilder.Clear();
            slashedBuilder.Append(list[0].ToString());

            if (percent) {
                slashedBuilder.Append("%");
            }
        }

        return slashedBuilder.ToString();
    }

    public static Direction Reverse(this Direction dir) {
        switch (dir) {
            case Direction.Left: return Direction.Right;
            case Direction.Right: return Direction.Left;
            case Direction.Up: return Direction.Down;
            case Direction.Down: return Direction.Up;

            // Any value other than the four directions maps to Up.
            default: return Direction.Up;
        }
    }

    public static Vector2Int Neighbor(this Vector2Int v, Direction dir) {
	    switch (dir) {
		    case Direction.Left: return new Vector2Int(v.x - 1, v.y);
		    case Direction.Right: return new Vector2Int(v.x + 1, v.y);
		    case Direction.Up: return new Vector2Int(v.x, v.y + 1);
		    case Direction.Down: return new Vector2Int(v.x, v.y - 1);
	    }

	    // Unknown directions return the input unchanged; Up increases y.
	    return v;
    }

    public static Vector2Int Neighbor(this Vector2Int v, Direction dir1, Direction dir2) {
	    // Applies both steps in order, so (3, 3) with Left then Up gives (2, 4).
	    return v.Neighbor(dir1).Neighbor(dir2);
    }

    public static void SetReactiveIds(this Component item, int index) {
	    var indexString = index.ToString();
	    // GetComponentsInChildren also returns renderers on the item itself, and each renderer
	    // gets "id" set to the index.
	    var renderers = item.GetComponentsInChildren<IReactiveRenderer>();

	    foreach (var renderer in renderers) {
		    renderer.SetVar("id", indexString);
	    }
    }

    public static bool IsTestUnit([NotNull] this M_Unit model) {
	    return model.palette != null;
    }

    /// <summary>
    /// Fire-and-forget: waits for the color-swap sprites to load, registers the normal and flipped
    /// base sprites with PaletteSwap, then swaps the base for the sprite named after the model's
    /// palette.
    /// </summary>
    public static async UniTaskVoid ShowAsTestUnit([NotNull] this V_Unit view) {
        var testUnitContentContainer = MultiAssetContainer<Sprite>.Get("TestUnit/ColorSwap");

        await testUnitContentContainer.LoadAsync();

        PaletteSwap paletteSwap = view.GetComponent<PaletteSwap>();

        Sprite baseSprite = testUnitContentContainer.Find("base-0");

        paletteSwap.AddBase(baseSprite);

        Sprite baseSpriteFlip = testUnitContentContainer.Find("base-flip-0");

        paletteSwap.AddBase(baseSpriteFlip);

        Sprite displaySprite = testUnitContentContainer.Find($"{view.model.palette}-0");

        paletteSwap.Swap(baseSprite, displaySprite);
    }

    public static string GetStatBonusIconName(float bonus, Stat stat) {
        // Zero counts as a bonus; both names are lower-cased after joining.
        if (bonus >= 0f)
        {
            return ("statbonus-" + Const.statIconStrings[stat]).ToLowerInvariant();
        }

        return ("statbonus-minus-" + Const.statIconStrings[stat]).ToLowerInvariant();
    }

    public static string Season(this Version version)
    {
        // Keeps only major and minor, so 1.4.2 becomes "1.4".
        return $"{version.Major}.{version.Minor}";
    }

    public static void Exchange<T>(ref T left, ref T right) where T : class {
        T temp = left;

        left = right;
        right = temp;
    }
}
