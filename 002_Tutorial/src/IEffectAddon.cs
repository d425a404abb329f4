/// <summary>
/// An effect addon that is set up from its effect model through Init.
/// </summary>
public interface IEffectAddon {
    void Init(M_Effect effect);
}
