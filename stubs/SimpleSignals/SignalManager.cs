// Stand-in for the SimpleSignals library's SignalManager (outside library, written from the callers
// in src/): a component that holds one instance of each registered signal type. BindSignals adds an
// object's [ListenTo] methods as listeners, UnbindSignals removes them, and Invoke<T> calls the
// listeners of T with the given arguments. Invoking a type this manager never registered throws.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace SimpleSignals
{
    public class SignalManager : MonoBehaviour
    {
        private readonly Dictionary<Type, Signal> signals = new Dictionary<Type, Signal>();

        private static readonly Dictionary<Type, List<KeyValuePair<MethodInfo, ListenToAttribute>>> listenerMethods =
            new Dictionary<Type, List<KeyValuePair<MethodInfo, ListenToAttribute>>>();

        /// <summary>
        /// Registers the types the context names; with null, every concrete Signal type in the loaded
        /// assemblies. A type registered before keeps its signal and listeners.
        /// </summary>
        public void RegisterSignalTypes(SignalContext context)
        {
            IEnumerable<Type> types = context == null ? AllSignalTypes() : context.CollectSignalTypes();
            foreach (Type type in types)
            {
                if (!signals.ContainsKey(type))
                {
                    signals[type] = (Signal)Activator.CreateInstance(type);
                }
            }
        }

        /// <summary>
        /// Calls the listeners of T. The arguments must match T's parameters in number and type.
        /// </summary>
        public void Invoke<T>(params object[] args) where T : Signal
        {
            Signal signal;
            if (!signals.TryGetValue(typeof(T), out signal))
            {
                throw new ApplicationException("Signal " + typeof(T).Name + " is not registered with this SignalManager");
            }
            signal.Dispatch(args);
        }

        /// <summary>
        /// Adds every [ListenTo] method of the listener (public or not, inherited too) to the
        /// manager's signals. A method that takes no parameters is called with none; otherwise its
        /// parameters must be the signal's. A signal type the manager has not registered is skipped
        /// with a warning, since it can never be invoked there.
        /// </summary>
        public static void BindSignals(SignalManager manager, object listener)
        {
            Check(manager, listener);
            foreach (KeyValuePair<MethodInfo, ListenToAttribute> entry in ListenerMethods(listener.GetType()))
            {
                Signal signal;
                if (!manager.signals.TryGetValue(entry.Value.SignalType, out signal))
                {
                    Debug.LogWarning("SignalManager: " + entry.Value.SignalType.Name + " is not registered; "
                        + listener.GetType().Name + "." + entry.Key.Name + " is not bound");
                    continue;
                }
                signal.AddListener(CreateListener(signal, listener, entry.Key), entry.Value.ListenerType);
            }
        }

        public static void UnbindSignals(SignalManager manager, object listener)
        {
            Check(manager, listener);
            foreach (KeyValuePair<MethodInfo, ListenToAttribute> entry in ListenerMethods(listener.GetType()))
            {
                Signal signal;
                if (manager.signals.TryGetValue(entry.Value.SignalType, out signal))
                {
                    signal.RemoveListener(CreateListener(signal, listener, entry.Key));
                }
            }
        }

        private static void Check(SignalManager manager, object listener)
        {
            if (manager == null)
            {
                throw new ArgumentNullException(nameof(manager));
            }
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }
        }

        private static Delegate CreateListener(Signal signal, object listener, MethodInfo method)
        {
            int count = method.GetParameters().Length;
            Delegate d = null;
            if (method.ReturnType == typeof(void) && (count == 0 || count == signal.ParameterCount))
            {
                Type delegateType = count == 0 ? typeof(Action) : signal.GetListenerType();
                d = Delegate.CreateDelegate(delegateType, listener, method, false);
            }
            if (d == null)
            {
                throw new ArgumentException(listener.GetType().Name + "." + method.Name + " can't listen to "
                    + signal.GetType().Name + ": it must return void and take no parameters or ("
                    + string.Join(", ", signal.GetParameterTypes().Select(t => t.Name)) + ")");
            }
            return d;
        }

        /// <summary>
        /// The [ListenTo] methods of a type, most-derived first; an override counts once.
        /// </summary>
        private static List<KeyValuePair<MethodInfo, ListenToAttribute>> ListenerMethods(Type type)
        {
            List<KeyValuePair<MethodInfo, ListenToAttribute>> found;
            if (listenerMethods.TryGetValue(type, out found))
            {
                return found;
            }

            found = new List<KeyValuePair<MethodInfo, ListenToAttribute>>();
            var seen = new HashSet<MethodInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(flags))
                {
                    if (!seen.Add(method.GetBaseDefinition()))
                    {
                        continue;
                    }
                    foreach (ListenToAttribute attribute in method.GetCustomAttributes(typeof(ListenToAttribute), true))
                    {
                        if (attribute.SignalType == null || !typeof(Signal).IsAssignableFrom(attribute.SignalType))
                        {
                            throw new ArgumentException(type.Name + "." + method.Name + ": ListenTo needs a Signal type");
                        }
                        found.Add(new KeyValuePair<MethodInfo, ListenToAttribute>(method, attribute));
                    }
                }
            }
            listenerMethods[type] = found;
            return found;
        }

        private static List<Type> AllSignalTypes()
        {
            var allSignalTypes = new List<Type>();
            Assembly own = typeof(Signal).Assembly;
            string ownName = own.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly != own && !assembly.GetReferencedAssemblies().Any(n => n.Name == ownName))
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                allSignalTypes.AddRange(types.Where(t => typeof(Signal).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters));
            }
            return allSignalTypes;
        }
    }
}
