/*
 * Pooled effect model. Get and Clone pop a released instance of the type from a per-type stack, or
 * create one. Release pushes the instance back after the virtual OnRelease resets its fields, and
 * subclass overrides clear their own fields before calling the base. Clone copies the shared
 * fields and clones each live addon onto the copy. Before serialization the model stores its view
 * position and registers a proxy for the view.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;


    public class M_Effect : Model
    {
        /// <summary>
        /// Free instances, one stack per type, shared across the process; Release creates a stack
        /// the first time a type is released.
        /// </summary>
        static Dictionary<Type, Stack<M_Effect>> _cache = new Dictionary<Type, Stack<M_Effect>>();
        
        [JsonIgnore] public IPrefabEffect view;
        public string address;
        public List<IAddon> addons = new List<IAddon>();
        public bool hasParent;
        public bool isInvisible;
        public M_Unit unit;

        public Vector3 pos;

        
        public static M_Effect Get()
        {
            return Get<M_Effect>();
        }
        
        public static TEffectModel Get<TEffectModel>() where TEffectModel : M_Effect, new()
        {
            TEffectModel model;
            if (_cache.TryGetValue(typeof(TEffectModel), out var stack) && stack.Count > 0)
                model = (TEffectModel)stack.Pop();
            else 
                model = new TEffectModel();

            // Pooled instances come back with disposed still set by Release, so it is cleared
            // here.
            model.disposed = false;
            return model;
        }
        

        public virtual M_Effect Clone()
        {
            // GetType picks the runtime subclass, so overrides can cast the result to their own
            // type.
            M_Effect effect = _cache.TryGetValue(GetType(), out var stack) && stack.Count > 0
                ? stack.Pop()
                : (M_Effect)Activator.CreateInstance(GetType());

            effect.disposed = false;
            effect.address = address;
            effect.pos = pos;
            effect.hasParent = hasParent;
            effect.isInvisible = isInvisible;
            effect.view = view;

            for (int i = 0; i < addons.Count; i++)
            {
                // Null and finished addons are dropped rather than copied.
                if (addons[i] != null && !addons[i].IsFinished)
                {
                    var addon = addons[i].Clone();
                    
                    // Effect addons are initialised with the new copy, not with the source.
                    if (addon is IEffectAddon effectAddon)
                        effectAddon.Init(effect);
                    
                    effect.addons.Add(addon);
                }
            }
            
            return effect;
        }
        
        
        public void Release()
        {
            // A second Release returns here, so the same instance is not pushed onto the stack
            // twice.
            if (disposed)
                return;

            disposed = true;
            OnRelease();

            if (!_cache.TryGetValue(modelType, out var stack))
            {
                stack = new Stack<M_Effect>();
                _cache.Add(modelType, stack);
            }

            stack.Push(this);
        }


        protected virtual void OnRelease()
        {
            view = null;
            address = null;
            hasParent = false;
            isInvisible = false;
            unit = null;
            addons.Clear();
            pos = Vector3.zero;
        }


        [OnSerializing]
        protected void OnSerializingMethod(StreamingContext context)
        {
            if (unit != null && unit.disposed)
                Debug.LogError($"Tried to serialize effect {address}. Unit with id {unit.ID} is disposed");
            
            // Parented effects keep their stored pos; unparented ones take it from the view, which
            // must then be set.
            if (!hasParent)
                pos = view.transform.position;

            Global.Root.session.proxies.Add(this, MBConverter.ConvertMB(view));
        }
    }
