/*
 * Lets one controller instance serve many models by keeping the current one in _model and
 * switching it before each call. Both explicit interface Attach overloads route to the virtual
 * Attach, so any subclass override runs whichever interface is used. Each Distribute overload
 * attaches the given model and then invokes the delegate, returning its result if there is one.
 * UseWith switches the model for a scope, and disposing the returned object puts back the model
 * that was current beforehand.
 */
using System;

public abstract class BaseControllerAdapter<TModel> : IController, IControllerAdapter<TModel>, IControllerAdapter
{
	protected TModel _model;
	private ModelContext _modelContext;

	public BaseControllerAdapter()
	{
		// One context is made per controller and reused by every UseWith call, so nested UseWith
		// scopes share a single saved model.
		_modelContext = new ModelContext(Attach);
	}

	void IControllerAdapter.Attach(object model)
	{
		// Throws InvalidCastException when model is not a TModel.
		Attach((TModel)model);
	}

	void IControllerAdapter<TModel>.Attach(TModel model)
	{
		Attach(model);
	}

	protected virtual void Attach(TModel model)
	{
		_model = model;
	}

	public IDisposable UseWith(TModel model)
	{
		// Passing the current _model means Dispose restores it, for example model A back after a
		// scope using model B.
		return _modelContext.Setup(model, _model);
	}

	protected void Distribute(TModel model, Action action)
	{
		Attach(model);
		action();
	}

	protected void Distribute<TArg>(TModel model, Action<TArg> action, TArg arg)
	{
		Attach(model);
		action(arg);
	}

	protected void Distribute<TArg1, TArg2>(TModel model, Action<TArg1, TArg2> action, TArg1 arg1, TArg2 arg2)
	{
		Attach(model);
		action(arg1, arg2);
	}

	protected TResult Distribute<TResult>(TModel model, Func<TResult> action)
	{
		Attach(model);
		return action();
	}

	protected TResult Distribute<TArg, TResult>(TModel model, Func<TArg, TResult> action, TArg arg)
	{
		Attach(model);
		return action(arg);
	}

	protected TResult Distribute<TArg1, TArg2, TResult>(TModel model, Func<TArg1, TArg2, TResult> action, TArg1 arg1, TArg2 arg2)
	{
		Attach(model);
		return action(arg1, arg2);
	}

	private class ModelContext : IDisposable
	{
		private bool _returnModel;
		private TModel _previousModel;
		private Action<TModel> _setter;

		public ModelContext(Action<TModel> setter)
		{
			_setter = setter;
		}

		public ModelContext Setup(TModel ctxModel)
		{
			// With this overload nothing is restored on Dispose.
			_returnModel = false;
			_setter(ctxModel);
			return this;
		}

		public ModelContext Setup(TModel ctxModel, TModel currentModel)
		{
			_returnModel = true;
			_previousModel = currentModel;
			_setter(ctxModel);
			return this;
		}

		void IDisposable.Dispose()
		{
			if (_returnModel)
			{
				_setter(_previousModel);
			}
		}
	}
}
