/// <summary>
/// Marker for INavigable parts that react to focus whatever the input device: Navigable calls
/// their NavigateTo under the mouse too, where the other parts react only from a joystick up.
/// </summary>
public interface IDeviceIgnore
{
}
