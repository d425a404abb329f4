/*
 * Grenade projectile view that uses ProjectileGrenadeStrategy by default. On init, it writes its
 * height and the model's start position into the model's GrenadeProjectileState for the strategy's
 * calculations.
 */
using System;
using UnityEngine;

public class V_ProjectileGrenade : V_Projectile
{
    public float height = 0.5f;

    #region Overrides
    protected override Type DefaultStrategyType => typeof(ProjectileGrenadeStrategy);

    #region Control flow
    protected override void OnInit()
    {
        base.OnInit();
        
        var gpm = model.GetState<GrenadeProjectileState>();

        gpm.maxHeight = height;

        // We need to retain the original position for the calculations
        gpm.originalPosition = model.startPosition;        
    }
    #endregion
    #endregion
}
