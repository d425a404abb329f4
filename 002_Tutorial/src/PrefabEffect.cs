/*
 * Provides the pooled scene object for an effect model. PrefabEffectPool creates or reuses an
 * instance and calls Init, and DoDestroy hands the instance back through the pool's Release. Init
 * either parents the object to the model's unit, placing it at a chosen unit point and watching
 * the unit's dispose event and Hidden trait, or leaves it at the root of the Fight scene. It then
 * activates the object, records StartTime and plays its sound. If the unit is disposed while
 * visible, the effect detaches and stays in world space; if the unit is hidden, the effect is
 * destroyed. Subclasses extend OnAwake, OnInit and OnRelease.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Closed version for effects whose model is plain M_Effect.
/// </summary>
public class PrefabEffect : PrefabEffect<M_Effect>
{
}

public class PrefabEffect<TEffectModel> : MonoBehaviour, IPrefabEffect, IMonoBehaviour, IDestroyable where TEffectModel : M_Effect
{
    protected Animator anim;

    UnityEngine.Transform IMonoBehaviour.transform => transform;
    UnityEngine.GameObject IMonoBehaviour.gameObject => gameObject;

    /// <summary>
    /// Only instances with an Animator go back onto the pool's stack; the pool destroys the others
    /// on release.
    /// </summary>
    bool IPrefabEffect.CouldBePooled => anim != null;
    M_Effect IPrefabEffect.Model => model;

    private PrefabEffectPool pool;
    protected TEffectModel model;
    [SerializeField] Transform[] frontTransforms;
    [SerializeField] Transform[] backTransforms;
    [SerializeField] bool disableRendering;
    [SerializeField] bool removeWhenUnitIsHidden = false;
    [SerializeField] int animationVariants = 0;
    public string effectSound;
    /// <summary>
    /// Set once in Awake as local positions: a small negative y for front transforms and a small
    /// positive y for back ones.
    /// </summary>
    static Vector3 frontPosition = new Vector3(0, -0.001f);
    static Vector3 backPosition = new Vector3(0, 0.001f);
    void IPrefabEffect.AssignToPool(PrefabEffectPool pool) => this.pool = pool;
    Renderer[] _renderers;
    public float StartTime { get; protected set; }
    Model.BeforeDisposeDelegate onBeforeDisposeDelegate;
    Action<bool> onHiddenDelegate;
    SubscriptionToken<Traits> hiddenSubscription;
    public bool DisableRendering => disableRendering;

    [SerializeField] UnitPoint mountPoint;

    void Awake()
    {
        anim = GetComponentInChildren<Animator>();
        // Includes inactive children, so renderers on disabled parts are toggled too.
        _renderers = GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < frontTransforms.Length; i++) {
            frontTransforms[i].localPosition = frontPosition;
        }
        for (int i = 0; i < backTransforms.Length; i++) {
            backTransforms[i].localPosition = backPosition;
        }
        // Created once and reused for every subscribe and unsubscribe across pooled reuses.
        onBeforeDisposeDelegate = OnBeforeUnitDispose;
        onHiddenDelegate = OnUnitHidden;

        OnAwake();
    }

    protected virtual void OnAwake()
    {
    }

    public void Init(M_Effect _model)
    {
        // Throws InvalidCastException if the model is not a TEffectModel.
        model = (TEffectModel)_model;
        if (_model.hasParent) {
            transform.parent = _model.unit.view.tr;
            // With a Default mount point, or a unit point that is not found, the effect uses the
            // unit's root position.
            _model.pos = mountPoint == UnitPoint.Default || !_model.unit.view.TryGetUnitPoint(mountPoint, out Transform point)
                ? _model.unit.view.tr.position : point.position;
            // Subscribed only for parented effects; Detach and DoDestroy remove it.
            _model.unit.OnBeforeDispose += onBeforeDisposeDelegate;
            hiddenSubscription = _model.unit.Get(M_Unit._traits).Cast<EnumObservable<Traits>>().Subscribe(Traits.Hidden, onHiddenDelegate);
        } else {
            transform.parent = null;
            // An unparented effect moves to the scene stored under "Fight" in Loader.scenes.
            UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(gameObject, Loader.scenes["Fight"]);
        }
        // For a parented effect, pos was just set to the mount point, so this places the effect
        // there.
        transform.position = _model.pos;

        _model.view = this;
        gameObject.SetActive(true);
        // StartTime is what the pool's CheckEffectOnUnit compares against.
        StartTime = MEC.Timing.LocalTime;
        // An invisible model keeps the object active but turns its renderers off.
        SetRenderersActive(!_model.isInvisible);
        if (animationVariants > 0) {
            // Picks a variant from 0 to animationVariants - 1; for example, 3 gives 0, 1 or 2.
            anim.SetInteger("variant", Global.rnd.Next(animationVariants));
        }
        PlaySound();
        OnInit();
    }

    protected virtual void OnInit()
    {
    }

    /// <summary>
    /// Leaves the effect playing in world space. It unhooks from the unit, stores the current world
    /// position in the model, and clears the unit and the parent. It uses model.unit and
    /// hiddenSubscription as Init set them for a parented effect.
    /// </summary>
    public void Detach()
    {
        model.unit.OnBeforeDispose -= onBeforeDisposeDelegate;
        hiddenSubscription.Unsubscribe();
        model.pos = transform.position;
        model.unit = null;
        transform.parent = null;
    }

    void OnUnitHidden(bool hidden)
    {
        if (!hidden)
            return;
        // Acts only when the unit becomes hidden and the prefab has removeWhenUnitIsHidden set.
        if (removeWhenUnitIsHidden) {
            DoDestroy();
        }
    }

    void OnBeforeUnitDispose(Model sender, ref bool declineDispose)
    {
        // A hidden unit takes the effect with it; otherwise the effect outlives the unit by
        // detaching. declineDispose is not changed.
        if (((M_Unit)sender).hidden)
            DoDestroy();
        else
            Detach();
    }

    public void DoDestroy()
    {
        // Does nothing without an active session, or once the effect is released and model is
        // null, so repeated calls are no-ops.
        if (!Global.Root.hasActiveSession)
            return;

        if (model == null)
            return;

        if (model.unit != null) {
            model.unit.OnBeforeDispose -= onBeforeDisposeDelegate;
        }
        hiddenSubscription.Unsubscribe();

        gameObject.SetActive(false);
        // The inactive object is parked under the pool's transform.
        transform.parent = pool.transform;

        StartTime = 0f;

        OnRelease();
        // This runs before model.Release and the reset below, because the pool reads model.address
        // and effect.Model.
        pool.Release(this, model.address);
        model.Release();

        // A null model marks the view as released for the next DoDestroy check.
        model = default;
    }

    protected virtual void OnRelease()
    {
    }

    void IPrefabEffect.ApplyAddons()
    {
        ApplyAddons();
    }

    /// <summary>
    /// Iterates backwards so that removing finished addons skips none. An addon stays in the list
    /// and applies on later calls until it reports IsFinished.
    /// </summary>
    protected void ApplyAddons()
    {
        if (model.addons.Count == 0)
            return;
        for (int i = model.addons.Count - 1; i >= 0; i--) {
            model.addons[i].Apply();
            if (model.addons[i].IsFinished)
                model.addons.RemoveAt(i);
        }
    }

    protected void SetRenderersActive(bool active)
    {
        for (int i = 0; i < _renderers.Length; i++) {
            Renderer r = _renderers[i];
            // Skips entries that fail the null check and renderers already in the requested state.
            if ((r?.Ref()) == null || r.enabled == active)
                continue;
            r.enabled = active;
        }
    }

    public void PlaySound(string sound = null)
    {
        // The argument takes precedence over the prefab's effectSound; nothing plays when both are
        // null.
        sound = sound ?? effectSound;
        if (sound != null)
            Services.SoundFX.PlayOneShot(model.pos, sound);
    }

    /// <summary>
    /// An active effect only receives the "end" trigger and is not released here. An inactive one
    /// is released at once.
    /// </summary>
    public void End()
    {
        if (gameObject.activeInHierarchy) {
            anim?.Ref()?.SetTrigger("end");
        } else {
            DoDestroy();
        }
    }

    public void SetTrigger(string trigger)
    {
        anim?.Ref()?.SetTrigger(trigger);
    }

    public void SetBool(string name, bool value)
    {
        anim?.Ref()?.SetBool(name, value);
    }

    public void SetInt(string name, int value)
    {
        anim?.Ref()?.SetInteger(name, value);
    }
    public void SetFloat(string name, float value)
    {
        anim?.Ref()?.SetFloat(name, value);
    }

    #region ANIMATION EVENTS
    /// <summary>
    /// eventID is ignored; every animation event applies the addons.
    /// </summary>
    public void AnimationEventCallback(int eventID)
    {
        ApplyAddons();
    }

    #endregion
}
