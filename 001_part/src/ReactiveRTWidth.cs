/*
 * Sets a width from a float expression. If a RectMask2D sits on this object or a parent, the value
 * is a fraction of maxWidth applied to the mask. Otherwise the value is written directly as this
 * RectTransform's width.
 */
using UnityEngine;
using UnityEngine.UI;

using PribeTor;

public class ReactiveRTWidth : MonoBehaviour, IReactiveRenderer
{

    // Serialized

    public float maxWidth;

    public string template;

    public StringStringDictionary vars;

    // Flow

    private DSLEvaluator<float> evaluator;

    private RectTransform rtMask, rect;

    private void Awake()
    {
        rect = GetComponent<RectTransform>();
        // Null when there is no RectMask2D here or above, which switches Render to the direct
        // width path.
        rtMask = GetComponentInParent<RectMask2D>()?.GetComponent<RectTransform>();
    }

    void Start()
    {
        if (!string.IsNullOrWhiteSpace(template))
        {
            if (vars != null && vars.Count > 0)
                template = PribeTor.DSLEvaluator.InterpolateTemplate(template, vars);
            evaluator = new DSLEvaluator<float>(template, BaseServices.Variables);
            evaluator.Subscribe(Render);
            evaluator.Evaluate();
        }
    }

    void Render(float value)
    {
        if (rtMask != null)
            rtMask.sizeDelta = new Vector2(maxWidth * value, rtMask.sizeDelta.y);
        else if (rect != null)
            rect.sizeDelta = new Vector2(value, rect.sizeDelta.y);
    }

    private void OnDestroy()
    {
        evaluator?.Unsubscribe(Render);
    }

    void IReactiveRenderer.SetVar(string name, string value) => vars[name] = value;
    string IReactiveRenderer.GetVar(string name) => vars[name];
}
