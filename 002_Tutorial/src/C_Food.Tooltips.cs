/*
 * Two tooltips share one M_Food. The hunger tooltip mirrors the movement flag, the hunger level
 * and the rounded armor and damage penalties, and the sacrifice tooltip shows the food gained per
 * sacrifice. Each sets its values once in InitParameters, then updates them through its
 * subscriptions and rebuilds after every change. The two use separate tooltip models on the food,
 * but because both derive from C_Tooltip<M_Food> they share its static build queue.
 */
using UnityEngine;

public class C_HungerTooltip : C_Tooltip<M_Food>
{
    public C_HungerTooltip(M_Food _model) : base("Hunger.Tooltip")
    {
        if (_model.tooltip == null)
            _model.tooltip = new M_Tooltip();
        model = _model.tooltip;
        Init(_model);
    }

    protected override void CreateSubscriptions(M_Food food)
    {
        food.Get(M_Food._canMove).Subscribe(canMove =>
        {
            model.parameters["canMove"] = canMove;
            Build();
        });

        food.Get(M_Food._hungerLevel).Subscribe(level =>
        {
            model.parameters["hungerLevel"] = level;
            Build();
        });

        food.Get(M_Food._armorPenalty).Subscribe(penalty =>
        {
            // Mathf.Round returns a whole-number float and sends halves to the even neighbour, so
            // 2.5 shows as 2 and 3.5 as 4.
            model.parameters["armorPenalty"] = Mathf.Round(penalty);
            Build();
        });

        food.Get(M_Food._damagePenalty).Subscribe(penalty =>
        {
            model.parameters["damagePenalty"] = Mathf.Round(penalty);
            Build();
        });
    }

    protected override void InitParameters(M_Food food)
    {
        model.parameters["canMove"] = food.canMove;
        model.parameters["hungerLevel"] = food.hungerLevel;
        model.parameters["armorPenalty"] = Mathf.Round(food.armorPenalty);
        model.parameters["damagePenalty"] = Mathf.Round(food.damagePenalty);
    }
}

public class C_SacrificeTooltip : C_Tooltip<M_Food>
{
    public C_SacrificeTooltip(M_Food _model) : base("Sacrifice.Tooltip")
    {
        // Uses sacrificeTooltip, not tooltip, so it does not overwrite the hunger tooltip's model.
        if (_model.sacrificeTooltip == null)
            _model.sacrificeTooltip = new M_Tooltip();
        model = _model.sacrificeTooltip;
        Init(_model);
    }

    protected override void CreateSubscriptions(M_Food food)
    {
        food.Get(M_Food._foodPerSacrifice).Subscribe(foodPerSacrifice =>
        {
            model.parameters["amount"] = foodPerSacrifice;
            Build();
        });
    }

    protected override void InitParameters(M_Food food)
    {
        model.parameters["amount"] = food.foodPerSacrifice;
    }
}
