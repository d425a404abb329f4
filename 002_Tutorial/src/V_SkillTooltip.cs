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
        return TextSetter.SetTexts(text, tooltip.text, (description, tooltip.description), (warning, tooltip.warning));
    }
}
