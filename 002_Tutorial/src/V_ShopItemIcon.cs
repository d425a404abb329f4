using UnityEngine;

/// <summary>
/// Icon of a shop slot. Hovering an active slot lifts the icon and shows its hover outline;
/// ending the hover lowers it again, at once when instant (the slot was deactivated).
/// </summary>
public class V_ShopItemIcon : MonoBehaviour
{
    #region Editor Properties
    [SerializeField] private GameObject hover;
    [SerializeField] private float lift = 2f;
    [SerializeField] private float liftSpeed = 24f;
    #endregion

    private Vector3 restPosition;
    private float offset;
    private float targetOffset;

    private void Awake()
    {
        restPosition = transform.localPosition;
        if (hover != null)
            hover.SetActive(false);
    }

    /// <summary>
    /// Only an active slot reacts: an inactive one is shown but cannot be bought.
    /// </summary>
    public void StartHover(bool active)
    {
        if (!active)
            return;
        targetOffset = lift;
        if (hover != null)
            hover.SetActive(true);
    }

    public void EndHover(bool instant)
    {
        targetOffset = 0f;
        if (hover != null)
            hover.SetActive(false);
        if (instant)
            SetOffset(0f);
    }

    private void Update()
    {
        if (offset != targetOffset)
            SetOffset(Mathf.MoveTowards(offset, targetOffset, liftSpeed * Time.unscaledDeltaTime));
    }

    private void SetOffset(float value)
    {
        offset = value;
        // Whole pixels only, so the sprite stays crisp while it moves.
        transform.localPosition = restPosition + Vector3.up * Mathf.Round(offset);
    }
}
