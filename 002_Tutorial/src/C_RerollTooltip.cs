/*
 * Keeps the shop's reroll tooltip showing the current roll cost: the tooltip is created once and
 * kept on the shop, seeded from rollCost, and rebuilt on every change to it.
 */
using System;

public class C_RerollTooltip : C_Tooltip<M_Shop>
{
    public C_RerollTooltip(M_Shop _model) : base("Reroll.Tooltip")
    {
        if (_model.rerollTooltip == null)
        {
            _model.rerollTooltip = new M_Tooltip();
        }
        model = _model.rerollTooltip;
        Init(_model);
    }
    
    protected override void CreateSubscriptions(M_Shop _model)
    {
        _model.Get(M_Shop._rollCost).Subscribe(cost =>
        {
            model.parameters["cost"] = cost;
            Build();
        });
    }
    
    protected override void InitParameters(M_Shop _model)
    {
        model.parameters["cost"] = _model.rollCost;
    }
}
