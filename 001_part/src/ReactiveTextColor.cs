/*
 * A Unity component that colors a TextMeshPro text by evaluating a string template. In Start it
 * fills the template's variables, builds an evaluator over BaseServices.Variables, subscribes
 * Render and evaluates once. Render shows the text in the color mapped to the result, or hides it
 * when the result is null or not in colors.
 */
using System;
using Antlr4.Runtime.Misc;
using UnityEngine;
using UnityEngine.UI;
using static UnityHelpers;
using Color = UnityEngine.Color;

public class ReactiveTextColor : MonoBehaviour, IReactiveRenderer
{
	public StringColorDictionary colors;

	public string template;

	public StringStringDictionary vars;

	private TMPro.TextMeshProUGUI tmp;

	private DSLStringEvaluator evaluator;

	private void Awake()
	{
		tmp = GetComponent<TMPro.TextMeshProUGUI>();
	}

	private void Start()
	{
		if (!string.IsNullOrWhiteSpace(template))
		{
			if (vars != null && vars.Count > 0)
			{
				// The template is overwritten with its interpolated form. Variables set later
				// through SetVar change vars but not the evaluator that already exists.
				template = DSLEvaluator.InterpolateTemplate(template, vars);
			}
			evaluator = new DSLStringEvaluator(template, BaseServices.Variables);
			evaluator.Subscribe(Render);
			evaluator.Evaluate();
		}
	}

	public void Render(string value)
	{

		if (value != null && colors.TryGetValue(value, out var _))
		{
			tmp.enabled = true;
			tmp.color = colors[value];
		}
		else
		{
			tmp.enabled = false;
		}
	}

	private void OnDestroy()
	{
		// The evaluator exists only if a template was set, hence the null check.
		evaluator?.Unsubscribe(Render);
	}

	void IReactiveRenderer.SetVar(string name, string value)
	{
		vars[name] = value;
	}

	string IReactiveRenderer.GetVar(string name)
	{
		return vars[name];
	}
}
