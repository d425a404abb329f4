using MEC;
using UnityEngine;

/// <summary>
/// Class tooltip on the tooltip screen: title and description, both measured by TextSetters.
/// </summary>
public class V_ClassTooltip : MonoBehaviour
{
    [System.NonSerialized] public RectTransform rect;

    #region Editor Properties
    [SerializeField] private TextSetter text;
    [SerializeField] private TextSetter description;
    #endregion

    public void Init()
    {
        rect = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Returns the coroutine that ends once both texts are laid out.
    /// </summary>
    public CoroutineHandle Render(M_ClassTooltip tooltip)
    {
        return TextSetter.SetTexts(text, tooltip.text, (description, tooltip.description));
    }
}

