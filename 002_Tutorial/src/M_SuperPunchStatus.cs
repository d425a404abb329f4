/// <summary>
/// Status carrying a float multiplier, mult, which base Release leaves untouched.
/// </summary>
public class M_SuperPunchStatus : M_Status
{
    public float mult;
}
