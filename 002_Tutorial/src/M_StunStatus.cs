/// <summary>
/// Adds no fields; Get&lt;M_StunStatus&gt; keeps it in its own stack.
/// </summary>
public class M_StunStatus : M_Status {
}
