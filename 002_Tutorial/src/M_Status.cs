/*
 * Status models are recycled per concrete type instead of being disposed. Get pops a cached
 * instance of the requested type, or creates one and hooks its before-dispose event. When that
 * event fires, the handler declines the disposal, clears the fields through Release, and pushes
 * the model onto the stack kept for its type in the static cache. The _pooled flag stops a second
 * dispose from pushing the same instance twice, and Get clears it again on reuse. The static
 * lookups fetch the controller registered for a status type from the controller pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class M_Status : Model {
    /// <summary>
    /// One cache shared by every status subclass. Pushes key on modelType and pops key on
    /// typeof(TStatusModel), so an instance is reused only when both name the same type.
    /// </summary>
    private static Dictionary<System.Type, Stack<M_Status>> _cache = new Dictionary<System.Type, Stack<M_Status>>();
    /// <summary>
    /// True while the instance sits in a cache stack.
    /// </summary>
    private bool _pooled = false;
    public static ReactiveStringProperty _name = new ReactiveStringProperty();
    public string name { get { return _name.Get(this); } set { _name.Set(this, value); } }
    public static ReactiveStringProperty _source = new ReactiveStringProperty();
    public string source { get { return _source.Get(this); } set { _source.Set(this, value); } }
    public static ReactiveStringProperty _icon = new ReactiveStringProperty();
    public string icon { get { return _icon.Get(this); } set { _icon.Set(this, value); } }
    public static ReactiveProperty<bool> _active = new ReactiveProperty<bool>();
    public bool active { get { return _active.Get(this); } set { _active.Set(this, value); } }
    public static ReactiveProperty<bool> _hidden = new ReactiveProperty<bool>();
    public bool hidden { get { return _hidden.Get(this); } set { _hidden.Set(this, value); } }
    public static ModelProperty<M_Unit> _unit = new ModelProperty<M_Unit> { link = true };
    public M_Unit unit { get { return _unit.Get(this); } set { _unit.Set(this, value); } }
    public static ReactiveProperty<float> _timeAmount = new ReactiveProperty<float>();
    public float timeAmount { get { return _timeAmount.Get(this); } set { _timeAmount.Set(this, value); } }
    public static ReactiveProperty<float> _timeRemaining = new ReactiveProperty<float>();
    public float timeRemaining { get { return _timeRemaining.Get(this); } set { _timeRemaining.Set(this, value); } }
    public static ModelProperty<M_Tooltip> _tooltip = new ModelProperty<M_Tooltip>();
    public M_Tooltip tooltip { get { return _tooltip.Get(this); } set { _tooltip.Set(this, value); } }
    /// <summary>
    /// These are plain fields, not reactive properties. Release clears controllerName,
    /// referenceModel and effect, while priority and scope keep their last values across reuse.
    /// </summary>
    public StatusPriority priority = StatusPriority.Temporary;
    public string controllerName;
    public IModel referenceModel;
    public M_Effect effect = null;
    public StatusScope scope;

    /// <summary>
    /// Because the cast uses as, this returns null when the pooled controller does not implement
    /// IC_Status for TModel.
    /// </summary>
    public static IC_Status<TModel> LookForController<TModel>() where TModel : M_Status
    {
        return Services.ControllerPool.LookForController<TModel>() as IC_Status<TModel>;
    }

    /// <summary>
    /// Returns null unless the controller found for modelType implements IC_Status&lt;M_Status&gt;.
    /// </summary>
    public static IC_Status<M_Status> LookForController(System.Type modelType)
    {
        return Services.ControllerPool.LookForController(modelType) as IC_Status<M_Status>;
    }

    /// <summary>
    /// Only a freshly created instance is registered. A popped one stays subscribed from its first
    /// registration, so the handler is attached once per object.
    /// </summary>
    public static TStatusModel Get<TStatusModel>() where TStatusModel : M_Status, new()
    {
        TStatusModel model;
        if (_cache.TryGetValue(typeof(TStatusModel), out var stack) && stack.Count > 0) {
            model = (TStatusModel)stack.Pop();
        } else {
            model = new TStatusModel();
            RegisterToPool(model);
        }
        // reset the model
        model._pooled = false;
        // Clearing disposed lets callers treat a recycled instance like a new one.
        model.disposed = false;

        return model;
    }

    public static void RegisterToPool(M_Status model)
    {
        model.OnBeforeDispose += Status_OnBeforeDispose;
    }

    /// <summary>
    /// After this, the pool handler no longer declines this model's disposal.
    /// </summary>
    public static void UnregisterFromPool(M_Status model)
    {
        model.OnBeforeDispose -= Status_OnBeforeDispose;
    }

    private static void Status_OnBeforeDispose(Model sender, ref bool declineDispose)
    {
        M_Status model = (M_Status)sender;
        
        // prevent it from disposing itself
        declineDispose = true;

        // A model disposed again while already cached returns here, so a stack never holds it
        // twice.
        if (model._pooled)
            return;

        model._pooled = true;
        // Release runs before the push, so every cached model holds cleared values.
        model.Release();

        Stack<M_Status> stack;
        // A type's stack is created lazily when its first instance is released.
        if (!_cache.TryGetValue(model.modelType, out stack)) {
            stack = new Stack<M_Status>();
            _cache.Add(model.modelType, stack);
        }

        stack.Push((M_Status)sender);
    }
    /// <summary>
    /// Virtual so subclasses can clear fields they add. The base version resets the shared reactive
    /// properties and some of the plain fields.
    /// </summary>
    protected virtual void Release()
    {
        active = false;
        hidden = false;
        // The chained assignment sets both timing values to 0.
        timeRemaining = timeAmount = 0;
        referenceModel = null;
        name = null;
        icon = null;
        controllerName = null;
        effect = null;
        unit = null;
        source = null;
    }
}
