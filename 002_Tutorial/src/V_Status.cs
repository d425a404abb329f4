/*
 * Shows one status as a pooled icon with a radial timer. V_Statuses calls Setup once per instance,
 * then Init for each status it displays. statusToShow supplies the icon and tooltip, while
 * statusToTime supplies the active flag and timer values; the two differ for children of a
 * combined status. The view hides while the timed status is inactive, and before that status is
 * disposed it clears its subscriptions and returns itself to the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class V_Status : MonoBehaviour
{
    /// <summary>
    /// Filled by V_Statuses.Preload and keyed by icon base name: one map gives the full sprite
    /// name, the other the timer suffix.
    /// </summary>
    public static Dictionary<string, string> iconNames, timerNames;
    private V_Statuses pool;
    /// <summary>
    /// False before Init, after Clear and after destruction, so late callbacks do nothing.
    /// </summary>
    private bool valid = false;
    private M_Status status;
    private SubscriptionToken activeSubscription, iconSubscription, timeRemainingSubscription, timeAmountSubscription;
    private Observable<bool>.ValueDelegate activeDelegate;
    private Observable<float>.ValueDelegate timeRemainingDelegate, timeAmountDelegate;
    private Observable<string>.ValueDelegate iconDelegate;

    #region Editor Properties
    [SerializeField] private ReactiveSubAddressableImage rIcon;
    [SerializeField] private ReactiveSubAddressableImage rTimer;
    [SerializeField] private Image imgTimer;
    [SerializeField] private Tooltip tooltip;
    #endregion

    public void Setup(V_Statuses pool)
    {
        this.pool = pool;
        activeDelegate = OnActive;
        timeRemainingDelegate = OnTimeRemaining;
        timeAmountDelegate = OnTimeAmount;
        iconDelegate = OnIconChanged;
    }

    public void Init(M_Status statusToShow, M_Status statusToTime)
    {
        valid = true;
        iconSubscription = statusToShow.Get<string>(M_Status._icon).Subscribe(iconDelegate);
        OnIconChanged(statusToShow.icon);
        tooltip.Attach(statusToShow.tooltip);
        status = statusToTime;
        activeSubscription = status.Get<bool>(M_Status._active).Subscribe(activeDelegate);
        status.OnBeforeDispose += OnBeforeDispose;
        OnActive(status.active);
    }

    private void OnActive(bool active)
    {
        if (!valid)
            return;
        if (active)
            CreateTimerSubscriptions();
        gameObject.SetActive(active);
    }

    private void OnIconChanged(string iconName)
    {
        // Null or unknown names fall back to the placeholder key, which must exist in both maps or
        // the indexing throws.
        if (iconName == null || !iconNames.ContainsKey(iconName))
            iconName = "placeholder";
        rIcon.Render(iconNames[iconName]);
        rTimer.Render(timerNames[iconName]);
    }

    private void CreateTimerSubscriptions()
    {
        // Skips subscribing when the amount token already reports valid, so repeated activations
        // reuse the existing pair.
        if (!timeAmountSubscription.valid)
        {
            timeAmountSubscription = status.Get<float>(M_Status._timeAmount).Subscribe(timeAmountDelegate);
            timeRemainingSubscription = status.Get<float>(M_Status._timeRemaining).Subscribe(timeRemainingDelegate);

        }
        RenderTimer(status.timeAmount, status.timeRemaining);
    }

    private void OnTimeAmount(float timeAmount)
    {
        RenderTimer(timeAmount, status.timeRemaining);
    }

    private void OnTimeRemaining(float timeRemaining)
    {
        RenderTimer(status.timeAmount, timeRemaining);
    }

    private void RenderTimer(float timeAmount, float timeRemaining)
    {
        // A non-positive amount would divide by zero, so the fill is left unchanged; otherwise 3
        // seconds left of 12 gives a fill of 0.25.
        if (timeAmount <= 0)
            return;
        imgTimer.fillAmount = timeRemaining / timeAmount;
    }

    public void Clear()
    {
        if (!valid)
            return;
        valid = false;
        activeSubscription.Unsubscribe();
        iconSubscription.Unsubscribe();
        timeAmountSubscription.Unsubscribe();
        timeRemainingSubscription.Unsubscribe();
        gameObject.SetActive(false);
        // Resets the fill to full so a reused view starts from a whole timer.
        imgTimer.fillAmount = 1;
        if(status != null)
            status.OnBeforeDispose -= OnBeforeDispose;
        status = null;
    }

    private void OnBeforeDispose(Model status, ref bool decline)
    {
        Clear();
        pool.Release(this, (M_Status)status);
    }

    private void OnDestroy()
    {
        valid = false;
    }
}
