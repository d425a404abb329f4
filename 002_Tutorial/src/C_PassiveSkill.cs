/*
 * Base for passive skill controllers. Both constructors link the model and unit to the controller,
 * load a missing icon, create the tooltip and hook model disposal, then call Init. Subclasses
 * subscribe to the unit's fight events in Init and unsubscribe in OnDispose. Only the parameters
 * constructor populates the model from JSON first.
 */
using Newtonsoft.Json.Linq;

public abstract class C_PassiveSkill<TModel> : IC_PassiveSkill<TModel>
    where TModel : M_PassiveSkill
{
    protected TModel model;
    protected M_Unit unit;
    TModel IC_PassiveSkill<TModel>.Model => this.model;


    public C_PassiveSkill(TModel _model, M_Unit _unit, JObject parameters = null)
    {
        // Populate runs before Construct and Init, so the hooks see the configured values.
        if (parameters != null)
            Model.Populate<TModel>(_model, JObject.FromObject(parameters));
        Construct(_model, _unit);
        Init();
    }

    public C_PassiveSkill(TModel _model, M_Unit _unit, bool fromSave)
    {
        Construct(_model, _unit);
        Init();
    }

    private void Construct(TModel _model, M_Unit _unit)
    {
        this.model = _model;
        this.unit = _unit;

        model.controller = this;
        // Icons are looked up in the PassiveSkills meta; any exception from that lookup falls back
        // to the Mutations meta.
        if (_model.icon == null)
        {
            try
            {
                LoadIcon(Loader.data["Meta"]["PassiveSkills"]);
            }
            catch
            {
                LoadIcon(Loader.data["Meta"]["Mutations"]);
            }
        }
        new C_PassiveSkillTooltip<TModel>(_model);
        model.OnDispose += OnDispose;
    }

    protected virtual void Init()
    {}

    protected virtual void OnDispose()
    {}

    public virtual void BeforeFight()
    {}

    public virtual void AfterFight()
    {}

    private void LoadIcon(JToken meta)
    {
        // With a subType the icon is read under the name and then the subType; otherwise Icon is
        // used, or the Default.Icon value when Icon yields null.
        model.icon = model.subType != null
                                ? meta[model.name][model.subType].Value<string>("Icon")
                                : meta[model.name].Get<string>("Icon") ??
                                  meta[model.name].Get<string>("Default.Icon");
    }
}
