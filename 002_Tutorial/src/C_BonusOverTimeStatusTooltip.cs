/*
 * Keeps a bonus-over-time status's tooltip parameters in step with the status. The constructor
 * reuses the tooltip stored on the status, or creates one, and passes the status to the base Init.
 * InitParameters seeds five keys from current values. Each subscription then overwrites one key
 * when its property changes and calls Build.
 */
using System;

public class C_BonusOverTimeStatusTooltip : C_Tooltip<M_BonusOverTimeStatus>
{
    public C_BonusOverTimeStatusTooltip(M_BonusOverTimeStatus _model) : base("Statuses.OverTimeBonus")
    {
        if (_model.tooltip == null)
        {
            _model.tooltip = new M_Tooltip();
        }

        // The tooltip lives on the status itself, so any later controller for the same status
        // shares and rewrites these same parameters.
        model = _model.tooltip;
        Init(_model);
    }

    protected override void CreateSubscriptions(M_BonusOverTimeStatus _model)
    {
        _model.Get(M_Status._source).Subscribe(_source =>
        {
            model.parameters["source"] = _source;
            Build();
        });

        _model.Get(M_BonusOverTimeStatus._stat).Subscribe(_stat =>
        {
            model.parameters["stat"] = _stat;
            Build();
        });

        _model.Get(M_BonusOverTimeStatus._value).Subscribe(_value =>
        {
            model.parameters["value"] = _value;
            Build();
        });
        
        _model.Get(M_BonusOverTimeStatus._percentage).Subscribe(_percentage =>
        {
            model.parameters["percentage"] = _percentage;
            Build();
        });
        
        // The tick timer is stored under the key "timer", not under the property's own name.
        _model.Get(M_OverTimeStatus._tickTimer).Subscribe(_tickTimer =>
        {
            model.parameters["timer"] = _tickTimer;
            Build();
        });
    }

    /// <summary>
    /// Uses the same keys the subscriptions write to, so a change overwrites the seeded entry
    /// instead of adding a new one.
    /// </summary>
    protected override void InitParameters(M_BonusOverTimeStatus _model)
    {
        model.parameters["stat"] = _model.stat;
        model.parameters["percentage"] = _model.percentage;
        model.parameters["value"] = _model.value;
        model.parameters["source"] = _model.source;
        model.parameters["timer"] = _model.tickTimer;
    }
}
