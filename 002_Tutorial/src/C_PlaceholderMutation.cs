/// <summary>
/// Leaves its mutation non-simple, at level zero and unavailable once the base setup has run.
/// </summary>
public class C_PlaceholderMutation : C_Mutation<M_PlaceholderMutation> {
    public C_PlaceholderMutation(M_PlaceholderMutation _model, bool fromSave, Newtonsoft.Json.Linq.JObject parameters) : base(_model, fromSave, parameters) {
        this.model.simple = false;
        this.model.level = 0;
        this.model.available = false;
    }
}
