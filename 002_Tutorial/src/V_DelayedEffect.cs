/*
 * Base view for effects that wait before showing. OnInit stops the animator and clears every child
 * sprite; Update later re-enables the animator and plays delayedEffectSound once EnableCondition
 * holds. Subclasses supply EnableCondition and may override AbortCondition, which is checked only
 * at that moment.
 */
using UnityEngine;

public abstract class V_DelayedEffect<TEffectModel> : PrefabEffect<TEffectModel> where TEffectModel : M_DelayedEffect
{
    private SpriteRenderer[] srs;

    public string delayedEffectSound;
    protected abstract bool EnableCondition { get; }
    protected virtual bool AbortCondition => false;

    #region Overrides
    #region Control flow
    protected override void OnAwake()
    {
        base.OnAwake();
        srs = GetComponentsInChildren<SpriteRenderer>();
    }

    protected override void OnInit()
    {
        base.OnInit();
        this.anim.enabled = false;
        for (int i = 0; i < srs.Length; i++)
        {
            srs[i].sprite = null;
        }
    }
    
    void Update()
    {
        // A disposed or dead unit destroys the effect whether or not it has been enabled yet.
        if (model.unit.disposed || model.unit.dead)
        {
            DoDestroy();
            return;
        }

        // model.isEnabled makes the switch happen once; after that, Update only watches for unit
        // death.
        if (model.isEnabled)
            return;

        if (EnableCondition)
        {
            if (AbortCondition)
            {
                DoDestroy();
                return;
            }

            model.isEnabled = true;
            this.anim.enabled = true;

            PlaySound(delayedEffectSound);
        }
    }
    #endregion
    #endregion
}
