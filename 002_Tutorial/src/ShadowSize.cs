/// <summary>
/// Shadow sizes, ranging from S to XL.
/// </summary>
public enum ShadowSize
{
    S,
    S2,
    M,
    M_S,
    L,
    XL
}
