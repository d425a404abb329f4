/// <summary>
/// Groups child statuses under one hidden status that has no tooltip, and forwards apply and remove
/// to each child's own controller. On restore, each child is re-registered to the pool, restored,
/// and detached from the unit without commit, so children exist only inside the group. The group
/// then attaches its own model again and runs Init manually.
/// </summary>
public class C_CombinedStatus<TStatusModel> : C_Status<TStatusModel> where TStatusModel : M_CombinedStatus, new()
{
	protected override string Name => "Combined";

	protected C_CombinedStatus() { }

	protected override void Restore()
	{
		base.Restore();

		var model = _model;
		CList<M_Status> children = model.children;
		for (int i = 0; i < children.Count; i++)
		{
			M_Status child = children[i];

			M_Status.RegisterToPool(child);
			child.CallController(
				(c, m) =>
				{
					c.Restore(m);
					c.DetachFromUnit(m, commit: false);
				}
			);
		}

		// Init reads _model, so the group's model is attached again after the child loop.
		Attach(model);
		Init(manual: true);
	}

	protected sealed override void Init() => Init(false);

	protected void Init(bool manual)
	{
		// Automatic Init skips a group that already has children, so only the manual call from
		// Restore re-initializes a filled group.
		if (_model.children.Count > 0 && !manual)
			return;

		base.Init();
		_model.hidden = true;
	}

	protected override C_Tooltip CreateTooltip(TStatusModel model) => null;

	protected override void ApplyStatus()
	{
		CList<M_Status> children = _model.children;
		for (int i = 0; i < children.Count; i++)
			children[i].CallController((c, m) => c.ApplyStatus(m));
	}

	protected override void RemoveStatus()
	{
		CList<M_Status> children = _model.children;
		for (int i = 0; i < children.Count; i++)
			children[i].CallController((c, m) => c.RemoveStatus(m));
	}
}
