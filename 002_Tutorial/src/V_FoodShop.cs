/*
 * Numbers each food pack under the grid layout by its child order when the object wakes, and sends
 * the navigator a back command for Shop when the object is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class V_FoodShop : MonoBehaviour
{
    V_ShopFoodPack[] items;
    void Awake()
    {
        var grid = GetComponentInChildren<GridLayoutGroup>();
        items = grid.GetComponentsInChildren<V_ShopFoodPack>();
        PopulateItems();
    }

    void PopulateItems()
    {
        for (int i = 0; i < items.Length; i++)
        {
            var item = items[i];
            item.index = i;
            Utils.SetReactiveIds(item, i);
        }
    }

    void OnDisable()
    {
        Services.Navigator.Command("back", "Shop");
    }
}
