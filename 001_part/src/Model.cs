/*
 * Base class for reactive data models whose fields are described by public static Property fields
 * on the class. The first instance of each runtime type uses reflection to build a property table
 * and a name-to-index map, which every later instance of that type shares. Each instance gets one
 * storage per property, at the same index. Values are read through GetValue and watched through
 * observables that the properties supply, and observers hear of changes only when Commit asks the
 * properties to report them. Static path helpers walk from __root through nested models by
 * dot-separated names. Dispose lets OnBeforeDispose handlers veto, then detaches the model from
 * every property and raises OnDispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using TraceLevel = System.Diagnostics.TraceLevel;

public class Model : IModel
{
    public static Model __root;
    public delegate void BeforeDisposeDelegate(Model sender, ref bool declineDispose);
    public delegate void DisposeDelegate();
    [JsonIgnore]
    public Type modelType;

    private static Type typeofProperty = typeof(Property);
    private static Type typeofModel = typeof(Model);
    
    /// <summary>
    /// Both caches are keyed by runtime type and filled once per type, then shared by all
    /// instances.
    /// </summary>
    protected static Dictionary<Type, Property[]> propertiesDictionary = new Dictionary<Type, Property[]>();
    protected static Dictionary<Type, Dictionary<string, int>> indexesByTypeAndName = new Dictionary<Type, Dictionary<string, int>>();
    
    protected Property[] _properties;
    protected Dictionary<string, int> _indexesByName;
    protected BaseStorage[] _storages;

    [JsonIgnore]
    public bool disposed;
    [JsonIgnore]
    public string disposeStackTrace;
    [JsonIgnore]
    public static bool allowCommit = true;
    public Model()
    {
        modelType = GetType();
        if (!propertiesDictionary.ContainsKey(modelType))
        {
            RegisterModelsProperties(modelType, new List<Property>(), new Dictionary<string, int>());
        }

        _properties = propertiesDictionary[modelType];
        _storages = new BaseStorage[_properties.Length];
        _indexesByName = indexesByTypeAndName[modelType];
        // Storage i belongs to property i; GetValue and GetModel rely on that match when they
        // index _storages by the name map.
        for (int i = 0; i < _storages.Length; i++)
        {
            _storages[i] = _properties[i].CreateStorage(this);
        }
    }

    /// <summary>
    /// Registers the base class first, so inherited properties get the lowest indexes. Example:
    /// Base declares _a and Derived declares _b, giving a at 0 and b at 1 in Derived's table.
    /// Registration stops at a direct subclass of Model.
    /// </summary>
    private void RegisterModelsProperties(Type target, List<Property> registered, Dictionary<string, int> indexes)
    {
        if (!propertiesDictionary.ContainsKey(target))
        {
            if (target.BaseType != typeofModel && typeofModel.IsAssignableFrom(target.BaseType))
            {
                RegisterModelsProperties(target.BaseType, registered, indexes);
            }
            
            // Without FlattenHierarchy, GetFields returns only the statics this type declares,
            // which is why the base types are handled by recursion.
            foreach (var fieldInfo in target.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (typeofProperty.IsAssignableFrom(fieldInfo.FieldType))
                {
                    var prop = fieldInfo.GetValue(this) as Property;
                    // The property name is the field name minus its first character, so a field _a
                    // gives the name "a". NativeProperty is the same-named C# property, or null
                    // when there is none.
                    prop.Name = fieldInfo.Name.Substring(1);
                    prop.NativeProperty = target.GetProperty(prop.Name);
                    var index = registered.Count;
                    registered.Add(prop);
                    // Dictionary.Add throws when two registered fields end up with the same name,
                    // including one repeated in a subclass.
                    indexes.Add(prop.Name, index);
                }
            }

            var properties = new Property[registered.Count];
            for (int i = 0; i < registered.Count; i++)
            {
                properties[i] = registered[i];
            }
            propertiesDictionary.Add(target, properties);

            // The map is copied so that a subclass adding its own names to indexes doesn't change
            // the map stored for this type.
            var indexesByName = new Dictionary<string, int>(indexes);
            indexesByTypeAndName.Add(target, indexesByName);
            return;
        }
        
        registered.AddRange(propertiesDictionary[target]);
        foreach (var kvp in indexesByTypeAndName[target])
        {
            indexes.Add(kvp.Key, kvp.Value);
        }
    }

    public Property<T> ResolveProperty<T>(string name) => (Property<T>)ResolveProperty(name);
    /// <summary>
    /// An exact name match returns at once, even when an alias matched earlier in the loop. If
    /// several aliases match, the last one wins, and the result is null when nothing matches.
    /// </summary>
    public Property ResolveProperty(string name)
    {
        Property aliased = null;
        for (int i = 0; i < _properties.Length; i++)
        {
            if (_properties[i].Name == name)
            {
                return _properties[i];
            }
            if (_properties[i].Alias != null && _properties[i].Alias == name)
            {
                aliased = _properties[i];
            }
        }
        
        return aliased;
    }

    public Observable<T> Get<T>(BaseReactiveProperty<T> prop) => prop.GetObservable(this);
    /// <summary>
    /// Throws KeyNotFoundException for an unknown key.
    /// </summary>
    public Observable<T> Get<T>(string key) => ((BaseReactiveProperty<T>) _properties[_indexesByName[key]]).GetObservable(this);

    private Model GetModel(string key) => (Model)_storages[_indexesByName[key]].valueAsObject;
    /// <summary>
    /// Example: the path "a.b.c" goes from __root to model a, then to model b, and returns b's
    /// observable for c. Each step before the last must hold a Model, or the cast or the next call
    /// fails.
    /// </summary>
    public static Observable<T> GetAtPath<T>(string path)
    {
        var split = path.Split('.');
        var model = __root;
        for (int i = 0; i < split.Length - 1; i++)
        {
            model = model.GetModel(split[i]);
        }

        return model.Get<T>(split[split.Length - 1]);
    }
    
    public static BaseReactiveProperty<T> GetPropertyAtPath<T>(string path)
    {
        var split = path.Split('.');
        var model = __root;
        for (int i = 0; i < split.Length - 1; i++)
        {
            model = model.GetModel(split[i]);
        }

        return (BaseReactiveProperty<T>)model._properties[model._indexesByName[split[split.Length - 1]]];
    }


    /// <summary>
    /// Stops one segment short: "a.b" returns model a, the owner of b, and a path with no dot
    /// returns __root.
    /// </summary>
    public static Model GetModelAtPath(string path)
    {
        var split = path.Split('.');
        var model = __root;
        for (int i = 0; i < split.Length - 1; i++)
        {
            model = model.GetModel(split[i]);
        }

        return model;
    }
    
    public T GetValue<T>(string key)
    {
        var index = _indexesByName[key];
        var property = _properties[index];
        // A property that reports its native value is read through the C# property getter instead
        // of its storage.
        if (!property.ReportNativeValue)
        {
            return ((BaseStorage<T>) _storages[index])._value;
        }

        return ((Property<T>) property).GetNative(this);
    }
    
    /// <summary>
    /// Chooses how to read index from the container type: string keys are used as they are, enum
    /// keys go through Enum.Parse, other dictionaries get int keys, and lists get int positions.
    /// </summary>
    public T GetValue<T>(string key, string index)
    {
        var value = _storages[_indexesByName[key]].valueAsObject;

        if (value is IDictionary dictionary)
        {
            var genericTypes = dictionary.GetType().GetGenericArguments();
            if (genericTypes[0] == typeof(string))
            {
                (dictionary as Dictionary<string, T>).TryGetValue(index, out var v);
                return v;
            }
            if (genericTypes[0].IsEnum)
            {
                value = dictionary[Enum.Parse(genericTypes[0], index)];
                return (T)value;
            }
            
            (dictionary as Dictionary<int, T>).TryGetValue(int.Parse(index), out var val);
            return val;
        }
        if (value is CList<T> cList)
        {
            var idx = int.Parse(index);
            // An out-of-range CList position gives default, while the plain IList branch below
            // throws.
            if (cList.Count > idx)
            {
                return cList[idx];
            }
            return default;
        }
        if (value is IList list)
        {
            value = list[int.Parse(index)];
            return (T)value;
        }
        return default;
    }

    public event BeforeDisposeDelegate OnBeforeDispose;
    protected virtual void BeforeDispose(){}
    public event DisposeDelegate OnDispose;
    bool IModel.isDisposed => disposed;

    public void Dispose()
    {
        // A repeated Dispose only logs, with the stack trace that was stored, and then runs again.
        if (disposed)
        {
            Debug.LogWarning($"Model of type <color=blue>{modelType}</color> was disposed, it can not be disposed again\nDisposal StackTrace:\n{disposeStackTrace}");
        }
        if (OnBeforeDispose != null)
        {
            var decline = false;
            OnBeforeDispose(this, ref decline);
            if (decline)
            {
                // A veto returns before anything is torn down, so disposed stays false and the
                // model can be disposed again later.
                return;
            }
        }

        // Veto handlers are dropped before teardown, so they can't run again on this model.
        OnBeforeDispose = null;
        BeforeDispose();
        for (int i = 0; i < _properties.Length; i++)
        {
            _properties[i].DeregisterModel(this);
        }

        if (OnDispose != null)
        {
            OnDispose();
        }
        OnDispose = null;
        disposed = true;
    }
    

    public void Commit()
    {
        // allowCommit is static, so turning it off stops reports from every model.
        if (!allowCommit)
        {
            return;
        }
        for (int i = 0; i < _properties.Length; i++)
        {
            _properties[i].ReportChanges(this);
        }
    }
    public void Commit<T>(BaseReactiveProperty<T> prop)
    {
        if (!allowCommit)
        {
            return;
        }
        prop.ReportChanges(this);
    }
    public void Set<T>(BaseReactiveProperty<T> prop, T value)
    {
        // Stores the value, then reports changes for this one property only.
        prop.Set(this, value);
        Commit(prop);
    }

    public void SetDirty<T>(BaseReactiveProperty<T> prop)
    {
        prop.SetDirty(this);
    }
    #region Serialization

    

    /// <summary>
    /// SubsystemRegistration runs at the start of each play session, so these statics are rebuilt
    /// even when Unity skips the domain reload.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void InitStatics()
    {
        traceWriter = new CustomTraceWriter();
        defaultSettings = CreateSettings();
        defaultSerializer = CreateSerializer(defaultSettings);
    }
    

    public static CustomTraceWriter traceWriter;
    public static JsonSerializerSettings defaultSettings;
    public static JsonSerializer defaultSerializer;
    private static JsonSerializerSettings CreateSettings()
    {
        // Auto type names write $type only where the runtime type differs from the declared one.
        // Preserved references add $id and $ref, and values equal to their defaults are left out.
        var settings = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Auto,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            DefaultValueHandling = DefaultValueHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            Formatting = Formatting.None,
        };
        // The handler only logs and doesn't set Handled, so Newtonsoft still rethrows the error.
        settings.Error = delegate (object sender, ErrorEventArgs args)
        {
            Debug.Log("args.ErrorContext.Error.Message: " + args.ErrorContext.Error.Message);
            Debug.Log("args.ErrorContext.Error.Message: " + args.ErrorContext.Path);
        };
        settings.Converters.Add(new StringEnumConverter());
        settings.Converters.Add(new VersionConverter());
        settings.Converters.Add(new PathConverter());
        settings.ContractResolver = new ShouldSerializeContractResolver();
        settings.TraceWriter = traceWriter;
        return settings;
    }

    private static JsonSerializer CreateSerializer(JsonSerializerSettings settings)
    {
        return JsonSerializer.Create(settings);
    }

    public string Export(JsonSerializerSettings settings = null)
    {
        if (settings == null)
            settings = defaultSettings;
        var str = JsonConvert.SerializeObject(this, settings);
        return str;
    }

    public static T Import<T>(string str, JsonSerializerSettings settings = null)
    {
        if (settings == null)
            settings = defaultSettings;
        var obj = JsonConvert.DeserializeObject<T>(str, settings);
        return obj;
    }

    public static void Populate(object obj, string str, JsonSerializerSettings settings = null)
    {
        if (settings == null)
            settings = defaultSettings;
        JsonConvert.PopulateObject(str, obj, settings);
    }
    
    /// <summary>
    /// Uses defaultSerializer, which is null until InitStatics has run.
    /// </summary>
    public static T Populate<T>(T obj, JToken token)
    {
        defaultSerializer.Populate(new JTokenReader(token), obj);
        return obj;
    }
    #endregion
}

/// <summary>
/// Keeps the latest trace message that begins with "Started" and ignores every other message.
/// LevelFilter is Info, so Newtonsoft passes info-level messages to it.
/// </summary>
public class CustomTraceWriter : ITraceWriter
{
    public static bool isSerializing;
    private static readonly string BEGINNING = "Started";
    public static string lastMessage;
    public TraceLevel LevelFilter => TraceLevel.Info;

    public void Trace(TraceLevel level, string message, Exception ex)
    {
        if (message.StartsWith(BEGINNING))
        {
            lastMessage = message;
        }
    }
}
