// Stand-in for NodeCanvas' tasks: Task, ActionTask(<T>), ConditionTask(<T>), run by behaviour-tree nodes and FSM states.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public abstract class Task
    {
        static readonly Dictionary<Type, FieldInfo[]> parameterFields = new Dictionary<Type, FieldInfo[]>();

        Component _agent;
        Component _ownerAgent;
        IBlackboard _blackboard;
        bool _initialized;
        bool _bound;

        protected Task()
        {
            // Parameter fields the graph file leaves out still hold a (literal, default) parameter.
            foreach (var field in ParameterFields(GetType()))
                if (field.GetValue(this) == null)
                    field.SetValue(this, Activator.CreateInstance(field.FieldType));
        }

        public Graph ownerSystem { get; internal set; }

        // The component type the agent is taken as (ActionTask<T>/ConditionTask<T> ask for T).
        public virtual Type agentType => typeof(Component);
        public Component agent => _agent;
        public IBlackboard blackboard => _blackboard;

        public virtual string name => GetType().Name;
        public string info => GetInfo();
        protected virtual string GetInfo() => name;

        // Called once, when the task first gets its agent; returns an error text to fail the task, or null.
        protected virtual string OnInit() => null;

        // Binds the task to an agent and blackboard; false when the agent lacks agentType or OnInit fails.
        public bool Set(Component newAgent, IBlackboard newBlackboard)
        {
            if (!ReferenceEquals(newBlackboard, _blackboard))
            {
                _blackboard = newBlackboard;
                foreach (var field in ParameterFields(GetType()))
                    if (field.GetValue(this) is BBParameter parameter)
                        parameter.bb = newBlackboard;
            }
            if (_initialized && ReferenceEquals(newAgent, _ownerAgent))
                return _bound;
            _initialized = true;
            _bound = false;
            _ownerAgent = newAgent;
            _agent = newAgent == null || agentType.IsInstanceOfType(newAgent) ? newAgent : newAgent.GetComponent(agentType);
            if (_agent == null && newAgent != null)
            {
                Debug.LogError($"Task '{name}': the agent '{newAgent.name}' has no {agentType.Name}");
                return false;
            }
            var error = OnInit();
            if (error != null)
            {
                Debug.LogError($"Task '{name}': {error}");
                return false;
            }
            return _bound = true;
        }

        internal static FieldInfo[] ParameterFields(Type type)
        {
            if (parameterFields.TryGetValue(type, out var fields))
                return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Task); t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(BBParameter).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
                        list.Add(field);
            return parameterFields[type] = list.ToArray();
        }

        public override string ToString() => info;
    }

    public abstract class ActionTask : Task
    {
        float timeStarted;
        bool latched;

        public Status status { get; private set; } = Status.Resting;
        public bool isRunning => status == Status.Running;
        public bool isPaused { get; private set; }

        // One tick: starts the action (OnExecute, then OnUpdate) or, while it runs, calls OnUpdate.
        public Status Execute(Component agent, IBlackboard blackboard)
        {
            if (isPaused)
            {
                isPaused = false;
                OnResume();
            }
            if (status == Status.Running)
            {
                OnUpdate();
                return status;
            }
            if (latched)
            {
                latched = false;
                return status;
            }
            if (!Set(agent, blackboard))
                return status = Status.Failure;
            timeStarted = Time.time;
            status = Status.Running;
            OnExecute();
            if (status == Status.Running)
                OnUpdate();
            return status;
        }

        // true/false finish the action; null interrupts it (OnStop(true)).
        public void EndAction(bool? success)
        {
            if (status != Status.Running)
            {
                // Ended before it started (e.g. from a delayed callback): the next Execute returns this result.
                if (success.HasValue && status == Status.Resting)
                {
                    status = success.Value ? Status.Success : Status.Failure;
                    latched = true;
                }
                return;
            }
            status = success.HasValue ? (success.Value ? Status.Success : Status.Failure) : Status.Resting;
            isPaused = false;
            OnStop(!success.HasValue);
        }

        public void Pause()
        {
            if (!isRunning || isPaused)
                return;
            isPaused = true;
            OnPause();
        }

        // Back to Resting without OnStop, after the node that ran it is reset.
        internal void ResetStatus()
        {
            if (status != Status.Running)
            {
                status = Status.Resting;
                latched = false;
            }
        }

        protected virtual void OnExecute()
        {
        }

        protected virtual void OnUpdate()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnStop(bool interrupted)
        {
            OnStop();
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnResume()
        {
        }
    }

    public abstract class ActionTask<T> : ActionTask where T : class
    {
        public override Type agentType => typeof(T);
        public new T agent => base.agent as T;
    }

    public abstract class ConditionTask : Task
    {
        public bool invert;

        // Checks the condition (OnCheck, inverted when invert is set); false when the task cannot bind.
        public bool CheckOnce(Component agent, IBlackboard blackboard)
        {
            if (!Set(agent, blackboard))
                return false;
            return OnCheck() != invert;
        }

        public bool Check(Component agent, IBlackboard blackboard) => CheckOnce(agent, blackboard);

        protected virtual bool OnCheck() => true;
    }

    public abstract class ConditionTask<T> : ConditionTask where T : class
    {
        public override Type agentType => typeof(T);
        public new T agent => base.agent as T;
    }
}
