/*
 * Eases projectile speed from startSpeed toward endSpeed over easeDuration of flight time,
 * recomputing it after each base Update has advanced model.time.
 */
using UnityEngine;

public class V_ProjectileEased : V_Projectile
{
    public float startSpeed = 100f;
    public float endSpeed = 20f;
    public float easeDuration = 0.5f;
    public Easing easing = Easing.OutCirc;

    protected override void OnInit()
    {
        base.OnInit();

        model.currentSpeed = EasingUtils.ApplySpeedBased(easing, model.time, startSpeed, endSpeed, easeDuration);
    }

    protected override void Update()
    {
        base.Update();

        model.currentSpeed = EasingUtils.ApplySpeedBased(easing, model.time, startSpeed, endSpeed, easeDuration);
    }
}
