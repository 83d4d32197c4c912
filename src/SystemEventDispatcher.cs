/*
 * Dispatches one event type to callbacks in subscription order. The untyped base lets
 * SystemEventManager keep dispatchers of every event type in one dictionary and subscribe a
 * reflected method without knowing T. Subscribing builds both arrays one element longer and swaps
 * them in, so a dispatch already holding the old arrays runs unchanged.
 */
using RENMETIX;
using RENMETIX.Profiling;
using System;

public abstract class SystemEventDispatcher
{
    public abstract void subscribe(System.Reflection.MethodInfo method, object obj, ProfilerMarker profilerMarker);
}

public sealed class SystemEventDispatcher<T> : SystemEventDispatcher where T : IEvent
{
    /// <summary>
    /// callbacks and profilerMarkers always share one length, entry i of one pairing with entry i
    /// of the other.
    /// </summary>
    Action<T>[] callbacks = new Action<T>[0];
    ProfilerMarker profilerMarker;
    ProfilerMarker[] profilerMarkers = new ProfilerMarker[0];
    public SystemEventDispatcher()
    {
        // The outer marker, named after the event type, wraps a whole profiled dispatch, while
        // each callback's own marker wraps just that call.
        profilerMarker = new ProfilerMarker(typeof(T).Name);
    }

    public void subscribe(Action<T> callback, ProfilerMarker profilerMarker)
    {
        int oldLen = callbacks != null ? callbacks.Length : 0;
        var newCallbacks = new Action<T>[oldLen + 1];
        var newProfilerMarkers = new ProfilerMarker[oldLen + 1];
        for (int it = 0; it < oldLen; it++)
        {
            newCallbacks[it] = this.callbacks[it];
            newProfilerMarkers[it] = this.profilerMarkers[it];
        }
        newCallbacks[oldLen] = callback;
        newProfilerMarkers[oldLen] = profilerMarker;
        this.callbacks = newCallbacks;
        this.profilerMarkers = newProfilerMarkers;
    }

    public void Trigger(T evt, bool enableProfiling = false)
    {
        if (enableProfiling)
        {
            // Read once, as foreach does below, so a handler subscribed during dispatch waits.
            var callbacks = this.callbacks;
            var profilerMarkers = this.profilerMarkers;
            profilerMarker.Begin();
            for (int it = 0; it < callbacks.Length; it++)
            {
                var marker = profilerMarkers[it];
                marker.Begin();
                callbacks[it](evt);
                marker.End();
            }
            profilerMarker.End();
        }
        else
        {
            foreach (var callback in callbacks)
            {
                callback(evt);
            }
        }
    }

    public override void subscribe(System.Reflection.MethodInfo method, object obj, ProfilerMarker profilerMarker)
    {
        // The delegate is bound to obj, so each trigger runs the handler on that instance.
        var callback = (Action<T>)method.CreateDelegate(typeof(Action<T>), obj);
        this.subscribe(callback, profilerMarker);
    }
}
