/*
 * Adds a typed item list to the base shop for one item model type.
 */
using Newtonsoft.Json;

public class M_Shop<TShopItem> : M_Shop
    where TShopItem : Model
{
    /// <summary>
    /// Static fields in a generic class exist once per closed type, so M_Shop&lt;M_Item&gt; and
    /// M_Shop&lt;M_Mutation&gt; each get their own descriptor. link is true only for mutations.
    /// </summary>
    public static ModelPropertyList<TShopItem> _items = new ModelPropertyList<TShopItem>()
        { link = typeof(TShopItem) == typeof(M_Mutation) };
    public CList<TShopItem> items
    {
        get => _items.Get(this);
        set => _items.Set(this, value);
    }
}
