/*
 * Items container: a reactive list of item models, with the controller and view left out of JSON.
 */
using Newtonsoft.Json;


public class M_Items : Model
{
    // Список состояний
    [JsonIgnore] public C_Items         controller;
    [JsonIgnore] public V_Items         view;
    public static ModelPropertyList<M_Item> _items = new ModelPropertyList<M_Item>();
    public CList<M_Item> items { get => _items.Get(this); set => _items.Set(this, value); }
}
