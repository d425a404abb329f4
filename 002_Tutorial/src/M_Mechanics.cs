/*
 * Class-skill models: a class skill whose group property is created with link set to true, and a
 * dodge variant that adds a reactive dodged flag.
 */
#region Mechanics
public class M_CSkill : M_Action
{
    public static ModelProperty<M_CSGroup> _csGroup = new() { link = true };
    public M_CSGroup csGroup { get { return _csGroup.Get(this); } set { _csGroup.Set(this, value); } }
}

public class M_DodgeCSkill : M_CSkill
{
    public static ReactiveProperty<bool> _dodged = new();
    public bool dodged { get { return _dodged.Get(this); } set { _dodged.Set(this, value); } }
}
#endregion
