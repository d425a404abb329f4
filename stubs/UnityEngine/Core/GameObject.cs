// Stand-in for Unity's UnityEngine.GameObject: components, tag/layer, SetActive with OnEnable/OnDisable propagation, scene membership.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;   // set on root objects only
        internal bool isAsset;          // a prefab template: never active in hierarchy, in no scene
        bool active = true;

        /// <summary>
        /// Plain fields: any string is kept as tag and any int as layer, where Unity throws for an
        /// undefined tag and only takes layers 0 to 31.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false, null) { }

        public GameObject(string name, params Type[] components) : this(name, false, components) { }

        // asset: created as a prefab template that lives in no scene.
        internal GameObject(string name, bool asset, Type[] componentTypes)
        {
            this.name = name;
            isAsset = asset;
            bool rect = componentTypes != null && Array.IndexOf(componentTypes, typeof(RectTransform)) >= 0;
            var t = rect ? new RectTransform() : new Transform();
            t.gameObject = this;
            components.Add(t);
            if (!asset)
            {
                SceneManager.AddRoot(this, null);
            }
            if (componentTypes != null)
            {
                foreach (var type in componentTypes)
                {
                    if (!typeof(Transform).IsAssignableFrom(type))
                    {
                        AddComponent(type);
                    }
                }
            }
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.parentTransform)
                {
                    var go = t.gameObject;
                    if (!go.active || go.isAsset || go.destroyed)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public Scene scene
        {
            get
            {
                var root = transform.root.gameObject;
                return root.sceneData != null ? new Scene(root.sceneData.handle) : default(Scene);
            }
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            active = value;
            bool now = activeInHierarchy;
            if (!was && now)
            {
                Lifecycle.Activate(this);
            }
            else if (was && !now)
            {
                Lifecycle.Deactivate(this);
            }
        }

        // Sets activeSelf without lifecycle calls (cloning, prefab reading).
        internal void SetActiveRaw(bool value) { active = value; }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(c);
            if (c is MonoBehaviour mb && activeInHierarchy)
            {
                Lifecycle.AwakeAndEnable(mb);
            }
            return c;
        }

        // Adds a created component without lifecycle calls.
        internal void AttachComponent(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    results.Add(t);
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        // The object itself is always searched, its children only when active (or includeInactive).
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var c = GetComponent(type);
            if (c != null)
            {
                return c;
            }
            foreach (var child in transform.children)
            {
                if (includeInactive || child.gameObject.activeInHierarchy)
                {
                    c = child.gameObject.GetComponentInChildren(type, includeInactive);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(this, includeInactive, results, true);
        }

        // The object itself is always searched, its children only when active (or includeInactive).
        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> results, bool self = false)
        {
            if (!includeInactive && !self && !go.activeInHierarchy)
            {
                return;
            }
            foreach (var c in go.components)
            {
                if (c is T t && !c.destroyed)
                {
                    results.Add(t);
                }
            }
            foreach (var child in go.transform.children)
            {
                CollectInChildren(child.gameObject, includeInactive, results);
            }
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInParent(typeof(T), includeInactive);
        }

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parentTransform)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    var c = t.gameObject.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        // ---- find ----

        public static GameObject Find(string name)
        {
            bool path = name.Contains("/");
            foreach (var root in SceneManager.AllRootObjects())
            {
                if (!root.activeInHierarchy)
                {
                    continue;
                }
                if (path)
                {
                    string p = name.StartsWith("/") ? name.Substring(1) : name;
                    int slash = p.IndexOf('/');
                    if (root.name == p.Substring(0, slash))
                    {
                        var t = root.transform.Find(p.Substring(slash + 1));
                        if (t != null && t.gameObject.activeInHierarchy)
                        {
                            return t.gameObject;
                        }
                    }
                    continue;
                }
                var found = FindActive(root, go => go.name == name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        /// <summary>
        /// An undefined tag just finds nothing here; Unity throws for a tag not defined in the
        /// project.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var root in SceneManager.AllRootObjects())
            {
                var found = FindActive(root, go => go.tag == tag);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static GameObject FindActive(GameObject go, Predicate<GameObject> match)
        {
            if (!go.activeInHierarchy)
            {
                return null;
            }
            if (match(go))
            {
                return go;
            }
            foreach (var child in go.transform.children)
            {
                var found = FindActive(child.gameObject, match);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static void CollectActive(GameObject go, Predicate<GameObject> match, List<GameObject> list)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            if (match(go))
            {
                list.Add(go);
            }
            foreach (var child in go.transform.children)
            {
                CollectActive(child.gameObject, match, list);
            }
        }

        // ---- destruction ----

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            if (activeInHierarchy)
            {
                Lifecycle.Deactivate(this);
            }
            MarkDestroyed();
            transform.DetachFromParent();
            SceneManager.RemoveRoot(this);
        }

        void MarkDestroyed()
        {
            foreach (var c in components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Lifecycle.Destroyed(mb);
                }
                c.destroyed = true;
            }
            foreach (var child in transform.children.ToArray())
            {
                child.gameObject.MarkDestroyed();
            }
            destroyed = true;
        }
    }
}
