/*
 * Generic base for renderers that turn a template expression into a value of type T and hand it to
 * a subclass's Render. Start saves the raw template and calls InterpolateTemplate, which can be
 * called again later to rebuild the evaluator. It unsubscribes from any previous evaluator before
 * subscribing the new one.
 */
using System;
using UnityEngine;
using PribeTor;

public abstract class ReactiveBase<T> : MonoBehaviour, IReactiveRenderer
{
    [SerializeField]
    private string template;

    [SerializeField]
    private StringStringDictionary vars;
    private DSLEvaluator<T> evaluator;

    private string originalTemplate;

    private void Start()
    {
        // The raw template is kept so later calls can interpolate again from scratch after vars
        // change through SetVar.
        originalTemplate = template;
        InterpolateTemplate();
    }

    public void InterpolateTemplate()
    {
        if (!string.IsNullOrWhiteSpace(originalTemplate))
        {
            if (vars != null && vars.Count > 0)
                template = PribeTor.DSLEvaluator.InterpolateTemplate(originalTemplate, vars);
            // Drops the old subscription first so a replaced evaluator no longer calls Render.
            evaluator?.Unsubscribe(Render);
            evaluator = GetEvaluator(template);
            evaluator.Subscribe(Render);
            evaluator.Evaluate();
        }
    }

    private DSLEvaluator<T> GetEvaluator(string template)
    {
        return DSLEvaluator.Get<T>(template, BaseServices.Variables);
    }

    public abstract void Render(T value);

    private void OnDestroy()
    {
        evaluator?.Unsubscribe(Render);
    }

    void IReactiveRenderer.SetVar(string name, string value) => vars[name] = value;
    string IReactiveRenderer.GetVar(string name) => vars[name];
}
