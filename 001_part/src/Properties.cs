/*
 * Reactive property descriptors that hold per-model values in pooled storage objects. A single
 * property instance serves many models: CreateStorage gives each model its own storage, and Get
 * and Set read and write it. ReportChanges compares the value with the last committed one, fires
 * that model's observable when it differs, then commits. DeregisterModel returns the storage and
 * the observable to their pools. Model-valued properties also pass Commit and Dispose on to the
 * child models they hold unless link is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class Property {
   public string Name;
   public string Alias;
   /// <summary>
   /// Reflected accessor used by GetNative and SetNative; those calls need it to be set.
   /// </summary>
   internal PropertyInfo NativeProperty;
   public abstract bool ReportNativeValue { get; }

   public abstract BaseStorage CreateStorage(Model model);

   public abstract void DeregisterModel(Model model);

   public abstract void ReportChanges(Model model);

   /// <summary>
   /// Shared by all properties, so a burst of accesses to one disposed model logs only once per
   /// frame.
   /// </summary>
   private static Model lastLoggedModel;
   private static int lastFrame;
   private string logBeginning;

   /// <summary>
   /// Only warns, and the access still goes ahead. A repeat for the same model in the same frame is
   /// skipped as long as no other model was logged in between.
   /// </summary>
   protected void DisposedCheck(Model model) {
      if (model.disposed) {
         if (model != lastLoggedModel || Time.frameCount != lastFrame) {
            if (!CustomTraceWriter.isSerializing) {
               // The prefix is built once per property and then reused, so it names the model type
               // of the first model logged.
               logBeginning = logBeginning ?? $"Model of type <color=blue>{model.modelType}</color> was disposed, property <color=blue>{Name}</color> is inaccessible\nDisposal StackTrace:\n";
               Debug.LogWarning(logBeginning + model.disposeStackTrace);
            } else {
               // While serializing, the message is built fresh each time because it includes the
               // current serializer path.
               Debug.LogWarning(
                  $"Model of type <color=blue>{model.modelType}</color> was disposed, property <color=blue>{Name}</color> is inaccessible\n" +
                  $"Serializer path: {CustomTraceWriter.lastMessage}\n" +
                  $"Disposal StackTrace:\n{model.disposeStackTrace}");
            }

            lastLoggedModel = model;
            lastFrame = Time.frameCount;
         }
      }
   }
}

public abstract class Property<T> : Property {
   public abstract T Get(Model model);
   public abstract void Set(Model model, T value);

   /// <summary>
   /// Goes through reflection on each call and casts the result to T.
   /// </summary>
   public T GetNative(Model model) {
      return (T)NativeProperty.GetValue(model);
   }

   public void SetNative(Model model, T value) {
      NativeProperty.SetValue(model, value);
   }
}


public abstract class BaseReactiveProperty<T> : Property<T> {
   /// <summary>
   /// When set, observers receive the value read through NativeProperty instead of the stored
   /// value.
   /// </summary>
   public bool triggerNativeValue;
   public sealed override bool ReportNativeValue { get { return triggerNativeValue; } }

   protected T defaultValue;

   /// <summary>
   /// Both maps are keyed by model; an entry exists from CreateStorage or GetObservable until
   /// DeregisterModel.
   /// </summary>
   protected Dictionary<Model, BaseStorage<T>> storages = new Dictionary<Model, BaseStorage<T>>();
   protected Dictionary<Model, Observable<T>> observables = new Dictionary<Model, Observable<T>>();

   public BaseReactiveProperty() { }
   public BaseReactiveProperty(T defaultValue) : this() {
      this.defaultValue = defaultValue;
   }

   /// <summary>
   /// A model without storage is ignored. Example: an int committed at 3 and set to 5 is dirty and
   /// changed, so the observable gets (5, 3) and 5 becomes previousValue. Setting 5 again marks it
   /// dirty, but HasChanged is false, so nothing fires and dirty is cleared.
   /// </summary>
   public override void ReportChanges(Model model) {
      if (!storages.TryGetValue(model, out var storage)) {
         return;
      }

      if (storage.dirty && !storage.isCommitting) {
         // Guards against re-entry when an observer reports changes on the same model during
         // Trigger.
         storage.isCommitting = true;

         if (observables.TryGetValue(model, out var observable) && storage.HasChanged()) {
            var value = triggerNativeValue ? GetNative(model) : storage._value;
            observable.Trigger(value, storage.previousValue);
         }

         // Commit runs even with no observable or no change, so dirty is always cleared in this
         // branch.
         storage.Commit();
         storage.isCommitting = false;
      }
   }

   public override void DeregisterModel(Model model) {
      if (storages.TryGetValue(model, out var storage)) {
         storage.Dispose();
         storages.Remove(model);
      }

      if (observables.TryGetValue(model, out var observable)) {
         observable.Dispose();
         observables.Remove(model);
      }
   }

   /// <summary>
   /// Creates the observable on first request; subclasses override this to choose a specialised
   /// observable type.
   /// </summary>
   public virtual Observable<T> GetObservable(Model model) {
      if (!observables.TryGetValue(model, out var observable)) {
         observable = Observable<T>.Get();
         observables.Add(model, observable);
      }

      return observable;
   }

   /// <summary>
   /// Marks the model's storage dirty so the next ReportChanges examines it; a model without
   /// storage is ignored.
   /// </summary>
   public void SetDirty(Model model) {
      if (storages.TryGetValue(model, out var storage)) {
         storage.dirty = true;
      }
   }
}

public abstract class BaseReactivePropertyWithStorage<T, S> : BaseReactiveProperty<T> where S : BaseStorage<T> {
   /// <summary>
   /// Static per T and S pair and resolved once by reflection from the public static parameterless
   /// Get of S. Base-class statics aren't found without FlattenHierarchy, so TriggerStorage's own
   /// Get is the one used.
   /// </summary>
   private static Func<S> getter;
   private bool setDefault;

   public BaseReactivePropertyWithStorage() { }
   public BaseReactivePropertyWithStorage(T defaultValue) : base(defaultValue) {
      setDefault = true;
   }

   public override BaseStorage CreateStorage(Model model) {
      if (getter == null) {
         getter =
            typeof(S).GetMethod("Get", BindingFlags.Public | BindingFlags.Static).CreateDelegate(typeof(Func<S>)) as
               Func<S>;
      }

      // Replaces any storage already held for this model.
      storages[model] = getter();

      // Applies only when the property was built with a default value; otherwise the storage keeps
      // its own initial value, such as default, null or a pooled empty collection.
      if (setDefault) {
         storages[model]._value = defaultValue;
      }

      return storages[model];
   }
}

/// <summary>
/// The dirty flag itself is the value: Set raises or lowers it, Get reads it, and the commit after
/// a report lowers it again, so a raised trigger fires once.
/// </summary>
public class TriggerProperty : BaseReactivePropertyWithStorage<bool, TriggerStorage> {
   public override bool Get(Model model) {
      DisposedCheck(model);

      return storages.TryGetValue(model, out var storage) && storage.dirty;
   }

   public override void Set(Model model, bool value) {
      DisposedCheck(model);

      // The indexer throws if CreateStorage hasn't run for this model, whereas Get returns false.
      storages[model].dirty = value;
   }
}

public class ConfirmationProperty : TriggerProperty {
   /// <summary>
   /// Hands out a ConfirmationObservable, which Confirm relies on when it casts.
   /// </summary>
   public override Observable<bool> GetObservable(Model model) {
      if (!observables.TryGetValue(model, out var observable)) {
         observable = ConfirmationObservable.Get();
         observables.Add(model, observable);
      }

      return observable;
   }

   public bool Confirm(Model model) {
      // With no observer the answer is true; otherwise the confirmation observable decides.
      return !observables.TryGetValue(model, out var observable) || ((ConfirmationObservable)observable).Trigger();
   }
}

public class EnumProperty<T> : BaseReactivePropertyWithStorage<T, ValueStorage<T>> where T : struct, Enum {
   public EnumProperty() { }
   public EnumProperty(T defaultValue) : base(defaultValue) { }

   public override T Get(Model model) {
      DisposedCheck(model);
      // A model with no storage reads as the enum's default.
      return storages.TryGetValue(model, out var storage) ? storage._value : default;
   }

   public override void Set(Model model, T value) {
      DisposedCheck(model);

      ((ValueStorage<T>)storages[model]).Value = value;
   }

   public override Observable<T> GetObservable(Model model) {
      if (!observables.TryGetValue(model, out var observable)) {
         observable = EnumObservable<T>.Get();
         observables.Add(model, observable);
      }

      return observable;
   }
}

public class ReactiveProperty<T> : BaseReactivePropertyWithStorage<T, ValueStorage<T>> where T : struct {
   public ReactiveProperty() { }
   public ReactiveProperty(T defaultValue) : base(defaultValue) { }

   public override T Get(Model model) {
      DisposedCheck(model);
      return storages.TryGetValue(model, out var storage) ? storage._value : default;
   }

   public override void Set(Model model, T value) {
      DisposedCheck(model);

      ((ValueStorage<T>)storages[model]).Value = value;
   }
}

public class ReactiveStringProperty : BaseReactivePropertyWithStorage<string, StringStorage> {
   public ReactiveStringProperty() { }
   public ReactiveStringProperty(string defaultValue) : base(defaultValue) { }

   public override string Get(Model model) {
      DisposedCheck(model);
      return storages.TryGetValue(model, out var storage) ? storage._value : null;
   }

   public override void Set(Model model, string value) {
      DisposedCheck(model);

      ((StringStorage)storages[model]).Value = value;
   }
}


public class ReactiveRefProperty<T> : BaseReactivePropertyWithStorage<T, ReferenceStorage<T>> where T : class {
   public ReactiveRefProperty() { }
   public ReactiveRefProperty(T defaultValue) : base(defaultValue) { }

   public override T Get(Model model) {
      DisposedCheck(model);
      return storages.TryGetValue(model, out var storage) ? storage._value : null;
   }

   public override void Set(Model model, T value) {
      DisposedCheck(model);

      ((ReferenceStorage<T>)storages[model]).Value = value;
   }
}

public class ReactivePropertyDictionary<TKey, TValue> : BaseReactivePropertyWithStorage<Dictionary<TKey, TValue>, DictionaryStorage<TKey, TValue>> {

   public override Dictionary<TKey, TValue> Get(Model model) {
      DisposedCheck(model);
      return storages.TryGetValue(model, out var storage) ? storage._value : null;
   }

   public override void Set(Model model, Dictionary<TKey, TValue> value) {
      DisposedCheck(model);

      ((DictionaryStorage<TKey, TValue>)storages[model]).Value = value;
   }
}

public class ReactivePropertyList<T> : BaseReactivePropertyWithStorage<CList<T>, ListStorage<T>> {

   public override CList<T> Get(Model model) {
      DisposedCheck(model);
      return storages.TryGetValue(model, out var storage) ? storage._value : null;
   }

   public override void Set(Model model, CList<T> value) {
      DisposedCheck(model);

      ((ListStorage<T>)storages[model]).Value = value;
   }

   public override Observable<CList<T>> GetObservable(Model model) {
      if (!observables.TryGetValue(model, out var observable)) {
         observable = ListObservable<T>.Get();
         observables.Add(model, observable);
      }

      return observable;
   }
}

public class ModelProperty<T> : BaseReactivePropertyWithStorage<T, ReferenceStorage<T>> where T : Model {
   /// <summary>
   /// When false, the child model is owned: it is committed after this property's report and
   /// disposed on deregistration. When true, it is only referenced.
   /// </summary>
   public bool link;

   public override T Get(Model model) {
      DisposedCheck(model);
      return storages.TryGetValue(model, out var storage) ? storage._value : null;
   }

   public override void Set(Model model, T value) {
      DisposedCheck(model);

      ((ReferenceStorage<T>)storages[model]).Value = value;
   }

   /// <summary>
   /// base.ReportChanges runs first, so this model's observers see a new reference before the child
   /// commits its own changes.
   /// </summary>
   public override void ReportChanges(Model model) {
      base.ReportChanges(model);

      if (!link) {
         DisposedCheck(model);

         var storage = storages[model];

         // The flag, set while the child commits, stops a cycle that leads back to this model.
         if (storage.isCommitting) {
            return;
         }

         storage.isCommitting = true;
         storage._value?.Commit();
         storage.isCommitting = false;
      }
   }

   public override void DeregisterModel(Model model) {
      if (!link) {
         DisposedCheck(model);

         // The child is disposed before base.DeregisterModel releases the storage, which clears
         // _value.
         storages[model]._value?.Dispose();
      }

      base.DeregisterModel(model);
   }
}

public class ModelPropertyList<T> : ReactivePropertyList<T> where T : Model {
   public bool link;

   public override Observable<CList<T>> GetObservable(Model model) {
      if (!observables.TryGetValue(model, out var observable)) {
         observable = ListObservable<T>.Get();
         observables.Add(model, observable);
      }

      return observable;
   }

   public override void ReportChanges(Model model) {
      base.ReportChanges(model);

      if (!link) {
         DisposedCheck(model);

         var storage = storages[model];

         if (storage.isCommitting) {
            return;
         }

         storage.isCommitting = true;

         var collection = storage._value;

         for (int index = 0; index < collection.Count; index++) {
            collection[index]?.Commit();
         }

         storage.isCommitting = false;
      }
   }

   public override void DeregisterModel(Model model) {
      if (!link) {
         DisposedCheck(model);

         var collection = storages[model]._value;

         for (int index = 0; index < collection.Count; index++) {
            collection[index]?.Dispose();
         }

         // The list is emptied after its models are disposed and before base returns the storage
         // to its pool.
         collection.Clear();
      }

      base.DeregisterModel(model);
   }
}

public class ModelPropertyDictionary<TKey, TValue> : ReactivePropertyDictionary<TKey, TValue> where TValue : Model {
   public bool link;

   public override void ReportChanges(Model model) {
      base.ReportChanges(model);

      if (!link) {
         DisposedCheck(model);

         var storage = storages[model];

         if (storage.isCommitting) {
            return;
         }

         storage.isCommitting = true;

         foreach (var element in storage._value.Values) {
            element?.Commit();
         }

         storage.isCommitting = false;
      }
   }

   public override void DeregisterModel(Model model) {
      if (!link) {
         DisposedCheck(model);

         var collection = storages[model]._value;

         foreach (var element in collection.Values) {
            element?.Dispose();
         }

         collection.Clear();
      }

      base.DeregisterModel(model);
   }
}

public abstract class BaseStorage {
   /// <summary>
   /// Starts true, so a fresh storage is examined on its first ReportChanges.
   /// </summary>
   public bool dirty = true;
   public abstract bool HasChanged();
   public abstract void Commit();
   public bool isCommitting;
   public abstract object valueAsObject { get; }
   public abstract void Dispose();
}

public abstract class BaseStorage<T> : BaseStorage {
   /// <summary>
   /// _value is the live value and previousValue is the snapshot from the last Commit.
   /// </summary>
   public T   _value;                      // used in subclasses
   public T   previousValue;               // used in subclasses

   public override object valueAsObject {
      get { return _value; }
   }
}

public class ValueStorage<T> : BaseStorage<T> where T : struct {
   // returns a new instance or one from an internal stack
   public static ValueStorage<T> Get() {
      return stack.Count > 0 ? stack.Pop() : new ValueStorage<T>();
   }

   private static EqualityComparer<T> equalityComparer = EqualityComparer<T>.Default;
   private static Stack<ValueStorage<T>> stack = new Stack<ValueStorage<T>>();

   public T Value {
      // Any assignment marks the storage dirty, even of the same value; HasChanged decides whether
      // observers fire.
      set {
         dirty = true;
         _value = value;
      }
   }

   public ValueStorage() {
      _value = default;
   }

   public override bool HasChanged() {
      return !equalityComparer.Equals(_value, previousValue);
   }

   public override void Commit() {
      previousValue = _value;
      dirty = false;
   }

   /// <summary>
   /// Resets the value and the snapshot and sets dirty, so a reused storage behaves like a new one.
   /// </summary>
   public override void Dispose() {
      _value = previousValue = default;
      dirty = true;

      stack.Push(this);
   }
}

public class TriggerStorage : ValueStorage<bool> {
   /// <summary>
   /// Has its own stack, separate from that of ValueStorage&lt;bool&gt;, so pooled trigger storages
   /// come back as TriggerStorage.
   /// </summary>
   private static Stack<TriggerStorage> stack = new Stack<TriggerStorage>();
   public new static TriggerStorage Get() {
      return stack.Count > 0 ? stack.Pop() : new TriggerStorage();
   }

   public TriggerStorage() {
      // Starts lowered, unlike other storages, so a new trigger reports nothing until it is set to
      // true.
      dirty = false;
   }

   public override bool HasChanged() {
      return dirty;
   }

   public override void Commit() {
      dirty = false;
   }

   public override void Dispose() {
      dirty = false;
      stack.Push(this);
   }
}

public class StringStorage : BaseStorage<string> {
   // returns a new instance or one from an internal stack
   public static StringStorage Get() {
      return stack.Count > 0 ? stack.Pop() : new StringStorage();
   }

   private static Stack<StringStorage> stack = new Stack<StringStorage>();

   public string Value {
      set {
         dirty = true;
         _value = value;
      }
   }

   public StringStorage() {
      _value = null;
   }

   public override bool HasChanged() {
      // String != compares text, so equal content in two distinct instances is not a change.
      return _value != previousValue;
   }

   public override void Commit() {
      previousValue = _value;
      dirty = false;
   }

   public override void Dispose() {
      _value = previousValue = null;
      dirty = true;

      stack.Push(this);
   }
}

public class ReferenceStorage<T> : BaseStorage<T> where T : class {
   // returns a new instance or one from an internal stack
   public static ReferenceStorage<T> Get() {
      return stack.Count > 0 ? stack.Pop() : new ReferenceStorage<T>();
   }

   private static Stack<ReferenceStorage<T>> stack = new Stack<ReferenceStorage<T>>();

   public T Value {
      set {
         dirty = true;
         _value = value;
      }
   }

   public ReferenceStorage() {
      _value = default;
   }

   public override bool HasChanged() {
      // The cast to object forces reference identity, so two distinct but equal objects count as
      // changed.
      return _value != (object)previousValue;
   }

   public override void Commit() {
      previousValue = _value;
      dirty = false;
   }

   public override void Dispose() {
      _value = previousValue = default;
      dirty = true;

      stack.Push(this);
   }
}

public class DictionaryStorage<TKey, TValue> : BaseStorage<Dictionary<TKey, TValue>> {
   // returns a new instance or one from an internal stack
   public static DictionaryStorage<TKey, TValue> Get() {
      DictionaryStorage<TKey, TValue> dictionary;

      if (stack.Count > 0) {
         dictionary = stack.Pop();
         // Dispose nulled the _value of a pooled instance, so it gets a fresh dictionary here.
         dictionary._value = DictionaryPool<TKey, TValue>.Claim(4);
      } else {
         dictionary = new DictionaryStorage<TKey, TValue>();
      }

      return dictionary;
   }

   private static EqualityComparer<TValue> equalityComparer = EqualityComparer<TValue>.Default;
   private static Stack<DictionaryStorage<TKey, TValue>> stack = new Stack<DictionaryStorage<TKey, TValue>>();

   public Dictionary<TKey, TValue> Value {
      set {
         dirty = true;
         _value = value;
      }
   }

   public DictionaryStorage() {
      _value = DictionaryPool<TKey, TValue>.Claim(4);
   }

   public override bool HasChanged() {
      // A different dictionary instance counts as a change.
      if (_value != previousValue) {
         return true;
      }

      int count = _value.Count;
      // With no snapshot yet, an int compared with a null int? is unequal, so the first report
      // after creation is a change.
      if (count != previousValue?.Count) {
         return true;
      }

      Dictionary<TKey, TValue> container = _value;

      // Both directions are checked: first the values under keys of the snapshot, then any keys
      // that exist only now.
      foreach (var item in previousValue.Keys) {
         if (!container.ContainsKey(item)) {
            return true; // keys are not equal
         }

         if (!equalityComparer.Equals(container[item], previousValue[item])) {
            return true; // values are not equal...
         }
      }

      foreach (var item in container.Keys) {
         if (!previousValue.ContainsKey(item)) {
            return true;
         }
      }

      return false;
   }

   public override void Commit() {
      if (previousValue != null) {
         DictionaryPool<TKey, TValue>.Release(previousValue);
      }

      // The old snapshot goes back to the pool before a new one is claimed from the current
      // dictionary.
      previousValue = DictionaryPool<TKey, TValue>.Claim(_value);
      dirty = false;
   }

   public override void Dispose() {
      // Skips releasing previousValue when it is the same instance as _value, so one dictionary
      // isn't pushed into the pool twice.
      if (previousValue != null && previousValue != _value) {
         DictionaryPool<TKey, TValue>.Release(previousValue);
      }

      if (_value != null) {
         DictionaryPool<TKey, TValue>.Release(_value);
         _value = null;
      }

      previousValue = null;
      dirty = true;

      stack.Push(this);
   }
}

public class ListStorage<T> : BaseStorage<CList<T>> {
   // returns a new instance or one from an internal stack
   public static ListStorage<T> Get() {
      ListStorage<T> list;

      if (stack.Count > 0) {
         list = stack.Pop();
         // Pooled instances get a fresh list, tied back to this storage.
         list._value = CListPool<T>.Claim(8);
         list._value.storage = list;
      } else {
         list = new ListStorage<T>();
      }

      return list;
   }

   private static EqualityComparer<T> equalityComparer = EqualityComparer<T>.Default;
   private static Stack<ListStorage<T>> stack = new Stack<ListStorage<T>>();

   public CList<T> Value {
      set {
         dirty = true;
         _value = value;
         // The list keeps a back-reference to the storage that holds it.
         value.storage = this;
      }
   }

   public ListStorage() {
      _value = CListPool<T>.Claim(8);
      _value.storage = this;
   }

   public override bool HasChanged() {
      // A dirty list reports a change without comparing elements; otherwise the counts are
      // compared, then the elements from the end.
      if (dirty) {
         return true;
      }

      int count = _value.Count;
      if (count != previousValue?.Count) {
         return true;
      }

      for (int index = previousValue.Count - 1; index >= 0; index--) {
         if (!equalityComparer.Equals(previousValue[index], _value[index])) {
            return true;
         }
      }

      return false;
   }

   public override void Commit() {
      if (previousValue != null) {
         CListPool<T>.Release(previousValue);
      }

      previousValue = CListPool<T>.Claim((IList<T>)_value);
      dirty = false;
   }

   public override void Dispose() {
      // The same double-release guard as in DictionaryStorage.
      if (previousValue != null && previousValue != _value) {
         CListPool<T>.Release(previousValue);
      }

      if (_value != null) {
         CListPool<T>.Release(_value);
         _value = null;
      }

      previousValue = null;
      dirty = true;

      stack.Push(this);
   }
}
