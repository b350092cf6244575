// Stand-in for the SimpleSignals library's signal classes (outside library, written from the callers
// in src/): a signal holds its listeners as SignalListenerItems (see src/SimpleSignals/SignalInterfaces.cs)
// and calls them in the order they were added. A listener of a signal with parameters is an
// Action<...> over the signal's parameter types, or a plain Action that is called with no arguments.
// Once listeners are removed as they are called; Every listeners stay.
using System;
using System.Collections.Generic;

namespace SimpleSignals
{
    /// <summary>
    /// Base of every signal; a subclass that declares nothing is a signal without parameters.
    /// </summary>
    public abstract class Signal : ISignal
    {
        private readonly List<SignalListenerItem> listeners = new List<SignalListenerItem>();

        public virtual int ParameterCount
        {
            get { return 0; }
        }

        /// <summary>
        /// The delegate type of a listener that takes every parameter of the signal.
        /// </summary>
        public virtual Type GetListenerType()
        {
            return typeof(Action);
        }

        public virtual Type[] GetParameterTypes()
        {
            return Type.EmptyTypes;
        }

        /// <summary>
        /// A delegate already held is not added twice.
        /// </summary>
        public void AddListener(Delegate d, ListenerType t)
        {
            if (d == null)
            {
                throw new ArgumentNullException(nameof(d));
            }
            if (d.GetType() != GetListenerType() && d.GetType() != typeof(Action))
            {
                throw new ArgumentException(GetType().Name + " takes listeners of type " + GetListenerType().Name + " or Action, not " + d.GetType().Name);
            }
            if (IndexOf(d) < 0)
            {
                listeners.Add(new SignalListenerItem { SignalDelegate = d, ListenerType = t });
            }
        }

        public void RemoveListener(Delegate d)
        {
            int index = IndexOf(d);
            if (index >= 0)
            {
                listeners.RemoveAt(index);
            }
        }

        /// <summary>
        /// Calls the listeners held when the dispatch starts; one removed meanwhile is skipped.
        /// A listener's exception reaches the caller.
        /// </summary>
        public void Dispatch(object[] args)
        {
            if (args == null)
            {
                // Invoke<T>(null) passes a null array: one null argument.
                args = ParameterCount == 1 ? new object[] { null } : new object[0];
            }
            CheckArguments(args);

            SignalListenerItem[] snapshot = listeners.ToArray();
            foreach (SignalListenerItem item in snapshot)
            {
                int index = IndexOf(item.SignalDelegate);
                if (index < 0)
                {
                    continue;
                }
                if (item.ListenerType == ListenerType.Once)
                {
                    listeners.RemoveAt(index);
                }

                Action plain = item.SignalDelegate as Action;
                if (plain != null)
                {
                    plain();
                }
                else
                {
                    Deliver(item.SignalDelegate, args);
                }
            }
        }

        /// <summary>
        /// Calls a listener of GetListenerType() with the (checked) arguments.
        /// </summary>
        protected virtual void Deliver(Delegate d, object[] args)
        {
            throw new InvalidOperationException(GetType().Name + " has no parameters");
        }

        private void CheckArguments(object[] args)
        {
            Type[] types = GetParameterTypes();
            if (args.Length != types.Length)
            {
                throw new ArgumentException(GetType().Name + " expects " + types.Length + " argument(s), got " + args.Length);
            }
            for (int i = 0; i < args.Length; i++)
            {
                bool fits = args[i] == null
                    ? !types[i].IsValueType || Nullable.GetUnderlyingType(types[i]) != null
                    : types[i].IsInstanceOfType(args[i]);
                if (!fits)
                {
                    string given = args[i] == null ? "null" : args[i].GetType().Name;
                    throw new ArgumentException(GetType().Name + " argument " + i + " must be " + types[i].Name + ", got " + given);
                }
            }
        }

        private int IndexOf(Delegate d)
        {
            for (int i = 0; i < listeners.Count; i++)
            {
                if (listeners[i].SignalDelegate.Equals(d))
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public class Signal<T> : Signal
    {
        public override int ParameterCount
        {
            get { return 1; }
        }

        public override Type GetListenerType()
        {
            return typeof(Action<T>);
        }

        public override Type[] GetParameterTypes()
        {
            return new[] { typeof(T) };
        }

        protected override void Deliver(Delegate d, object[] args)
        {
            ((Action<T>)d)((T)args[0]);
        }
    }

    public class Signal<T1, T2> : Signal
    {
        public override int ParameterCount
        {
            get { return 2; }
        }

        public override Type GetListenerType()
        {
            return typeof(Action<T1, T2>);
        }

        public override Type[] GetParameterTypes()
        {
            return new[] { typeof(T1), typeof(T2) };
        }

        protected override void Deliver(Delegate d, object[] args)
        {
            ((Action<T1, T2>)d)((T1)args[0], (T2)args[1]);
        }
    }

    public class Signal<T1, T2, T3> : Signal
    {
        public override int ParameterCount
        {
            get { return 3; }
        }

        public override Type GetListenerType()
        {
            return typeof(Action<T1, T2, T3>);
        }

        public override Type[] GetParameterTypes()
        {
            return new[] { typeof(T1), typeof(T2), typeof(T3) };
        }

        protected override void Deliver(Delegate d, object[] args)
        {
            ((Action<T1, T2, T3>)d)((T1)args[0], (T2)args[1], (T3)args[2]);
        }
    }

    public class Signal<T1, T2, T3, T4> : Signal
    {
        public override int ParameterCount
        {
            get { return 4; }
        }

        public override Type GetListenerType()
        {
            return typeof(Action<T1, T2, T3, T4>);
        }

        public override Type[] GetParameterTypes()
        {
            return new[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4) };
        }

        protected override void Deliver(Delegate d, object[] args)
        {
            ((Action<T1, T2, T3, T4>)d)((T1)args[0], (T2)args[1], (T3)args[2], (T4)args[3]);
        }
    }
}
