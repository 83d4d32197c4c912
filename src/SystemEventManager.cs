/*
 * Routes events by type: each event type gets one SystemEventDispatcher, created on first need and
 * stored under the event's Type. RegisterEventHandlers scans an object by reflection for methods
 * tagged EventHandler, checks their shape and subscribes them. Trigger does nothing for a type
 * that never got a dispatcher. GetEventDispatcher creates a dispatcher when missing, so callers
 * can subscribe typed delegates directly.
 */
using RENMETIX;
using RENMETIX.Profiling;
using System;
using System.Collections.Generic;
using System.Reflection;

public sealed class SystemEventManager
{
    /// <summary>
    /// A reused one-element argument array for MakeGenericType, overwritten before each use.
    /// </summary>
    private Type[] genericTypeParameters = new Type[1];
    Dictionary<System.Type, SystemEventDispatcher> eventDispatchers = new Dictionary<System.Type, SystemEventDispatcher>();

    public void Trigger<T>(T evt, bool enableProfiling = false) where T : IEvent
    {
        // Lookup uses the static type T, so an event passed as a base or interface type reaches
        // that type's dispatcher, not the runtime type's.
        if (eventDispatchers.TryGetValue(typeof(T), out SystemEventDispatcher eventDispatcher))
        {
            var dispatcher = (SystemEventDispatcher<T>)eventDispatcher;
            dispatcher.Trigger(evt, enableProfiling);
        }
    }

    public void RegisterEventHandlers(object obj, ProfilerMarker profilerMarker)
    {
        // The four flags together cover public and non-public, instance and static methods.
        var methods = obj.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
        foreach (var method in methods)
        {
            if (method.GetCustomAttributes(typeof(EventHandler), true).Length == 0) continue;

            if (method.ReturnType != typeof(void))
            {
                throw new Exception("EventHandler " + method.Name + " has invalid return type " + method.ReturnType.Name + ". Return type must be void.");
            }

            var parameters = method.GetParameters();
            // Any parameter type assignable to IEvent passes, including types implementing it.
            if (parameters.Length != 1 || !typeof(IEvent).IsAssignableFrom(parameters[0].ParameterType))
            {
                throw new Exception("EventHandler " + method.Name + " must have a single parameter who's type inherits from IEvent");
            }

            var eventType = parameters[0].ParameterType;
            if(!eventDispatchers.TryGetValue(eventType, out SystemEventDispatcher dispatcher))
            {
                genericTypeParameters[0] = eventType;
                // The event type is known only as a Type here, so the generic dispatcher type is
                // built at run time.
                dispatcher = (SystemEventDispatcher)Activator.CreateInstance(typeof(SystemEventDispatcher<>).MakeGenericType(genericTypeParameters));
                eventDispatchers[eventType] = dispatcher;
            }

            dispatcher.subscribe(method, obj, profilerMarker);
        }
    }

    public SystemEventDispatcher<T> GetEventDispatcher<T>() where T : IEvent
    {
        if(!eventDispatchers.TryGetValue(typeof(T), out SystemEventDispatcher eventDispatcher)) {
            eventDispatcher = new SystemEventDispatcher<T>();
            eventDispatchers[typeof(T)] = eventDispatcher;
        }
        return (SystemEventDispatcher<T>)eventDispatcher;
    }

    /// <summary>
    /// Returns the live dictionary itself, so changes made through it affect dispatch.
    /// </summary>
    public Dictionary<Type, SystemEventDispatcher> GetAllEventDispatchers()
    {
        return eventDispatchers;
    }
}
