/*
 * Shows the item shop's upgrade cost in the upgrade tooltip, which is created once and stored on
 * the shop; the "cost" key is seeded from upgradeCost and refreshed, with a rebuild, on each
 * change.
 */
using System;

public class C_UpgradeTooltip : C_Tooltip<M_ItemShop>
{
    public C_UpgradeTooltip(M_ItemShop _model) : base("Upgrade.Tooltip")
    {
        if (_model.upgradeTooltip == null)
        {
            _model.upgradeTooltip = new M_Tooltip();
        }
        model = _model.upgradeTooltip;
        Init(_model);
    }
    
    protected override void CreateSubscriptions(M_ItemShop _model)
    {
        _model.Get(M_ItemShop._upgradeCost).Subscribe(cost =>
        {
            model.parameters["cost"] = cost;
            Build();
        });
    }
    
    protected override void InitParameters(M_ItemShop _model)
    {
        model.parameters["cost"] = _model.upgradeCost;
    }
}
