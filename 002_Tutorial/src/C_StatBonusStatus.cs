/// <summary>
/// Base class for stat bonuses. Init stamps the subclass's Stat on the model before the base setup,
/// and tooltips use the stat-bonus variant.
/// </summary>
public abstract class C_StatBonusStatus<TStatusModel> : C_Status<TStatusModel> where TStatusModel : M_StatBonusStatus, new()
{
	protected abstract Stat Stat { get; }

	protected override void Init()
	{
		_model.stat = Stat;
		base.Init();
	}

	protected override C_Tooltip CreateTooltip(TStatusModel model) => new C_StatBonusStatusTooltip(model);
}
