using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The rects that the UI scene's objects have from its layout, as far as the mouse's hit test
/// needs them (canvas units from the screen's centre, on the 640x360 reference): the HUD's food
/// counter and buttons (the game's pace and Fight over the room's lower right), each screen's rows one
/// under another in the middle. No sizes are measured.
/// </summary>
static class Rects
{
    static readonly Dictionary<string, Vector2> hudButtons = new Dictionary<string, Vector2>
    {
        { "Menu", new Vector2(290, 165) }, { "Feed", new Vector2(-290, 165) }, { "Mutations", new Vector2(-250, 165) }, { "Food", new Vector2(-210, 165) },
        { "Pause", new Vector2(100, -105) }, { "Resume", new Vector2(100, -105) },
        { "Speed Down", new Vector2(140, -105) }, { "Speed Up", new Vector2(180, -105) }, { "Fight", new Vector2(220, -105) },
    };

    /// <summary>A HUD button or the food counter, by its name.</summary>
    public static void Place(GameObject button)
    {
        var rect = (RectTransform)button.transform;
        rect.sizeDelta = new Vector2(36, 20);
        rect.localPosition = hudButtons[button.name];
    }

    /// <summary>The screens' rows: buttons, settings controls (with their parts over them), the dialog's lines.</summary>
    public static void Give(IEnumerable<GameObject> roots)
    {
        foreach (var root in roots)
            if (root.GetComponent<UnityEngine.UI.GraphicRaycaster>() != null && root.name.StartsWith("Screen "))
            {
                var controls = root.transform.Find("Controls");
                if (controls != null)
                    Stack(controls, 150);
                Stack(root.transform.Find("Inner"), controls != null ? -20 : 40);
            }
    }

    static void Stack(Transform panel, float top)
    {
        foreach (RectTransform row in panel)
        {
            row.sizeDelta = new Vector2(200, 16);
            row.localPosition = new Vector3(0, top - 8);
            foreach (RectTransform part in row)
                part.sizeDelta = row.sizeDelta;
            top -= 20;
        }
    }
}
