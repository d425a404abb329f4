/*
 * Attack models: a multi-shot attack with reactive number and count values, and an alternating
 * attack that inherits both unchanged.
 */
#region Attacks
public class M_MultiShotAttack : M_DefaultAttack
{
    public static ReactiveProperty<int> _number = new();
    public static ReactiveProperty<int> _count = new();
    public int number { get { return _number.Get(this); } set { _number.Set(this, value); } }
    public int count { get { return _count.Get(this); } set { _count.Set(this, value); } }
}
public class M_AlternatingAttack : M_MultiShotAttack
{
}
#endregion
