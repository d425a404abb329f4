/*
 * Player model holding a controller reference and the currently selected unit.
 */
using Newtonsoft.Json;

public class M_Player : Model
{
    [JsonIgnore]
    public C_Player controller;

    /// <summary>
    /// This descriptor sets link = true, unlike M_Session's own child models.
    /// </summary>
    public static ModelProperty<M_Unit> _selected = new ModelProperty<M_Unit>() { link = true };
    public M_Unit selected
    {
        get => _selected.Get(this);
        set => _selected.Set(this, value);
    }
}
