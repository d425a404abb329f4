using Cysharp.Threading.Tasks;
using MEC;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mutation tooltip on the tooltip screen: title and description measured by TextSetters, and the
/// icon of the mutation's class (hidden for mutations of no player class). Rendering the same
/// texts again needs no new layout.
/// </summary>
public class V_MutationTooltip : MonoBehaviour
{
    [System.NonSerialized] public RectTransform rect;

    #region Editor Properties
    [SerializeField] private TextSetter text;
    [SerializeField] private TextSetter description;
    [SerializeField] private Image classIcon;
    #endregion

    private string renderedText, renderedDescription;
    private Class? renderedClass;

    public void Init()
    {
        rect = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Returns the coroutine that lays out the new texts, or null when they did not change.
    /// </summary>
    public CoroutineHandle? Render(M_MutationTooltip tooltip)
    {
        if (tooltip.classValue != renderedClass)
        {
            renderedClass = tooltip.classValue;
            RenderClass(tooltip.classValue).Forget();
        }

        if (tooltip.text == renderedText && tooltip.description == renderedDescription)
            return null;
        renderedText = tooltip.text;
        renderedDescription = tooltip.description;

        return TextSetter.SetTexts(text, tooltip.text, (description, tooltip.description));
    }

    private async UniTaskVoid RenderClass(Class classValue)
    {
        var shown = Const.PlayerClassValues.Contains(classValue);
        classIcon.gameObject.SetActive(shown);
        if (!shown)
            return;
        var icons = MultiAssetContainer<Sprite>.Get("Icons/Classes");
        await icons.LoadAsync();
        // Another class may have been rendered while the icons loaded.
        if (this == null || classValue != renderedClass)
            return;
        classIcon.sprite = icons.Find(classValue.ToLowerCaseString());
    }
}
