/*
 * Sets a Selectable's interactable state from a boolean expression. If the Selectable also
 * implements IInteractableProvider, the Other bit is set or cleared through the provider.
 * Otherwise the interactable flag is written directly.
 */
using System;
using UnityEngine.UI;
using UnityEngine;

using PribeTor;

public class ReactiveInteractable : MonoBehaviour, IReactiveRenderer
{
    public Selectable selectable;
    private IInteractableProvider interactable = null;
    public string template;
    public StringStringDictionary vars;
    private DSLEvaluator<bool> evaluator;

    private void Awake()
    {
        // A Selectable assigned in the inspector is used as is; without one, the sibling
        // Selectable is taken.
        if (selectable == null)
            selectable = GetComponent<Selectable>();
        // The cast is made once here, so Render's choice of path is fixed for the component's
        // lifetime.
        interactable = selectable as IInteractableProvider;
    }

    void Start()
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
        if (interactable != null)
        {
            // True sets the Other bit and false clears it, touching no other bits.
            if (value)
                interactable.SetInteractable(InteractableBits.Other);
            else
                interactable.ResetInteractable(InteractableBits.Other);
        }
        else
            selectable.interactable = value;
    }

    private void OnDestroy()
    {
        evaluator?.Unsubscribe(Render);
    }

    void IReactiveRenderer.SetVar(string name, string value) => vars[name] = value;
    string IReactiveRenderer.GetVar(string name) => vars[name];
}
