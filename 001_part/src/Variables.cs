/*
 * Caches variables by full path and builds missing ones on demand from the "root" variable, which
 * wraps the root model. GetVariable walks the dot-separated path, creating each missing segment
 * through Variable.Create as a child of the one before it. Example: "a.items[1]" creates "a", then
 * "a.items", then "a.items[1]" as a child of "a.items".
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using static UnityHelpers;

public class Variables
{
    private Dictionary<string, Variable> variables = new Dictionary<string, Variable>();
    private Assembly rootAssembly;


    public Variables(Model root, Type type)
    {
        // Invokes the C_Variable(Model) constructor for the given root type. Paths with a "Type!"
        // prefix resolve that type in the root type's assembly.
        var constructor = typeof(C_Variable<>).MakeGenericType(type).GetConstructor(new Type[]{typeof(Model)});
        variables.Add("root", constructor.Invoke(new object[]{root}) as Variable);
        rootAssembly = Assembly.GetAssembly(type);
    }

    public Variable GetVariable(string path)
    {
        if (variables.TryGetValue(path, out var variable))
        {
            return variable;
        }
        var split = path.Split('.');
        var key = "";
        var current = variables["root"];
        for (int i = 0; i < split.Length; i++)
        {
            int prevLength = key.Length;
            key += split[i];
            var p = key;
            
            // The search starts at this segment's first character, so brackets in earlier segments
            // are skipped.
            var indexStart = key.IndexOf('[', prevLength);
            string index = null;
            if (indexStart != -1)
            {
                var indexEnd = key.IndexOf(']', prevLength);
                index = key.Substring(indexStart + 1, indexEnd - indexStart - 1);
                p = key.Substring(0, indexStart);
            }

            variables.TryGetValue(p, out var child);
            if (child == null)
            {
                child = Variable.Create(rootAssembly, p, current);
                current.AddChild(child);
                variables.Add(p, child);
            }

            current = child;

            if (index != null)
            {
                variables.TryGetValue(key, out child);
                if (child == null)
                {
                    child = Variable.Create(rootAssembly, key, current);
                    current.AddChild(child);
                    variables.Add(key, child);
                }
                current = child;
            }
            // The key builds up the full dotted prefix, so each cache entry is stored under its
            // whole path.
            key += '.';
        }
        return current;
    }

    /// <summary>
    /// The cast throws InvalidCastException when T differs from the type declared at that path.
    /// </summary>
    public C_Variable<T> GetVariable<T>(string path) => (C_Variable<T>)GetVariable(path);
}
