/// <summary>
/// Silences the unit by setting the Silent trait flag while active and clearing it on removal.
/// </summary>
public class C_SilentStatus : C_Status<M_SilentStatus>
{
	protected override string Name => "Silent";
	protected override string Icon => "placeholder";

	protected C_SilentStatus() { }

	protected override void ApplyStatus() => _model.unit.traits |= Traits.Silent;

	protected override void RemoveStatus() => _model.unit.traits &= ~Traits.Silent;
}
