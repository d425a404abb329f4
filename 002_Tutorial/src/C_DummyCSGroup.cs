/*
 * A group with no level effects; the base class still loads templates and tracks level and active
 * from the human count.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class C_DummyCSGroup : C_CSGroup<M_CSGroup>
{
    public C_DummyCSGroup(M_CSGroup _model) : base(_model) { }
    public C_DummyCSGroup(M_CSGroup _model, bool fromSave) : base(_model, fromSave) { }

    protected override void Deactivate()
    {

    }

    protected override void Activate()
    {

    }
}
