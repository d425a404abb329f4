/// <summary>
/// Something with a chance value, stored as a float.
/// </summary>
public interface IProbable {
    float chance { get; set; }
}
