/// <summary>
/// Shop kinds, with None as the zero value.
/// </summary>
public enum ShopType
{
	None,
	Items,
	Humans,
	Food,
	Mutations
}
