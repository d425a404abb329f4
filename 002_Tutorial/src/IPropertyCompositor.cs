/*
 * Embeds compositions into a Property or extracts them from it. Each method takes a function that
 * receives the compositor and a composition and returns a composition.
 */
using System;

public interface IPropertyCompositor<TProperty> {
	void EmbedComposition(Property<TProperty> property, Func<IPropertyCompositor<TProperty>, IPropertyComposition<TProperty>, IPropertyComposition<TProperty>> construction);

	void ExtractComposition(Property<TProperty> property, Func<IPropertyCompositor<TProperty>, IPropertyComposition<TProperty>, IPropertyComposition<TProperty>> deconstruction);
}
