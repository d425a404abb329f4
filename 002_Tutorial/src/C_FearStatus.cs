/// <summary>
/// Makes the unit fearful by setting the Fearful trait flag while active and clearing it on
/// removal.
/// </summary>
public class C_FearStatus : C_Status<M_FearStatus>
{
	protected override string Name => "Fear";
	protected override string Icon => "fear";

	protected C_FearStatus() { }

	protected override void ApplyStatus() => _model.unit.traits |= Traits.Fearful;

	protected override void RemoveStatus() => _model.unit.traits &= ~Traits.Fearful;
}
