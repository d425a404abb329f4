// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour: component access, enabled with OnEnable/OnDisable, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
            internal set { owner = value; }
        }

        public Transform transform { get { return owner?.transform; } }

        public string tag
        {
            get { return owner.tag; }
            // Any string can be set as a tag here; Unity throws for a tag not defined in the
            // project.
            set { owner.tag = value; }
        }

        internal override string GetName() { return owner != null ? owner.name : base.GetName(); }

        internal override void SetName(string value)
        {
            if (owner != null)
            {
                owner.name = value;
            }
            else
            {
                base.SetName(value);
            }
        }

        /// <summary>
        /// A plain string comparison: an undefined tag just gives false, where Unity also logs an
        /// error for it.
        /// </summary>
        public bool CompareTag(string tag) { return owner.tag == tag; }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(false); }

        internal override void DestroyNow()
        {
            if (destroyed || owner == null)
            {
                destroyed = true;
                return;
            }
            if (this is Transform)
            {
                Debug.LogError("Destroying the Transform component is not permitted.");
                return;
            }
            if (this is MonoBehaviour mb)
            {
                Lifecycle.DisableIfEnabled(mb);
                Lifecycle.Destroyed(mb);
            }
            destroyed = true;
            owner.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (this is MonoBehaviour mb && gameObject != null && gameObject.activeInHierarchy)
                {
                    if (value)
                    {
                        Lifecycle.EnableIfAwake(mb);
                    }
                    else
                    {
                        Lifecycle.DisableIfEnabled(mb);
                    }
                }
            }
        }

        // Sets enabled without lifecycle calls (cloning, prefab reading).
        internal void SetEnabledRaw(bool value) { isEnabled = value; }

        public bool isActiveAndEnabled
        {
            get { return isEnabled && gameObject != null && gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state, kept by Lifecycle/UnityPlayer.
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;
        internal bool registered;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return CoroutineRunner.Start(this, routine);
        }
    }
}
