using TMPro;
using UnityEngine;

/// <summary>
/// The "tutorial" screen the tips live on. Show places the shared text box for a tip: its pivot
/// at the tip's alignment, on the tip's sorting layer and plane. While the collider is on, a click
/// anywhere goes to the shown tip, which closes if it allows it.
/// </summary>
public class V_TutorialScreen : V_UIScreen
{
    #region Editor Properties
    [SerializeField] private RectTransform textBox;
    [SerializeField] private TextSetter textSetter;
    [SerializeField] private TMP_Text[] shopTitles;
    #endregion

    private Tutorial.V_Tip current;
    private Color[] shopTitleColors;
    private bool colliderActive;

    public void Show(Tutorial.V_Tip tip, string text, Vector2 position, Vector2 alignment, string sortingLayer, int sortingOrder, float planeDistance, float? width)
    {
        current = tip;

        if (!string.IsNullOrEmpty(sortingLayer))
            canvas.sortingLayerName = sortingLayer;
        canvas.sortingOrder = sortingOrder;
        canvas.planeDistance = planeDistance;

        textBox.pivot = alignment;
        textBox.anchoredPosition = position;
        textSetter.SetText(text, width);
    }

    public void SetColliderActive(bool value)
    {
        colliderActive = value;
        if (col != null)
            col.enabled = value;
    }

    public void SetShopTitleColor(Color color)
    {
        // The titles' own colors are kept once, so a second tip cannot save a tinted color.
        if (shopTitleColors == null)
        {
            shopTitleColors = new Color[shopTitles.Length];
            for (var i = 0; i < shopTitles.Length; i++)
                shopTitleColors[i] = shopTitles[i].color;
        }
        for (var i = 0; i < shopTitles.Length; i++)
            shopTitles[i].color = color;
    }

    public void ResetShopTitleColor()
    {
        if (shopTitleColors == null)
            return;
        for (var i = 0; i < shopTitles.Length; i++)
            shopTitles[i].color = shopTitleColors[i];
    }

    #region Inputs
    public override bool OnLeftDown(InputState state) => colliderActive || base.OnLeftDown(state);

    public override bool OnLeftClick(InputState state)
    {
        if (colliderActive && current != null && current.CloseOnClick())
            return true;
        return base.OnLeftClick(state);
    }
    #endregion
}
