/// <summary>
/// Holds root-level triggers; foodWarning is write-only, set through its static descriptor.
/// </summary>
public class M_RootTriggers : Model
{
    public static TriggerProperty _foodWarning = new();
    public bool foodWarning { set { _foodWarning.Set(this, value); } }
}
