/*
 * Writes the string produced by a template expression into a sibling TextMeshPro UI text,
 * replacing the text each time the evaluator pushes a new value.
 */
using UnityEngine;
using PribeTor;
using TMPro;

public class ReactiveText : MonoBehaviour, IReactiveRenderer
{
    public string template;

    public StringStringDictionary vars;

    private TextMeshProUGUI tmp;

    private DSLStringEvaluator evaluator;

    private void Awake()
    {
        tmp = GetComponent<TextMeshProUGUI>();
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

    void Render(string value)
    {
        // The value is written without changes, so a null result clears the text.
        tmp.text = value;
    }

    private void OnDestroy()
    {
        evaluator?.Unsubscribe(Render);
    }

    void IReactiveRenderer.SetVar(string name, string value) => vars[name] = value;
    string IReactiveRenderer.GetVar(string name) => vars[name];
}
