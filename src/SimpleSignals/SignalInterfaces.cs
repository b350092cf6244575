/*
 * Defines the contract every signal shares. Listeners are held as plain delegates tagged Every or
 * Once, so one list type serves signals of any parameter count. ParameterCount and GetListenerType
 * let callers check what shape of delegate a signal expects.
 */
using System;

namespace SimpleSignals
{
    /// <summary>
    /// Types for our lists of listener methods - type per method
    /// </summary>	
    public enum ListenerType
    {
        /// <summary>
        /// Every keeps a listener across dispatches, while Once marks one that is removed after
        /// use.
        /// </summary>
        Every,
        Once
    };

    /// <summary>
    /// Pairs a stored listener with its persistence mode. Because the delegate is an untyped
    /// System.Delegate, its signature is not checked by this struct.
    /// </summary>
    public struct SignalListenerItem
    {
        public System.Delegate SignalDelegate;
        public SimpleSignals.ListenerType ListenerType;
    }

    /// <summary>
    /// Interface enforcing that we'll have the same calling code for all the parameterized signals
    /// </summary>
    public interface ISignal
    {
        /// <summary>
        /// Adds a listener delegate of some certain type.
        /// </summary>
        /// <param name="d">The delegate signature we should be adding.</param>
        /// <param name="t">The type of listener we want - will it persist after use or be deleted.</param>
        void AddListener(System.Delegate d, ListenerType t);

        /// <summary>
        /// Removes a given listener so it will no longer be called.
        /// </summary>
        /// <param name="d">The delegate which we wish to remove as a listener.</param>
        void RemoveListener(System.Delegate d);

        /// <summary>
        /// Returns the particular type of signal that we should work with.
        /// </summary>
        /// <returns>The listener type.</returns>
        System.Type GetListenerType();

        /// <summary>
        /// The number of arguments the signal passes to each listener.
        /// </summary>
        int ParameterCount { get; }
    }
}
