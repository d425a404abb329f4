/*
 * Changes the unit's group cast speed by wrapping the cast-speed property of its csGroup in a
 * CastSpeedModificator. Init registers Composite with that compositor. Modify then scales or
 * offsets the underlying speed and never returns a value below zero.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class C_CastSpeedSkill
	: C_PassiveSkill<M_CastSpeedSkill>
{
	protected IPropertyCompositor<float> _compositor;

	public C_CastSpeedSkill(M_CastSpeedSkill _model, M_Unit _unit, JObject parameters = null)
		: base(_model, _unit, parameters)
	{
	}

	public C_CastSpeedSkill(M_CastSpeedSkill _model, M_Unit _unit, bool fromSave)
		: base(_model, _unit, fromSave)
	{
	}


	protected override void Init()
	{
		base.Init();

		// Only group casting is supported; any other setting makes initialization throw.
		if (model.groupCast == false)
			throw new System.NotImplementedException(
				"Please contact someone if you want to use it such way"
			);

		_compositor = unit.csGroup;

		// A unit without a csGroup gets no effect from this skill.
		if (_compositor == null)
			return;

		_compositor.EmbedComposition(
			M_BaseCSGroup._castSpeed,
			Composite
		);
	}


	float Modify(float speed)
	{
		// In percent mode, value 20 on speed 2 gives 1.2 × 2 = 2.4. In flat mode the value is
		// added, so −3 on speed 2 gives −1, clamped to 0.
		return Mathf.Max(0,
			model.percentage
				? (1f + model.value / 100f) * speed
				: speed + model.value
		);
	}


	IPropertyComposition<float> Composite(
		IPropertyCompositor<float> compositor,
		IPropertyComposition<float> composition
	)
	{
		// If a CastSpeedModificator is already in the decorator chain, the composition is returned
		// unchanged and no second wrapper is added.
		if (composition is IDecorator<IPropertyComposition<float>> decorator
			&& decorator.HasDecorator<CastSpeedModificator, IPropertyComposition<float>>()
		)
		{
			return composition;
		}

		var modifier = new CastSpeedModificator(composition, Modify);

		return modifier;
	}


	IPropertyComposition<float> Decomposite(
		IPropertyCompositor<float> compositor,
		IPropertyComposition<float> composition
	)
	{
		// Expects the composition to implement IDecorator, otherwise the cast throws.
		return ((IDecorator<IPropertyComposition<float>>)composition)
			.RemoveDecorator<CastSpeedModificator, IPropertyComposition<float>>();
	}
}
