using System;
using System.Collections.Generic;
using RENMETIX;
using Xunit;

public class EventTests
{
    struct Ping : IEvent
    {
        public List<string> log;
    }

    struct Unheard : IEvent
    {
    }

    class Listener
    {
        readonly string name;

        public Listener(string name) => this.name = name;

        [EventHandler]
        void Heard(Ping ping) => ping.log.Add(name);
    }

    [Fact]
    public void HandlersRunInRegistrationOrderAfterEarlierSubscribers()
    {
        var events = new SystemEventManager();
        var log = new List<string>();
        // A direct subscription made before the handler registrations runs before them.
        events.GetEventDispatcher<Ping>().subscribe(ping => ping.log.Add("subscribed"), default);
        events.RegisterEventHandlers(new Listener("a"), default);
        events.RegisterEventHandlers(new Listener("b"), default);

        events.Trigger(new Ping { log = log });
        // An event with no subscribers is triggered without error and runs nothing.
        events.Trigger(new Unheard());
        Assert.Equal(new[] { "subscribed", "a", "b" }, log);
    }

    class IntHandlerSystem : SystemManager.System
    {
        [EventHandler]
        void Handle(int value)
        {
        }
    }

    class ReturningHandler
    {
        [EventHandler]
        int Handle(Ping ping) => 0;
    }

    class TwoParameterHandler
    {
        [EventHandler]
        void Handle(Ping ping, Ping pong)
        {
        }
    }

    [Fact]
    public void HandlersOfTheWrongShapeAreRefused()
    {
        // Adding a system registers its handlers, so a handler of the wrong shape makes Add throw;
        // int does not inherit from IEvent.
        var e = Assert.Throws<Exception>(() => new World().Systems.Add(new IntHandlerSystem()));
        Assert.Contains("must have a single parameter who's type inherits from IEvent", e.Message);

        e = Assert.Throws<Exception>(() => new SystemEventManager().RegisterEventHandlers(new ReturningHandler(), default));
        Assert.Contains("Return type must be void.", e.Message);
        e = Assert.Throws<Exception>(() => new SystemEventManager().RegisterEventHandlers(new TwoParameterHandler(), default));
        Assert.Contains("must have a single parameter", e.Message);
    }
}
