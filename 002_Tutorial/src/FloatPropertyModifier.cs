/*
 * Applies a float change to a model's reactive property after passing it through subscriber
 * functions that may rewrite it.
 */
using System;
using System.Collections.Generic;

public class FloatPropertyModifier<TModel> where TModel : Model {
    private TModel model;
    private ReactiveProperty<float> property;
    private List<Func<TModel, float, float>> subscribers = new List<Func<TModel, float, float>>();

    public FloatPropertyModifier(TModel _model, ReactiveProperty<float> _property) {
        model = _model;
        property = _property;
    }

    /// <summary>
    /// Each subscriber receives the previous output, so 10 halved and then plus 1 adds 6; a final
    /// zero skips both Set and Commit.
    /// </summary>
    public float Update(float diff, bool commit = true) {
        for (int i = 0; i < this.subscribers.Count; i++) {
            diff = this.subscribers[i](model, diff);
        }

        if (diff != 0f) {
            property.Set(model, property.Get(model) + diff);

            if (commit) {
                model.Commit(property);
            }
        }

        return diff;
    }

    public void Subscribe(Func<TModel, float, float> sub) {
        subscribers.Add(sub);
    }
}
