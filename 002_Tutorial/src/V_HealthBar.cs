using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bar of one unit, taken from V_HealthBars: fills follow the unit's health and mana fractions,
/// and Move keeps the bar over the unit's HealthBar point. A unit that is gone releases its bar.
/// </summary>
public class V_HealthBar : MonoBehaviour
{
    #region Editor Properties
    [SerializeField] private Image health;
    [SerializeField] private Image mana;
    [SerializeField] private GameObject level;
    [SerializeField] private TMP_Text levelText;
    #endregion

    private V_Unit view;
    private M_Unit model;
    private V_HealthBars bars;
    private Transform point;
    /// <summary>
    /// Kept from Init, so Release returns the bar to the pool it was taken from even if the unit's
    /// size changed since.
    /// </summary>
    private bool big;
    private Vector3 lastPosition;

    private SubscriptionToken healthSub, maxHealthSub, manaSub, maxManaSub, levelSub;
    private Observable<float>.ValueDelegate onHealth, onMana;
    private Observable<int>.ValueDelegate onLevel;

    public void Init(V_Unit _view, M_Unit _model, V_HealthBars _bars)
    {
        view = _view;
        model = _model;
        bars = _bars;
        big = model.cellSize > 1;
        point = view.TryGetUnitPoint(UnitPoint.HealthBar, out var p) ? p : view.tr;

        if (onHealth == null)
        {
            onHealth = _ => RenderHealth();
            onMana = _ => RenderMana();
            onLevel = RenderLevel;
        }
        healthSub = model.Get(M_Unit._health).Subscribe(onHealth);
        maxHealthSub = model.Get(M_Unit._totalMaxHealth).Subscribe(onHealth);
        manaSub = model.Get(M_Unit._mana).Subscribe(onMana);
        maxManaSub = model.Get(M_Unit._totalMaxMana).Subscribe(onMana);
        levelSub = model.Get(M_Unit._level).Subscribe(onLevel);

        RenderHealth();
        RenderMana();
        RenderLevel(model.level);
        gameObject.SetActive(true);
        Move(true);
    }

    public void ShowLevel(bool show)
    {
        if (level != null)
            level.SetActive(show);
    }

    /// <summary>
    /// Follows the unit; without force the position is only written when the unit moved. The bar
    /// hides while its unit is hidden, and releases itself once the unit is disposed or destroyed.
    /// </summary>
    public void Move(bool force)
    {
        if (model == null)
            return;
        if (model.disposed || view == null || view.model != model)
        {
            if (view != null && view.healthBar == this)
                view.healthBar = null;
            Release();
            return;
        }

        var shown = view.gameObject.activeInHierarchy;
        if (gameObject.activeSelf != shown)
            gameObject.SetActive(shown);

        var pos = point.position;
        // Whole units, so the bar lands on whole pixels.
        pos.x = Mathf.Round(pos.x);
        pos.y = Mathf.Round(pos.y);
        if (!force && pos == lastPosition)
            return;
        lastPosition = pos;
        transform.position = pos;
    }

    public void Release()
    {
        if (model == null)
            return;
        SubscriptionToken.Unsubscribe(healthSub, maxHealthSub, manaSub, maxManaSub, levelSub);
        healthSub = maxHealthSub = manaSub = maxManaSub = levelSub = default;
        model = null;
        view = null;
        point = null;
        if (this != null)
            gameObject.SetActive(false);
        bars.Release(this, big);
    }

    private void RenderHealth()
    {
        if (health != null)
            health.fillAmount = Fraction(model.health, model.totalMaxHealth);
    }

    private void RenderMana()
    {
        if (mana == null)
            return;
        // Units without mana show no mana bar.
        var hasMana = model.totalMaxMana > 0;
        if (mana.gameObject.activeSelf != hasMana)
            mana.gameObject.SetActive(hasMana);
        mana.fillAmount = Fraction(model.mana, model.totalMaxMana);
    }

    private void RenderLevel(int value)
    {
        if (levelText != null)
            levelText.text = value.ToString();
    }

    private static float Fraction(float value, float max) => max > 0 ? Mathf.Clamp01(value / max) : 0f;
}
