using System;
using RENMETIX;
using Xunit;

public class EventTests
{
    class IntHandlerSystem : SystemManager.System
    {
        [EventHandler]
        void Handle(int value)
        {
        }
    }

    [Fact]
    public void HandlerWhoseParameterIsNoEventIsRefused()
    {
        var e = Assert.Throws<Exception>(() => new World().Systems.Add(new IntHandlerSystem()));
        Assert.Contains("must have a single parameter who's type inherits from IEvent", e.Message);
    }
}
