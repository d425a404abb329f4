/// <summary>
/// Plain class outside the Model property scheme, pairing a mutation with a clicked flag.
/// </summary>
public class M_Shrine
{
    public M_Mutation mutation;
    public bool isClicked;
}
