using System.Collections.Generic;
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
        var textHandle = text.SetText(tooltip.text);
        var hasDescription = !string.IsNullOrEmpty(tooltip.description);
        description.gameObject.SetActive(hasDescription);
        if (!hasDescription)
            return textHandle;
        return Timing.RunCoroutine(_WaitAll(textHandle, description.SetText(tooltip.description)));
    }

    private static IEnumerator<float> _WaitAll(CoroutineHandle first, CoroutineHandle second)
    {
        yield return Timing.WaitUntilDone(first);
        yield return Timing.WaitUntilDone(second);
    }
}
