/*
 * Multi-shot attack with its own behaviour-tree name that plays an attack, an attack-parts and a
 * recovery clip, and leaves all shot handling to its base.
 */
using Newtonsoft.Json.Linq;

public class C_AlternatingAttack : C_MultiShotAttack
{
	//property

	public override string BTName => "NC-AlternatingAttack";

	public override string[] animationNames => _animationNames;

	//construct

	public C_AlternatingAttack(M_MultiShotAttack model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
	}

	public C_AlternatingAttack(M_MultiShotAttack model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	private static readonly string[] _animationNames =
	{
		"attack",
		"attack-parts",
		"recovery"
	};
}
