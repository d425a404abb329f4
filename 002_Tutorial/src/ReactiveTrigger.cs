/*
 * Watches a boolean model value at a configured path and calls Trigger on the linked ITriggered
 * components each time a true value is delivered.
 */
using UnityEngine;

public class ReactiveTrigger : MonoBehaviour, IRootLoaded {
	public Behaviour	            component;
    public Behaviour[]              components;
    private ITriggered	            triggered;
    private ITriggered[]            triggereds;
	public	string			        path;
	public	StringStringDictionary	vars;
    private SubscriptionToken       subscription;

    // Lifecycle -------------------------------------------------------------------

    void Awake()
    {
        // Behaviours that do not implement ITriggered become null here and are skipped in Render.
        triggered = component as ITriggered;

        if (components != null && components.Length > 0)
        {
            triggereds = new ITriggered[components.Length];

            for (int i = 0; i < components.Length; i++)
            {
                triggereds[i] = components[i] as ITriggered;
            }
        }
    }

    public void OnRootLoaded(M_Root root) {
		if (string.IsNullOrWhiteSpace(path)) {
			return;
		}

		if (vars != null && vars.Count > 0) {
			// Replaces placeholders in path with vars and overwrites path itself, so the template
			// is lost after the first call.
			path = DSLEvaluator.InterpolateTemplate(path, vars);
		}

		subscription = Model.GetAtPath<bool>(path).Subscribe(Render);
	}

    private void OnDestroy()
    {
        subscription.Unsubscribe();
    }

    // Internal --------------------------------------------------------------------

	private void Render(bool value) {
		// False values are ignored; there is no reverse action.
		if (!value)
        {
			return;
		}
        
        if (triggered != null)
        {
            triggered.Trigger();
        }

        if (components != null && components.Length > 0)
        {
            for (int i = 0; i < components.Length; i++)
            {
                // Relies on triggereds having been built in Awake with the same length as
                // components.
                if (triggereds[i] != null)
                {
                    triggereds[i].Trigger();
                }
            }
        }
	}
}
