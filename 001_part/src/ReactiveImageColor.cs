/*
 * Tints a sibling Image from a string expression. The result is looked up as a key in the colors
 * dictionary. Mapped keys show the image in that color, and any other result hides it.
 */
using UnityEngine;
using UnityEngine.UI;

using PribeTor;

public class ReactiveImageColor : MonoBehaviour, IReactiveRenderer
{
    public StringColorDictionary colors;
    public string template;
    public StringStringDictionary vars;
    private Image img;
    private DSLStringEvaluator evaluator;

    private void Awake()
    {
        img = GetComponent<Image>();
    }
    void Start()
    {
        if (!string.IsNullOrWhiteSpace(template))
        {
            if (vars != null && vars.Count > 0)
                template = PribeTor.DSLEvaluator.InterpolateTemplate(template, vars);
            evaluator = new DSLStringEvaluator(template, BaseServices.Variables);
            evaluator.Subscribe(Render);
            evaluator.Evaluate();
        }
    }

    public void Render(string value)
    {
        // TryGetValue throws on a null key, so a null value is treated as unmapped.
        if (value != null && colors.TryGetValue(value, out var color))
        {
            // Re-enables the image, which an earlier unmapped value may have hidden.
            img.enabled = true;
            img.color = colors[value];
        }
        else
        {
            // The color is left as it was; it becomes visible again on the next mapped key.
            img.enabled = false;
        }
    }

    private void OnDestroy()
    {
        evaluator?.Unsubscribe(Render);
    }

    void IReactiveRenderer.SetVar(string name, string value) => vars[name] = value;
    string IReactiveRenderer.GetVar(string name) => vars[name];
}
