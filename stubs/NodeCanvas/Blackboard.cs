// Stand-in for NodeCanvas' blackboards: IBlackboard, the plain graph-local BlackboardSource and the Blackboard component.
// Variables are kept by name; a lookup that misses falls back to the parent blackboard.
// Serialized form (Serialize/Deserialize, graph files, the component's _serializedBlackboard):
//   { "variableName": { "type": "System.Int32", "value": 3, "exposed": true }, ... }
// "type" is resolved by ParadoxNotion.ReflectionTools.GetType ("int", "string", "List<string>", full names);
// "value" is read with Newtonsoft.Json; "exposed" marks variables a SubTree may map (isExposedPublic).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ParadoxNotion;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public interface IBlackboard
    {
        string name { get; }
        IBlackboard parent { get; }
        Dictionary<string, Variable> variables { get; set; }

        Variable GetVariable(string varName, Type ofType = null);
        T GetVariableValue<T>(string varName);
        Variable AddVariable(string varName, Type type, object value = null);
        string Serialize(List<UnityEngine.Object> references, bool pretty = false);
    }

    // A blackboard that is not a component: the variables a graph file declares.
    public class BlackboardSource : IBlackboard
    {
        public string name { get; set; } = "Local Blackboard";
        public IBlackboard parent { get; set; }
        public Dictionary<string, Variable> variables { get; set; } = new Dictionary<string, Variable>();

        /// <summary>
        /// ofType is ignored here, so the first variable of that name is returned whatever its
        /// type, while NodeCanvas skips a variable that cannot be converted to ofType.
        /// </summary>
        public Variable GetVariable(string varName, Type ofType = null)
        {
            if (string.IsNullOrEmpty(varName))
                return null;
            if (variables.TryGetValue(varName, out var variable))
                return variable;
            return parent?.GetVariable(varName, ofType);
        }

        public T GetVariableValue<T>(string varName)
        {
            var variable = GetVariable(varName, typeof(T));
            if (variable == null)
                return default;
            var value = Variable.Convert(variable.value, typeof(T));
            return value == null ? default : (T)value;
        }

        public Variable AddVariable(string varName, Type type, object value = null)
        {
            if (variables.TryGetValue(varName, out var existing) && existing.varType == type)
            {
                if (value != null)
                    existing.value = value;
                return existing;
            }
            var variable = Variable.Create(varName, type, value);
            variables[varName] = variable;
            return variable;
        }

        public string Serialize(List<UnityEngine.Object> references, bool pretty = false)
        {
            var root = new JObject();
            foreach (var variable in variables.Values)
            {
                var entry = new JObject { ["type"] = TypeName(variable.varType), ["value"] = ToToken(variable.value, references) };
                if (variable.isExposedPublic)
                    entry["exposed"] = true;
                root[variable.name] = entry;
            }
            return root.ToString(pretty ? Formatting.Indented : Formatting.None);
        }

        public bool Deserialize(string json, List<UnityEngine.Object> references, bool removeMissingVariables = true)
        {
            if (string.IsNullOrEmpty(json))
                return false;
            var root = JObject.Parse(json);
            var read = ReadVariables(root, references);
            if (removeMissingVariables)
            {
                var keep = new HashSet<string>();
                foreach (var variable in read)
                    keep.Add(variable.name);
                foreach (var key in new List<string>(variables.Keys))
                    if (!keep.Contains(key))
                        variables.Remove(key);
            }
            foreach (var variable in read)
            {
                if (variables.TryGetValue(variable.name, out var existing) && existing.varType == variable.varType)
                    existing.value = variable.value;
                else
                    variables[variable.name] = variable;
            }
            return true;
        }

        // Reads variable entries of the serialized form; entries whose type cannot be resolved are skipped.
        public static List<Variable> ReadVariables(JObject root, List<UnityEngine.Object> references = null)
        {
            var list = new List<Variable>();
            if (root == null)
                return list;
            foreach (var property in root.Properties())
            {
                var entry = property.Value as JObject;
                var type = ReflectionTools.GetType((string)entry?["type"]);
                if (type == null)
                {
                    Debug.LogError($"Blackboard variable '{property.Name}': unknown type '{entry?["type"]}'");
                    continue;
                }
                var variable = Variable.Create(property.Name, type, FromToken(entry["value"], type, references));
                variable.isExposedPublic = (bool?)entry["exposed"] ?? false;
                list.Add(variable);
            }
            return list;
        }

        static string TypeName(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return "List<" + TypeName(type.GetGenericArguments()[0]) + ">";
            return type.FullName;
        }

        static JToken ToToken(object value, List<UnityEngine.Object> references)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case Vector2 v2:
                    return new JObject { ["x"] = v2.x, ["y"] = v2.y };
                case Vector3 v3:
                    return new JObject { ["x"] = v3.x, ["y"] = v3.y, ["z"] = v3.z };
                case UnityEngine.Object obj:
                    // Unity objects go to the references list, as NodeCanvas does; without one they are dropped.
                    if (references == null)
                        return JValue.CreateNull();
                    references.Add(obj);
                    return new JObject { ["$ref"] = references.Count - 1 };
                default:
                    try
                    {
                        return JToken.FromObject(value);
                    }
                    catch (JsonException)
                    {
                        return JValue.CreateNull();
                    }
            }
        }

        static object FromToken(JToken token, Type type, List<UnityEngine.Object> references)
        {
            if (token == null || token.Type == JTokenType.Null)
                return null;
            if (token is JObject o && o["$ref"] != null)
            {
                var index = (int)o["$ref"];
                return references != null && index < references.Count ? references[index] : null;
            }
            if (type == typeof(Vector2))
                return new Vector2((float?)token["x"] ?? 0f, (float?)token["y"] ?? 0f);
            if (type == typeof(Vector3))
                return new Vector3((float?)token["x"] ?? 0f, (float?)token["y"] ?? 0f, (float?)token["z"] ?? 0f);
            return token.ToObject(type);
        }
    }

    // The blackboard component of a game object (the units' prefabs carry one).
    public class Blackboard : MonoBehaviour, IBlackboard
    {
        // Initial variables in the serialized form above, as a prefab file sets them.
        [SerializeField] string _serializedBlackboard;

        [NonSerialized] BlackboardSource _source;

        BlackboardSource source
        {
            get
            {
                if (_source == null)
                {
                    _source = new BlackboardSource();
                    if (!string.IsNullOrEmpty(_serializedBlackboard))
                        _source.Deserialize(_serializedBlackboard, null, false);
                }
                return _source;
            }
        }

        public IBlackboard parent
        {
            get => source.parent;
            set => source.parent = value;
        }

        public Dictionary<string, Variable> variables
        {
            get => source.variables;
            set => source.variables = value;
        }

        public Variable GetVariable(string varName, Type ofType = null) => source.GetVariable(varName, ofType);
        public T GetVariableValue<T>(string varName) => source.GetVariableValue<T>(varName);
        public Variable AddVariable(string varName, Type type, object value = null) => source.AddVariable(varName, type, value);

        public string Serialize(List<UnityEngine.Object> references, bool pretty = false) => source.Serialize(references, pretty);

        public bool Deserialize(string json, List<UnityEngine.Object> references, bool removeMissingVariables = true)
        {
            return source.Deserialize(json, references, removeMissingVariables);
        }
    }
}
