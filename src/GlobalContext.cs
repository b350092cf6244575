/*
 * Keeps one persistent root object and offers static methods to bind, unbind and invoke signals.
 * The first instance survives scene loads, and later copies destroy themselves. The SignalManager
 * that RegisterSignals creates belongs to the scene that registered it and goes with it, so objects
 * of the next scene that bind before its RegisterSignals are queued in instanceList and bound once
 * the new manager exists; after that, binds and unbinds go straight to the manager. Invoke throws
 * until RegisterSignals has run in the scene.
 */
using System;
using System.Collections.Generic;
using SimpleSignals;
using UnityEngine;

/// <summary>
/// This class is put in the root gameobject of a scene.
/// We explicitly place it here
/// </summary>
public class GlobalContext : MonoBehaviour
{
    public static SignalManager SignalManager { get; private set; }

    /// <summary>
    /// Singleton instance
    /// </summary>
    private static GlobalContext theInstance;

    /// <summary>
    /// Objects waiting to be bound once the SignalManager exists
    /// </summary>
    private static List<object> instanceList = null;

    // This is called just after the constructor
    // but prior to Start and Update and OnGUI
    void Awake()
    {
        // Check if this object exists already (this object exists in the base scene as well)
        if (theInstance != null)
        {
            // If it exists, destroy the root object of this instance
            Destroy(gameObject);

            // Immediately destroy this instance
            DestroyImmediate(this);
        }
        else
        {
            // It doesn't exists yet
            // Don't destroy me when scenes load
            // (also keeps all children)
            DontDestroyOnLoad(gameObject);

            // Assign singleton instance
            theInstance = this;
        }
    }

    /// <summary>
    /// Call this before all other signal calls
    /// </summary>
    public static void RegisterSignals(SignalContext signalContext)
    {
        // Create Signal Manager
        SignalManager = CreateChildGameObject<SignalManager>();

        // register our signals to SignalManager
        SignalManager.RegisterSignalTypes(signalContext);

        // bind signals to all objects that are previously bound
        if (instanceList != null && instanceList.Count > 0)
        {
            // Queued objects are bound in the order they were queued.
            foreach (object o in instanceList)
            {
                SignalManager.BindSignals(SignalManager, o);
            }

            // Emptying the queue keeps a later RegisterSignals call from binding these objects
            // again.
            instanceList.Clear();
        }
    }

    /// <summary>
    /// Create new Gameobject with the given component
    /// </summary>
    protected static T CreateChildGameObject<T>() where T : MonoBehaviour
    {
        Type type = typeof(T);
        Debug.Log("Create " + type.Name);

        // instantiate member object
        var newObject = new GameObject();
        newObject.name = type.Name;
        T newType = newObject.AddComponent<T>();

        return newType;
    }


    /// <summary>
    /// Add this class instance for call backs
    /// </summary>
    public static void BindSignals(object o)
    {
        if (SignalManager == null)
        {
            if (instanceList == null)
            {
                instanceList = new List<object>();
            }

            // Duplicates are not filtered, so binding one object twice before registration queues
            // it twice.
            instanceList.Add(o);
        }
        else
        {
            // bind signals to given object's methods, that are marked as Signal Receiver
            SignalManager.BindSignals(SignalManager, o);
        }
    }

    /// <summary>
    /// Remove this class instance for received calls
    /// </summary>
    public static void UnbindSignals(object o)
    {
        if (SignalManager == null)
        {
            if (instanceList != null)
            {
                // Before the manager exists, unbinding just drops the object from the queue so it
                // is never bound later; List.Remove takes out only the first copy.
                instanceList.Remove(o);
            }
        }
        else
        {
            SignalManager.UnbindSignals(SignalManager, o);
        }
    }

    /// <summary>
    /// Invoke the given Signal and send all parameters to the receiving methods
    /// </summary>
    public static void Invoke<T>(params object[] list) where T : Signal
    {
        if (SignalManager != null)
        {
            SignalManager.Invoke<T>(list);
        }
        else
        {
            // Invokes are never deferred, so a signal raised before RegisterSignals is an error.
            throw new ApplicationException("Attempted to invoke a signal with no SignalManager initialized");
        }
    }
}
