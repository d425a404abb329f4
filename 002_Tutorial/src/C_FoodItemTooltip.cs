/*
 * Builds the buy-food tooltip for one food shop entry, chosen by index, from that entry's size and
 * cost; the values are read once and no subscriptions are made.
 */
using System;

public class C_FoodItemTooltip : C_Tooltip<M_FoodShop>
{
    private int index;

    public C_FoodItemTooltip(M_FoodShop _model, int _index) : base("Shop.BuyFood")
    {
        index = _index;
        if (_model.tooltips == null)
        {
            _model.tooltips = new CList<M_Tooltip>();
        }

        // Appends at most one tooltip, so indexes are expected in order; with Count 2, index 2
        // adds the third entry and reads it back.
        if (_index >= _model.tooltips.Count)
        {
            _model.tooltips.Add(new M_Tooltip());
        }

        model = _model.tooltips[index];
        Init(_model);
    }
    
    protected override void CreateSubscriptions(M_FoodShop food)
    {
        
    }
    
    protected override void InitParameters(M_FoodShop food)
    {
        model.parameters["amount"] = food.sizes[index];
        model.parameters["cost"] = food.costs[index];
    }
}
