// Stand-in for the SimpleSignals library's ListenTo attribute (outside library, written from the
// callers in src/): marks a method that SignalManager.BindSignals adds as a listener of a signal type.
// ListenerType.Every (the default) keeps the listener bound; Once unbinds it after its first call.
using System;

namespace SimpleSignals
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public class ListenToAttribute : Attribute
    {
        public Type SignalType { get; private set; }
        public ListenerType ListenerType { get; private set; }

        public ListenToAttribute(Type signalType, ListenerType listenerType = ListenerType.Every)
        {
            SignalType = signalType;
            ListenerType = listenerType;
        }
    }
}
