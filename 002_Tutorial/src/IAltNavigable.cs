/// <summary>
/// Marker for components that take directional input themselves (a slider, the unit layout's
/// cursor) before focus moves on. Navigable hands each direction to its IAltNavigator: the
/// component itself when it implements one, otherwise the pooled controller for its type.
/// </summary>
public interface IAltNavigable
{
}
