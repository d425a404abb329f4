// Stand-in for NodeCanvas' blackboard variables and BBParameters: named values, parameters bound to them by name.
using System;
using System.Collections.Generic;

namespace NodeCanvas.Framework
{
    public abstract class Variable
    {
        public string name;
        public bool isExposedPublic;

        // Variables are identified by name (a graph instance is re-read from the same file as its asset).
        public string ID => name;
        /// <summary>
        /// Always false in this stub; in NodeCanvas a variable can be bound to a property or field
        /// of a component, and this reports whether it is.
        /// </summary>
        public bool isPropertyBound => false;
        public abstract Type varType { get; }

        public object value
        {
            get => boxedValue;
            set => boxedValue = value;
        }

        protected abstract object boxedValue { get; set; }

        public static Variable Create(string name, Type type, object value = null)
        {
            var variable = (Variable)Activator.CreateInstance(typeof(Variable<>).MakeGenericType(type));
            variable.name = name;
            if (value != null)
                variable.value = value;
            return variable;
        }

        internal static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
                return value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
            if (value is Newtonsoft.Json.Linq.JToken token)
                return token.ToObject(type);
            return value;
        }

        public override string ToString() => $"${name}";
    }

    public class Variable<T> : Variable
    {
        T _value;

        public new T value
        {
            get => _value;
            set => _value = value;
        }

        public override Type varType => typeof(T);

        protected override object boxedValue
        {
            get => _value;
            set => _value = value == null ? default : (T)Convert(value, typeof(T));
        }
    }

    // Separator rows of the blackboard inspector; carry no value.
    public class VariableSeperator
    {
    }

    public abstract class BBParameter
    {
        string _name;
        IBlackboard _bb;

        // The variable name this parameter reads and writes; null when it holds its own value.
        public string name
        {
            get => _name;
            set => _name = value;
        }

        public bool useBlackboard
        {
            get => _name != null;
            set
            {
                if (!value)
                    _name = null;
                else if (_name == null)
                    _name = string.Empty;
            }
        }

        public IBlackboard bb
        {
            get => _bb;
            set => _bb = value;
        }

        public bool isNone => _name == string.Empty;
        public bool isDefined => !string.IsNullOrEmpty(_name);
        public abstract Type varType { get; }

        // The bound variable (searched up the blackboard's parents), or null.
        public Variable varRef => isDefined ? _bb?.GetVariable(_name) : null;

        public object value
        {
            get => objectValue;
            set => objectValue = value;
        }

        protected abstract object literal { get; set; }

        protected object objectValue
        {
            get
            {
                if (!useBlackboard)
                    return literal;
                var variable = varRef;
                return variable == null ? null : Variable.Convert(variable.value, varType);
            }
            set
            {
                if (!useBlackboard)
                {
                    literal = Variable.Convert(value, varType);
                    return;
                }
                if (!isDefined)
                    return;
                var variable = varRef;
                if (variable != null)
                    variable.value = value;
                else if (_bb != null)
                {
                    // A missing variable is created on the outermost blackboard (the owner's), so it is shared and saved.
                    var target = _bb;
                    while (target.parent != null)
                        target = target.parent;
                    target.AddVariable(_name, varType, value);
                }
            }
        }

        public override string ToString() => useBlackboard ? (isNone ? "NONE" : "$" + _name) : $"{objectValue}";
    }

    public class BBParameter<T> : BBParameter
    {
        T _value;

        public BBParameter()
        {
        }

        public new T value
        {
            get
            {
                if (!useBlackboard)
                    return _value;
                var v = objectValue;
                return v == null ? default : (T)v;
            }
            set
            {
                if (!useBlackboard)
                    _value = value;
                else
                    objectValue = value;
            }
        }

        public override Type varType => typeof(T);

        protected override object literal
        {
            get => _value;
            set => _value = value == null ? default : (T)value;
        }
    }
}

namespace NodeCanvas.Framework.Internal
{
    // A parameter whose type is chosen at run time.
    public class BBObjectParameter : BBParameter
    {
        Type _type = typeof(object);
        object _value;

        public BBObjectParameter()
        {
        }

        public void SetType(Type type)
        {
            _type = type ?? typeof(object);
        }

        public override Type varType => _type;

        protected override object literal
        {
            get => _value;
            set => _value = value;
        }
    }

    // Maps a sub-graph variable (by ID) to a parent blackboard variable or to a fixed value.
    public class BBMappingParameter : BBObjectParameter
    {
        public string targetSubGraphVariableID { get; private set; }
        public bool canRead { get; set; }
        public bool canWrite { get; set; }

        public BBMappingParameter()
        {
        }

        public BBMappingParameter(Variable subVariable)
        {
            targetSubGraphVariableID = subVariable.ID;
            SetType(subVariable.varType);
        }
    }
}
