using MEC;
using TMPro;
using UnityEngine;

/// <summary>
/// Item tooltip on the tooltip screen: the text and warning are measured by TextSetters, and each
/// stat line shows only while its text is set. Rendering the same texts again needs no new layout.
/// </summary>
public class V_ItemTooltip : MonoBehaviour
{
    [System.NonSerialized] public RectTransform rect;

    #region Editor Properties
    [SerializeField] private TextSetter text;
    [SerializeField] private TextSetter warning;
    [SerializeField] private TMP_Text damage;
    [SerializeField] private TMP_Text range;
    [SerializeField] private TMP_Text armor;
    [SerializeField] private TMP_Text attackSpeed;
    [SerializeField] private TMP_Text speed;
    [SerializeField] private TMP_Text health;
    [SerializeField] private TMP_Text mana;
    [SerializeField] private TMP_Text resistance;
    #endregion

    private readonly string[] rendered = new string[10];

    public void Init()
    {
        rect = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Returns the coroutine that lays out the new texts, or null when nothing changed since the
    /// last render, so the tooltip can be placed at once.
    /// </summary>
    public CoroutineHandle? Render(M_ItemTooltip tooltip)
    {
        var values = new[] {
            tooltip.text, tooltip.warningText, tooltip.damageText, tooltip.rangeText, tooltip.armorText,
            tooltip.attackSpeedText, tooltip.speedText, tooltip.healthText, tooltip.manaText, tooltip.resistanceText
        };
        var changed = false;
        for (var i = 0; i < values.Length; i++)
        {
            changed |= values[i] != rendered[i];
            rendered[i] = values[i];
        }
        if (!changed)
            return null;

        SetLine(damage, tooltip.damageText);
        SetLine(range, tooltip.rangeText);
        SetLine(armor, tooltip.armorText);
        SetLine(attackSpeed, tooltip.attackSpeedText);
        SetLine(speed, tooltip.speedText);
        SetLine(health, tooltip.healthText);
        SetLine(mana, tooltip.manaText);
        SetLine(resistance, tooltip.resistanceText);

        return TextSetter.SetTexts(text, tooltip.text, (warning, tooltip.warningText));
    }

    private static void SetLine(TMP_Text line, string value)
    {
        var shown = !string.IsNullOrEmpty(value);
        line.gameObject.SetActive(shown);
        if (shown)
            line.text = value;
    }
}
