/*
 * Mirrors a stat-bonus status into its tooltip. The tooltip is kept on the status and created on
 * first use. Source, stat, value and percentage are seeded from the status. A later change to any
 * one of them overwrites its key and rebuilds the text.
 */
using System;

public class C_StatBonusStatusTooltip : C_Tooltip<M_StatBonusStatus>
{
    public C_StatBonusStatusTooltip(M_StatBonusStatus _model) : base("Statuses.StatBonus")
    {
        if (_model.tooltip == null)
        {
            _model.tooltip = new M_Tooltip();
        }

        model = _model.tooltip;
        Init(_model);
    }

    protected override void CreateSubscriptions(M_StatBonusStatus _model)
    {
        _model.Get(M_Status._source).Subscribe(_source =>
        {
            model.parameters["source"] = _source;
            Build();
        });

        _model.Get(M_StatBonusStatus._stat).Subscribe(_stat =>
        {
            model.parameters["stat"] = _stat;
            Build();
        });

        _model.Get(M_StatBonusStatus._value).Subscribe(_value =>
        {
            model.parameters["value"] = _value;
            Build();
        });
        
        _model.Get(M_StatBonusStatus._percentage).Subscribe(_percentage =>
        {
            model.parameters["percentage"] = _percentage;
            Build();
        });
    }

    /// <summary>
    /// Same keys as the subscriptions, so each change simply replaces the seeded entry.
    /// </summary>
    protected override void InitParameters(M_StatBonusStatus _model)
    {
        model.parameters["stat"] = _model.stat;
        model.parameters["percentage"] = _model.percentage;
        model.parameters["value"] = _model.value;
        model.parameters["source"] = _model.source;
    }
}
