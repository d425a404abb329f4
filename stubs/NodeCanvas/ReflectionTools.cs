// Stand-in for ParadoxNotion.ReflectionTools: resolves the type names written in graph and blackboard files.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ParadoxNotion
{
    public static class ReflectionTools
    {
        static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();

        static readonly Dictionary<string, Type> aliases = new Dictionary<string, Type>
        {
            { "bool", typeof(bool) }, { "int", typeof(int) }, { "float", typeof(float) },
            { "double", typeof(double) }, { "long", typeof(long) }, { "string", typeof(string) },
            { "object", typeof(object) },
        };

        // Accepts C# aliases, full names ("System.Int32", "BT.DefaultAttack.FollowPath"), simple class names
        // (a type in the global namespace wins over namespaced ones of the same name) and "List<T>".
        public static Type GetType(string typeName) => GetType(typeName, typeof(object));

        // As above, among the types deriving from baseType; a simple name that several namespaced types share (and no
        // global one) is an error: the file must give the full name.
        public static Type GetType(string typeName, Type baseType)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;
            var key = typeName + "|" + baseType.FullName;
            if (cache.TryGetValue(key, out var type))
                return type;
            type = Resolve(typeName.Trim(), baseType);
            if (type != null)
                cache[key] = type;
            return type;
        }

        static Type Resolve(string name, Type baseType)
        {
            if (aliases.TryGetValue(name, out var alias))
                return alias;
            if (name.StartsWith("List<") && name.EndsWith(">"))
            {
                var element = GetType(name.Substring(5, name.Length - 6));
                return element == null ? null : typeof(List<>).MakeGenericType(element);
            }
            var type = Type.GetType(name);
            if (type != null)
                return type;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                type = assembly.GetType(name);
                if (type != null)
                    return type;
            }
            var candidates = assemblies.SelectMany(SafeTypes).Where(t => t.Name == name && !t.IsNested && baseType.IsAssignableFrom(t)).ToList();
            var global = candidates.FirstOrDefault(t => string.IsNullOrEmpty(t.Namespace));
            if (global != null || candidates.Count <= 1)
                return global ?? candidates.FirstOrDefault();
            throw new ArgumentException($"Type name '{name}' is ambiguous ({string.Join(", ", candidates.Select(t => t.FullName))}): give the full name");
        }

        internal static IEnumerable<Type> SafeTypes(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
