/// <summary>
/// A controller that attaches to a model, either typed or as a plain object.
/// </summary>
public interface IControllerAdapter : IController {
	void Attach(object model);
}

public interface IControllerAdapter<in TModel> : IControllerAdapter {
	void Attach(TModel model);
}
