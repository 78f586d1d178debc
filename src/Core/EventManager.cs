using System;
using System.Collections.Generic;

/// <summary>
/// Sends events by their type to the handlers attached for that type. Delegates are immutable, so
/// a handler may attach or detach (itself or another) while an event is sent.
/// </summary>
public static class EventManager
{
    public interface IEvent { }

    private static readonly Dictionary<Type, Delegate> ms_handlers = new Dictionary<Type, Delegate>();

    public static void Attach<T>(Action<T> handler) where T : IEvent
    {
        Delegate current;
        ms_handlers.TryGetValue(typeof(T), out current);
        ms_handlers[typeof(T)] = Delegate.Combine(current, handler);
    }

    public static void Detach<T>(Action<T> handler) where T : IEvent
    {
        Delegate current;
        if (ms_handlers.TryGetValue(typeof(T), out current))
        {
            ms_handlers[typeof(T)] = Delegate.Remove(current, handler);
        }
    }

    public static void Send<T>(T e) where T : IEvent
    {
        Delegate current;
        if (ms_handlers.TryGetValue(typeof(T), out current) && current != null)
        {
            ((Action<T>)current)(e);
        }
    }
}
