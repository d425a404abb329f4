/// <summary>
/// Named points on a unit, such as its health bar or contact point.
/// </summary>
public enum UnitPoint {
    Default,
    HealthBar,
    Contact,
    ProjectileOrigins,
    AboveHead,
    OnTheRight
}
