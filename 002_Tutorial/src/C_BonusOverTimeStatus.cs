/// <summary>
/// Base for over-time statuses that change one stat. Each subclass names its Stat, Init writes it
/// to the model before the base init runs, and the tooltip is the bonus-over-time tooltip.
/// </summary>
public abstract class C_BonusOverTimeStatus<TStatusModel> : C_OverTimeStatus<TStatusModel> where TStatusModel : M_BonusOverTimeStatus, new() {
	protected override string Name  => "BonusOverTime";
	protected abstract Stat   Stat  { get; }

	protected C_BonusOverTimeStatus() : base() {}
	
	protected override void Init() {
		_model.stat = Stat;
		base.Init();
	}
	
	protected override C_Tooltip CreateTooltip(TStatusModel model) {
		return new C_BonusOverTimeStatusTooltip(model);
	}
}
