/*
 * Drives a Light2D's intensity from a DSL template evaluated against BaseServices.Variables.
 * Render is subscribed to the evaluator, one evaluation at Start sets the first value, and
 * OnDestroy unsubscribes. A blank template leaves the intensity as authored.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

public class ReactiveLightIntensity : MonoBehaviour {
    public string template;

    DSLEvaluator<float> evaluator;
    Light2D l;

    private void Awake() {
        l = GetComponent<Light2D>();
    }

    private void Start() {
        if(!string.IsNullOrWhiteSpace(template)) {
            evaluator = new DSLEvaluator<float>(template, BaseServices.Variables);
            evaluator.Subscribe(Render);
            evaluator.Evaluate();
        }
    }

    private void Render(float value) {
        l.intensity = value;
    }

    private void OnDestroy() {
        evaluator?.Unsubscribe(Render);
    }
}
