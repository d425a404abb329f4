using System.Collections.Generic;
using MEC;
using UnityEngine;

/// <summary>
/// Skill tooltip on the tooltip screen: title, description and a warning line (shown only when
/// set, e.g. a class skill's requirement), each measured by a TextSetter.
/// </summary>
public class V_SkillTooltip : MonoBehaviour
{
    [System.NonSerialized] public RectTransform rect;

    #region Editor Properties
    [SerializeField] private TextSetter text;
    [SerializeField] private TextSetter description;
    [SerializeField] private TextSetter warning;
    #endregion

    public void Init()
    {
        rect = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Returns the coroutine that ends once every shown text is laid out.
    /// </summary>
    public CoroutineHandle Render(M_SkillTooltip tooltip)
    {
        var handles = new List<CoroutineHandle> { text.SetText(tooltip.text) };
        if (SetShown(description, tooltip.description))
            handles.Add(description.SetText(tooltip.description));
        if (SetShown(warning, tooltip.warning))
            handles.Add(warning.SetText(tooltip.warning));
        return handles.Count == 1 ? handles[0] : Timing.RunCoroutine(_WaitAll(handles));
    }

    private static bool SetShown(TextSetter setter, string value)
    {
        var shown = !string.IsNullOrEmpty(value);
        setter.gameObject.SetActive(shown);
        return shown;
    }

    private static IEnumerator<float> _WaitAll(List<CoroutineHandle> handles)
    {
        for (var i = 0; i < handles.Count; i++)
            yield return Timing.WaitUntilDone(handles[i]);
    }
}
