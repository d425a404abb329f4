/// <summary>
/// Lighting state for visuals: a reactive global light intensity whose descriptor is constructed
/// with -100, and a flag to turn off the room light.
/// </summary>
public class M_Visuals : Model
{
    public static ReactiveProperty<float> _globalLightIntensity = new(-100);

    public float globalLightIntensity { get { return _globalLightIntensity.Get(this); } set { _globalLightIntensity.Set(this, value); } }

    public static ReactiveProperty<bool> _turnOffRoomLight = new();
    public bool turnOffRoomLight { get { return _turnOffRoomLight.Get(this); } set { _turnOffRoomLight.Set(this, value); } }
}
