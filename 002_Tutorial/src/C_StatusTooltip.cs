/*
 * Drives the status description tooltip from a status's name and source. The tooltip is created
 * once and kept on the status, and both keys are seeded up front. A change to either property
 * rewrites its key and rebuilds the text.
 */
using System;

public class C_StatusTooltip : C_Tooltip<M_Status>
{
    public C_StatusTooltip(M_Status _model) : base("Statuses.Description")
    {
        if (_model.tooltip == null)
        {
            _model.tooltip = new M_Tooltip();
        }

        model = _model.tooltip;
        Init(_model);
    }

    protected override void CreateSubscriptions(M_Status _model)
    {
        _model.Get(M_Status._name).Subscribe(_name =>
        {
            model.parameters["name"] = _name;
            Build();
        });

        _model.Get(M_Status._source).Subscribe(_source =>
        {
            model.parameters["source"] = _source;
            Build();
        });
    }

    protected override void InitParameters(M_Status _model)
    {
        model.parameters["name"] = _model.name;
        model.parameters["source"] = _model.source;
    }
}
