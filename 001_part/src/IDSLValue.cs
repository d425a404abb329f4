/// <summary>
/// Read-only value source; the covariant out T lets an IDSLValue&lt;string&gt; serve as an
/// IDSLValue&lt;object&gt;.
/// </summary>
public interface IDSLValue<out T>
{
	T GetValue();

}
