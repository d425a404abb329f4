/*
 * Shows exactly one GameObject out of a keyed set, chosen by a string expression. Awake hides
 * every entry. Each rendered key then hides the previous key's object and shows the new one.
 */
using UnityEngine;

using PribeTor;

public class ReactiveGOSelector : MonoBehaviour
{
    public StringGameObjectDictionary dict;

    public string template;
    public StringStringDictionary vars;
    private DSLStringEvaluator evaluator;
    private string currentKey;

    private void Awake()
    {
        foreach (var kvp in dict)
        {
            kvp.Value.SetActive(false);
        }

        // currentKey is still null here, so this only resets the tracked key.
        Render(currentKey);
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
        // Both lookups are guarded by null checks because TryGetValue rejects a null key.
        if (currentKey != null)
        {
            _ = dict.TryGetValue(currentKey, out var go);
            if (go != null)
            go.SetActive(false);
        }

        if (value != null)
        {
            _ = dict.TryGetValue(value, out var go);
            if (go != null)
            go.SetActive(true);
        }

        // An unknown key is still stored, so the next change finds nothing to hide and every entry
        // stays hidden.
        currentKey = value;
    }

    private void OnDestroy()
    {
        evaluator?.Unsubscribe(Render);
    }
}
