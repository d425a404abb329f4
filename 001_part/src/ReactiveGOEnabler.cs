/*
 * Shows or hides this GameObject from a boolean expression. The Behavior setting decides whether
 * changes may go both ways or only one way.
 */
using UnityEngine;
using PribeTor;

public class ReactiveGOEnabler : MonoBehaviour, IReactiveRenderer
{

    /// <summary>
    /// EnableOnly only ever activates and DisableOnly only ever deactivates; Default follows the
    /// value both ways.
    /// </summary>
    public enum Behavior { Default, EnableOnly, DisableOnly }

    public Behavior behavior;
    public string template;
    public StringStringDictionary vars;
    private DSLEvaluator<bool> evaluator;

    private void Start()
    {
        if (!string.IsNullOrWhiteSpace(template))
        {
            if (vars != null && vars.Count > 0)
                template = PribeTor.DSLEvaluator.InterpolateTemplate(template, vars);
            evaluator = new DSLEvaluator<bool>(template, BaseServices.Variables);
            evaluator.Subscribe(Render);
            evaluator.Evaluate();
        }
    }

    void Render(bool value)
    {
        // A deactivated object keeps its subscription, since OnDestroy is not called, so a later
        // true value can still turn it back on.
        if (behavior == Behavior.Default || (behavior == Behavior.EnableOnly && value) || (behavior == Behavior.DisableOnly && !value))
            gameObject.SetActive(value);
    }

    private void OnDestroy()
    {
        evaluator?.Unsubscribe(Render);
    }

    void IReactiveRenderer.SetVar(string name, string value) => vars[name] = value;
    string IReactiveRenderer.GetVar(string name) => vars[name];
}
