/*
 * Drives a masked fill bar from a float expression. Start merges vars into the template, builds an
 * evaluator over the shared variables, subscribes Render and evaluates once. OnDestroy drops the
 * subscription.
 */
using UnityEngine;
using UnityEngine.UI;
using PribeTor;

public class ReactiveBar : MonoBehaviour
{
    public string template;
    public StringStringDictionary vars;
    private DSLEvaluator<float> evaluator;

    RectTransform rtMask;
    RectTransform rtBar;

    private void Awake()
    {
        rtBar = GetComponent<RectTransform>();
        rtMask = GetComponentInParent<RectMask2D>().GetComponent<RectTransform>();
    }

    private void Start()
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
        // The mask's right edge follows the value, so 0.5 shows the left half.
        rtMask.anchorMax = new Vector2(value, 1);

        // The bar's anchor is the inverse (0.5 gives 2), which scales it back up against the
        // shrunk mask; values of zero or below skip this so no infinite anchor is set.
        if (value > 0)
            rtBar.anchorMax = new Vector2(1 / value, 1);
    }

    private void OnDestroy()
    {
        evaluator?.Unsubscribe(Render);
    }
}
