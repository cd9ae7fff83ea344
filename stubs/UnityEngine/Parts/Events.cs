// Stand-in for Unity's engine (UnityEngine.Events): UnityEvent with runtime and serialized ("persistent") listeners.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// A listener as the inspector wires it: a method of target, called with argument (an Object, remapped to the
    /// clone by Instantiate) or value (a bool/int/float/string/enum kept as text), else with the event's own
    /// arguments when the method takes them, else with none.
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public Object argument;
        public string value;
        public bool hasArgument;
    }

    public abstract class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();

        /// <summary>Wires a serialized listener (host scene building). argument: an Object, a primitive, or null.</summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            persistentCalls.Add(new PersistentCall
            {
                target = target,
                methodName = methodName,
                argument = argument as Object,
                value = argument is Object || argument == null ? null : Convert.ToString(argument, CultureInfo.InvariantCulture),
                hasArgument = argument != null
            });
        }

        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in persistentCalls.ToArray())
            {
                if (call.target == null || string.IsNullOrEmpty(call.methodName))
                {
                    continue;
                }
                object[] given = call.hasArgument ? new object[] { (object)call.argument ?? call.value } : args;
                MethodInfo method = Find(call.target.GetType(), call.methodName, given) ?? (call.hasArgument ? null : Find(call.target.GetType(), call.methodName, new object[0]));
                if (method == null)
                {
                    throw new MissingMethodException(call.target.GetType().Name, call.methodName);
                }
                var pars = method.GetParameters();
                var pass = new object[pars.Length];
                for (int i = 0; i < pass.Length; i++)
                {
                    pass[i] = given[i] is string s && pars[i].ParameterType != typeof(string) ? Parse(s, pars[i].ParameterType) : given[i];
                }
                try
                {
                    method.Invoke(call.target, pass);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        private static object Parse(string text, Type type) =>
            type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        private static MethodInfo Find(Type type, string name, object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(flags))
                {
                    var pars = m.GetParameters();
                    if (m.Name != name || pars.Length != args.Length)
                    {
                        continue;
                    }
                    bool fits = true;
                    for (int i = 0; i < pars.Length; i++)
                    {
                        var p = pars[i].ParameterType;
                        fits &= args[i] == null ? !p.IsValueType : p.IsInstanceOfType(args[i]) || args[i] is string && (p.IsPrimitive || p.IsEnum);
                    }
                    if (fits)
                    {
                        return m;
                    }
                }
            }
            return null;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] private UnityAction _calls;

        public void AddListener(UnityAction call) => _calls += call;

        public void Invoke()
        {
            InvokePersistent();
            _calls?.Invoke();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] private UnityAction<T0> _calls;

        public void AddListener(UnityAction<T0> call) => _calls += call;

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            _calls?.Invoke(arg0);
        }
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        /// <summary>
        /// Unity's two-argument event also takes runtime listeners through AddListener. This one
        /// has none, so Invoke runs only the persistent calls.
        /// </summary>
        public void Invoke(T0 arg0, T1 arg1) => InvokePersistent(arg0, arg1);
    }
}
