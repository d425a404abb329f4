/// <summary>
/// Marker for controllers kept by ControllerPool: one pooled instance per controller type, looked
/// up by the type of the model or view it serves. The members live on the derived interfaces
/// (IC_Status, IControllerAdapter, IInteractor, IAltNavigator ...).
/// </summary>
public interface IController
{
}
