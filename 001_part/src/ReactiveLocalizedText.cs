/*
 * Shows localized text whose key can come from a string expression. Each evaluated value becomes
 * Key, and setting Key re-translates once the language service is initialized. Start also
 * subscribes Translate to the language service, so every language change redraws the text.
 * Translate looks up the key, fills in dynamic variables read at that moment, and writes the
 * result to the TextMeshPro field.
 */
using System.Collections.Generic;
using TMPro;
using PribeTor;
using UnityEngine;

public class ReactiveLocalizedText : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI tmp;

    [SerializeField]
    private string key;
    public string Key
    {
        get => key;
        set
        {
            key = value;
            // Before initialization the key is only stored; the translation in Start or a later
            // language notification picks it up.
            if (BaseServices.Language.initialized)
                Translate();
        }
    }

    [SerializeField]
    private bool translateOnStart = true;

    [SerializeField]
    private string template;

    [SerializeField]
    private string prepend, append;

    [SerializeField]
    private StringStringDictionary vars;

    /// <summary>
    /// Maps a name used in the localized text to the name of a shared variable whose current value
    /// is substituted.
    /// </summary>
    [SerializeField]
    private StringStringDictionary dynamicVars;

    private List<KeyValuePair<string, string>> dynamicKvps;

    private DSLStringEvaluator evaluator;

    private void Awake()
    {
        if (tmp == null)
            tmp = GetComponent<TextMeshProUGUI>();

        if (dynamicVars != null && dynamicVars.Count > 0)
        {
            // Copied into a list once so Translate can iterate by index, and stays null when there
            // are no dynamic vars.
            dynamicKvps = new List<KeyValuePair<string, string>>();
            foreach (var kvp in dynamicVars)
            {
                dynamicKvps.Add(kvp);
            }
        }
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

        // Subscribed even without a template, so a fixed key also follows language changes.
        BaseServices.Language.Subscribe(Translate);

        if (translateOnStart && BaseServices.Language.initialized)
            Translate();
    }

    void Render(string value)
    {
        Key = value;
    }

    public void Translate(string iso = null)
    {
        // An empty or whitespace key clears the text instead of looking anything up.
        if (string.IsNullOrWhiteSpace(key))
        {
            tmp.text = "";
            return;
        }

        Dictionary<string, object> programVariables = null;
        if (dynamicKvps != null)
        {
            // A pooled dictionary is claimed only when dynamic vars exist, and it is released
            // right after use.
            programVariables = DictionaryPool<string, object>.Claim(4);
            for (int i = 0; i < dynamicKvps.Count; i++)
            {
                // Values are read when Translate runs, so a later variable change appears only on
                // the next translation.
                programVariables[dynamicKvps[i].Key] = BaseServices.Variables.GetVariable(dynamicKvps[i].Value).GetValue();
            }
        }
        // prepend and append are passed through with the translated string and the variable
        // values.
        string text = TextUtils.HandleText(BaseServices.Language.Get(key), out var _, programVariables, prepend, append);

        // Released under the same condition it was claimed, keeping claims and releases paired.
        if (dynamicKvps != null)
            DictionaryPool.Release(programVariables);

        tmp.text = text;
    }

    private void OnDestroy()
    {
        evaluator?.Unsubscribe(Render);
        BaseServices.Language.Unsubscribe(Translate);
    }
}
