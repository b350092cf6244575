// Stand-in for the SimpleSignals library's SignalContext (outside library, written from the callers
// in src/): a context names the signal types a SignalManager registers. Subclasses list them in
// OnRegister with RegisterSignal; SignalManager.RegisterSignalTypes runs OnRegister and reads the list.
using System;
using System.Collections.Generic;

namespace SimpleSignals
{
    public abstract class SignalContext
    {
        private readonly List<Type> signalTypes = new List<Type>();

        public abstract void OnRegister();

        /// <summary>
        /// Names one concrete Signal subclass; naming one twice keeps one entry.
        /// </summary>
        protected void RegisterSignal(Type signalType)
        {
            if (signalType == null)
            {
                throw new ArgumentNullException(nameof(signalType));
            }
            if (!typeof(Signal).IsAssignableFrom(signalType) || signalType.IsAbstract || signalType.ContainsGenericParameters)
            {
                throw new ArgumentException(signalType.Name + " is not a concrete Signal type");
            }
            if (!signalTypes.Contains(signalType))
            {
                signalTypes.Add(signalType);
            }
        }

        /// <summary>
        /// Runs OnRegister afresh and returns the types it named, in order.
        /// </summary>
        internal List<Type> CollectSignalTypes()
        {
            signalTypes.Clear();
            OnRegister();
            return new List<Type>(signalTypes);
        }
    }
}
