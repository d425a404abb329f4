/*
 * Keeps one instance per controller type and maps model types to default controllers. A lookup
 * first tries the exact model type in a sorted list. On a miss, a linear scan takes the first
 * registered key that the model type can be assigned to. The comparer's order makes that key the
 * most specific one. The result, including null, is then cached under the model type. The Instance
 * getter creates the comparer before the pool and registers the built-in status and layout
 * controllers once.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using UnityEngine;

public class ControllerPool
{
    /// <summary>
    /// Read by the _defaultControllers field initializer, so it must be assigned before the
    /// constructor runs.
    /// </summary>
    private static Comparer<Type> _typeComparer;

    /// <summary>
    /// Orders a derived type before its base types, so the first assignable key found in a linear
    /// scan is the most specific match. Unrelated types are ordered by depth, then by name, so the
    /// order is total and the sorted list finds every key.
    /// </summary>
    private static int TypeComparer(Type _l, Type _r)
    {
        if (_l == _r) return 0;

        // _l is a base of _r, so _l sorts after it. For example, (M_Status, M_StunStatus) gives 1.
        var lAssignable = _l.IsAssignableFrom(_r);
        if (lAssignable) return 1;

        var rAssignable = _r.IsAssignableFrom(_l);
        if (rAssignable) return -1;

        // The deeper type sorts first. Depth(object) is 1 and a class directly under object is 2.
        // Interfaces have a null BaseType, so they count as 1.
        int depth = Depth(_r) - Depth(_l);
        return depth != 0 ? depth : string.CompareOrdinal(_l.FullName, _r.FullName);
    }

    private static int Depth(Type type) => type == null ? 0 : 1 + Depth(type.BaseType);

    private static ControllerPool _instance;

    public static ControllerPool Instance
    {
        get
        {
            if (_instance == null)
            {
                // Set before construction; otherwise the SortedList would fall back to
                // Comparer<Type>.Default, which throws because Type does not implement
                // IComparable.
                _typeComparer = Comparer<Type>.Create((_l, _r) => TypeComparer(_l, _r));
                _instance = new ControllerPool();

                _instance.RegisterDefaultController<V_UnitLayout, CV_UnitLayout>();

                _instance.RegisterDefaultController<M_CombinedStatus, C_CombinedStatus>();
                _instance.RegisterDefaultController<M_DamageBonusStatus, C_DamageBonusStatus>();
                _instance.RegisterDefaultController<M_ArmorBonusStatus, C_ArmorBonusStatus>();
                _instance.RegisterDefaultController<M_ASBonusStatus, C_ASBonusStatus>();
                _instance.RegisterDefaultController<M_HealthBonusStatus, C_HealthBonusStatus>();
                _instance.RegisterDefaultController<M_ManaBonusStatus, C_ManaBonusStatus>();
                _instance.RegisterDefaultController<M_SpeedBonusStatus, C_SpeedBonusStatus>();
                _instance.RegisterDefaultController<M_SpiritLinkStatus, C_SpiritLinkStatus>();
                _instance.RegisterDefaultController<M_TauntedStatus, C_TauntedStatus>();
                _instance.RegisterDefaultController<M_BurningStatus, C_BurningStatus>();

                _instance.RegisterDefaultController<M_ASAuraStatus, C_ASAuraStatus>();
                _instance.RegisterDefaultController<M_ResistanceBonusStatus, C_ResistanceBonusStatus>();
                _instance.RegisterDefaultController<M_StunStatus, C_StunStatus>();
                _instance.RegisterDefaultController<M_FearStatus, C_FearStatus>();
                _instance.RegisterDefaultController<M_SuperPunchStatus, C_SuperPunchStatus>();
                _instance.RegisterDefaultController<M_SilentStatus, C_SilentStatus>();
                _instance.RegisterDefaultController<M_DamageBonusOverTimeStatus, C_DamageBonusOverTimeStatus>();
                _instance.RegisterDefaultController<M_ArmorBonusOverTimeStatus, C_ArmorBonusOverTimeStatus>();
                _instance.RegisterDefaultController<M_DyingDotStatus, C_DyingDotStatus>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// One shared controller instance per controller type, created on demand by Get.
    /// </summary>
    private Dictionary<Type, IController> _allControllers = new Dictionary<Type, IController>();
    private SortedList<Type, IController> _defaultControllers = new SortedList<Type, IController>(_typeComparer);

    private ControllerPool() { }

    public void RegisterDefaultController<TModel, TController>()
        where TController : class, IController
    {
        // Reuses the pooled instance, so several model types can map to the same controller
        // object.
        var controller = this.Get<TController>();
        // Overwrites any earlier mapping for this model type without a check.
        _defaultControllers[typeof(TModel)] = controller;
    }

    public void RegisterDefaultController(Type modelType, IController defaultController)
    {
        if (defaultController == null) return;

        var asType = defaultController.GetType();
        // A second, different instance of an already pooled controller type is logged and
        // rejected, and both maps stay unchanged.
        if (_allControllers.TryGetValue(asType, out var existed) && existed != null && existed != defaultController)
        {
            Debug.LogError($"Another instance of controller[{defaultController.GetType()}] is pooled.");
            return;
        }

        _allControllers[asType] = defaultController;
        _defaultControllers[modelType] = defaultController;
    }

    public IController LookForController(object model)
    {
        // The runtime type is used, so a derived model gets its most specific mapping; a null
        // model throws NullReferenceException.
        return LookForController(model.GetType());
    }

    public IController LookForController<TModel>()
    {
        return LookForController(typeof(TModel));
    }

    public IController LookForController(Type modelType)
    {
        // A cached miss is stored as null, so this returns null without scanning again.
        if (_defaultControllers.TryGetValue(modelType, out var defaultController))
            return defaultController;

        ResolveDefaultController(modelType, out defaultController);
        return defaultController;
    }

    public bool TryResolveController(Type modelType, out IController controller)
    {
        // Unlike LookForController, this reports a cached null entry as false.
        if (_defaultControllers.TryGetValue(modelType, out controller))
            return controller != null;

        return ResolveDefaultController(modelType, out controller);
    }

    private bool ResolveDefaultController(Type modelType, out IController controller)
    {
        controller = null;
        // Keys are in comparer order, so the first assignable key is the most specific registered
        // base.
        for (int i = 0; i < _defaultControllers.Count; i++)
        {
            if (_defaultControllers.Keys[i].IsAssignableFrom(modelType))
            {
                controller = _defaultControllers.Values[i];
                break;
            }
        }

        // Cached entries, including null ones, become keys that later scans also walk.
        _defaultControllers[modelType] = controller;
        return controller != null;
    }

    public TController Get<TController>() where TController : class, IController
    {
        return (TController)Get(typeof(TController));
    }

    public IController Get(Type controllerType)
    {
        if (!(_allControllers.TryGetValue(controllerType, out var existed) && existed != null))
        {
            // The true argument allows a non-public parameterless constructor. A type that is not
            // an IController yields null, which the check above treats as absent on the next call.
            existed = Activator.CreateInstance(controllerType, true) as IController;
            _allControllers[controllerType] = existed;
        }
        return existed;
    }
}
