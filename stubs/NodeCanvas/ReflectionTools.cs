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
        public static Type GetType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;
            if (cache.TryGetValue(typeName, out var type))
                return type;
            type = Resolve(typeName.Trim());
            if (type != null)
                cache[typeName] = type;
            return type;
        }

        static Type Resolve(string name)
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
            var candidates = assemblies.SelectMany(SafeTypes).Where(t => t.Name == name && !t.IsNested).ToList();
            return candidates.FirstOrDefault(t => string.IsNullOrEmpty(t.Namespace)) ?? candidates.FirstOrDefault();
        }

        static IEnumerable<Type> SafeTypes(System.Reflection.Assembly assembly)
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
