/// <summary>
/// Marker for components a Navigable can press, release and interact with. The work is done by an
/// IInteractor: the component itself when it implements one, otherwise the controller that
/// ControllerPool holds for its type.
/// </summary>
public interface IInteractable
{
}
