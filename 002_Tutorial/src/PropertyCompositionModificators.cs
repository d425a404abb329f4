/*
 * Three float modifier types that pass a decorated property composition and a float function
 * straight to PropertyCompositionModificator and add no behavior of their own; they differ only by
 * type name.
 */
using System;
using JetBrains.Annotations;

public class CastSpeedModificator : PropertyCompositionModificator<float> {
	public CastSpeedModificator([NotNull] IPropertyComposition<float> toDecorate, [NotNull] Func<float, float> modificator) : base(toDecorate, modificator) { }
}

public class ChanceModificator : PropertyCompositionModificator<float> {
	public ChanceModificator([NotNull] IPropertyComposition<float> toDecorate, [NotNull] Func<float, float> modificator) : base(toDecorate, modificator) {}
}

public class CooldownModificator : PropertyCompositionModificator<float> {
	public CooldownModificator([NotNull] IPropertyComposition<float> toDecorate, [NotNull] Func<float, float> modificator) : base(toDecorate, modificator) {}
}
