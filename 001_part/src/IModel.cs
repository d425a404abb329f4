/*
 * Contract for a disposable data model whose values are read, set, marked dirty and observed
 * through reactive properties or string keys, committed explicitly, and exported as JSON with
 * optional Newtonsoft settings.
 */
using Newtonsoft.Json;

public interface IModel {
	event Model.BeforeDisposeDelegate OnBeforeDispose;
	event Model.DisposeDelegate OnDispose;

	bool isDisposed { get; }

	void Commit();
	void Commit<T>(BaseReactiveProperty<T> prop);

	void Dispose();

	string Export(JsonSerializerSettings settings = null);

	Observable<T> Get<T>(BaseReactiveProperty<T> prop);
	Observable<T> Get<T>(string key);

	T GetValue<T>(string key);
	T GetValue<T>(string key, string index);

	void Set<T>(BaseReactiveProperty<T> prop, T value);

	void SetDirty<T>(BaseReactiveProperty<T> prop);
}
