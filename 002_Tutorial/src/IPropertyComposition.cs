/// <summary>
/// Reads and writes properties by type; the generic form adds a compositor and a composite property
/// value.
/// </summary>
public interface IPropertyComposition {
	TProperty Get<TProperty>();

	void Set<TProperty>(TProperty value);
}

public interface IPropertyComposition<TProperty> : IPropertyComposition {
	IPropertyCompositor<TProperty> Compositor { get; }

	TProperty compositeProperty { get; set; }
}
