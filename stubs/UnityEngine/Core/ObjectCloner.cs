// Stand-in for Unity's Instantiate: clones a GameObject hierarchy, copying serialized fields and remapping references inside the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        const int MaxDepth = 10;
        static readonly Assembly StubAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null)
            {
                return CloneAsset(original);
            }

            var map = new Dictionary<Object, Object>();
            var root = CloneHierarchy(srcRoot, map);
            root.name = srcRoot.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
            }

            var src = srcRoot.transform;
            var t = root.transform;
            Vector3 worldPos = src.position;
            Quaternion worldRot = src.rotation;
            if (parent != null)
            {
                t.SetParentRaw(parent);
            }
            else
            {
                root.isAsset = false;
                SceneManagement.SceneManager.AddRoot(root, null);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent == null || worldPositionStays)
            {
                t.position = worldPos;
                t.rotation = worldRot;
            }

            if (root.activeInHierarchy)
            {
                Lifecycle.Activate(root);
            }
            return original is GameObject ? root : map[original];
        }

        static Object CloneAsset(Object original)
        {
            Object copy;
            if (original is ScriptableObject)
            {
                copy = ScriptableObject.CreateInstance(original.GetType());
                CopyFields(original, copy, null, 0);
            }
            else
            {
                copy = (Object)MemberwiseCloneMethod.Invoke(original, null);
                copy.instanceId = Object.NextInstanceId();
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }

        internal static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var srcT = src.transform;
            var go = new GameObject(src.name, true, srcT is RectTransform ? new[] { typeof(RectTransform) } : null);
            go.SetActiveRaw(src.activeSelf);
            go.tag = src.tag;
            go.layer = src.layer;
            var t = go.transform;
            t.localPosition = srcT.localPosition;
            t.localRotation = srcT.localRotation;
            t.localScale = srcT.localScale;
            if (srcT is RectTransform srcRect)
            {
                var rect = (RectTransform)t;
                rect.anchorMin = srcRect.anchorMin;
                rect.anchorMax = srcRect.anchorMax;
                rect.pivot = srcRect.pivot;
                rect.sizeDelta = srcRect.sizeDelta;
            }
            map[src] = go;
            map[srcT] = t;
            for (int i = 1; i < src.components.Count; i++)
            {
                var c = src.components[i];
                if (c.destroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).SetEnabledRaw(b.enabled);
                }
                go.AttachComponent(copy);
                map[c] = copy;
            }
            foreach (var child in srcT.children)
            {
                CloneHierarchy(child.gameObject, map).transform.SetParentRaw(t);
            }
            return go;
        }

        // Fields that take part in a copy: for the game's types Unity's serialization rules
        // (public or [SerializeField], not [NonSerialized]); for stand-in types every instance field
        // but delegates. The core base classes' own state is never copied.
        static FieldInfo[] FieldsOf(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields))
            {
                return fields;
            }
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                bool stub = t.Assembly == StubAssembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || IsDelegateLike(f.FieldType))
                    {
                        continue;
                    }
                    if (stub || f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                    {
                        list.Add(f);
                    }
                }
            }
            fields = list.ToArray();
            fieldCache[type] = fields;
            return fields;
        }

        static bool IsDelegateLike(Type type)
        {
            if (typeof(Delegate).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return IsDelegateLike(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                foreach (var arg in type.GetGenericArguments())
                {
                    if (typeof(Delegate).IsAssignableFrom(arg))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // Returned by CopyValue for a value Unity would not serialize: the clone keeps its own.
        static readonly object Skip = new object();

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in FieldsOf(src.GetType()))
            {
                var value = CopyValue(f.GetValue(src), map, depth + 1, f.DeclaringType.Assembly == StubAssembly);
                if (value != Skip)
                {
                    f.SetValue(dst, value);
                }
            }
        }

        // stub: the field belongs to a stand-in type (any class value is copied or shared, never skipped).
        static object CopyValue(object value, Dictionary<Object, Object> map, int depth, bool stub)
        {
            // A null field stays null in the clone here; Unity's serializer gives a [Serializable]
            // class field a fresh instance instead.
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map != null && map.TryGetValue(o, out var mapped) ? mapped : o;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            if (depth > MaxDepth)
            {
                return Skip;
            }
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    var item = CopyValue(array.GetValue(i), map, depth + 1, stub);
                    copy.SetValue(item == Skip ? null : item, i);
                }
                return copy;
            }
            // Nested lists and arrays are copied here too; Unity serializes only one level of
            // array or list.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    var c = CopyValue(item, map, depth + 1, stub);
                    copy.Add(c == Skip ? null : c);
                }
                return copy;
            }
            if (type.IsValueType)
            {
                if (type.Assembly == StubAssembly || type.Assembly == typeof(object).Assembly)
                {
                    return value;
                }
                CopyFields(value, value, map, depth);
                return value;
            }
            // A [Serializable] dictionary of the game's is copied entry by entry in this stub,
            // which Unity's serializer never does.
            if (value is IDictionary dict && (stub || type.IsDefined(typeof(SerializableAttribute), false)))
            {
                var copy = (IDictionary)New(type);
                copy.Clear();
                foreach (DictionaryEntry e in dict)
                {
                    copy[CopyValue(e.Key, map, depth + 1, stub)] = CopyValue(e.Value, map, depth + 1, stub);
                }
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
            {
                var copy = New(type);
                CopyFields(value, copy, map, depth);
                return copy;
            }
            return stub ? value : Skip;
        }

        internal static object New(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
