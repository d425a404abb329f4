/*
 * Turns one Behaviour and a list of Behaviours on or off from a boolean expression. Awake pairs
 * each Behaviour with its IActivatable cast. Render then prefers Activate and falls back to the
 * enabled flag.
 */
using UnityEngine;
using PribeTor;

public class ReactiveComponentEnabler : MonoBehaviour, IReactiveRenderer
{

    public Behaviour component;
    private IActivatable activatable;

    public Behaviour[] components;
    private IActivatable[] activatables;

    public string template;
    public StringStringDictionary vars;
    private DSLEvaluator<bool> evaluator;

    private void Awake()
    {
        // Null when the component does not implement IActivatable, which selects the enabled
        // fallback in Render.
        activatable = component as IActivatable;

        if (components != null && components.Length > 0)
        {
            // Built only for a non-empty list, with the same indexes as components, so
            // activatables[i] always belongs to components[i].
            activatables = new IActivatable[components.Length];
            for (int i = 0; i < components.Length; i++)
            {
                activatables[i] = components[i] as IActivatable;
            }
        }
    }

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
        // The single component gets Activate when it can, otherwise its enabled flag; if it is
        // unset, only the list is handled.
        if (activatable != null)
            activatable.Activate(value);
        else if (component != null)
            component.enabled = value;

        if (components.Length > 0)
        {
            for (int i = 0; i < components.Length; i++)
            {
                // Each list entry picks its own path, so the list may mix IActivatable and plain
                // Behaviours.
                if (activatables[i] != null)
                    activatables[i].Activate(value);
                else
                    components[i].enabled = value;
            }
        }
    }

    private void OnDestroy()
    {
        evaluator?.Unsubscribe(Render);
    }

    void IReactiveRenderer.SetVar(string name, string value) => vars[name] = value;
    string IReactiveRenderer.GetVar(string name) => vars[name];
}
