/*
 * Status that holds a list of linked units and a float share, and Release clears both.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class M_SpiritLinkStatus : M_Status
{
	/// <summary>
	/// Set with link = true; Release only clears this list, whereas M_CombinedStatus disposes its
	/// children.
	/// </summary>
	public static ModelPropertyList<M_Unit> _linkedUnits = new ModelPropertyList<M_Unit>() { link = true };

	public CList<M_Unit> linkedUnits
	{
		get => _linkedUnits.Get(this);
		set => _linkedUnits.Set(this, value);
	}

	public static ReactiveProperty<float> _share = new ReactiveProperty<float>();

	public float share
	{
		get => _share.Get(this);
		set => _share.Set(this, value);
	}

	protected override void Release()
	{
		base.Release();
		linkedUnits.Clear();
		share = 0f;
	}
}
